/*
 * Renders one post in a scrolling feed from the ProducItemInfo held in its DataModel. It shows the
 * author, head icon, sex badge, like/share/comment counts, a truncated body with an expand toggle,
 * and a grid of photos. Photos are read from a local cache under persistentDataPath/upload/ico or
 * downloaded into it, and each becomes a ProducImageItem under Textures. A ScrollItem callback
 * drops the head and photo sprites when the row reports it is hidden and reloads them when it is
 * shown again. Like and follow changes are kept locally and sent only when the item is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{
    public class ProducItem : ViewItem, IAutomationField
    {
        [ViewField] Text NameTxt;
        [ViewField] Text TimeTxt;
        [ViewField] Text Modeltxt;
        [ViewField] Text Schooltxt;
        [ViewField] Text Teamtxt;
        [ViewField] Text LikeTxt;
        [ViewField] Text ShareTxt;
        [ViewField] Text CommentTxt;
        /// <summary>
        /// Parent of the ProducImageItem thumbnails; its LayoutElement height is set from the photo
        /// count.
        /// </summary>
        [ViewField] RectTransform Textures;
        [ViewField] RectTransform MainTxt;
        [ViewField] RectTransform Bottom;
        [ViewField] Button ShareBtn;
        [ViewField] Button CommentBtn;
        [ViewField] Toggle LikeToggle;
        /// <summary>
        /// Expand/collapse toggle for the body; its parent row is hidden in Initialize and shown
        /// again by CharacterControl only when the body gets truncated.
        /// </summary>
        [ViewField] Toggle SToggle;
        [ViewField] Toggle AttentionToggle;
        [ViewField] Image newImage;
        [ViewField] Image hotImage;
        [ViewField] Image ManImage;
        [ViewField] Image WomanImage;
        [ViewField] Image Ico;
        /// <summary>
        /// UserText is the full filtered body and ShortStr the truncated one; the SToggle handler
        /// swaps between them.
        /// </summary>
        string UserText;
        string ShortStr;
        UserInfo user;
        ProductionShowView ShowView;
        ProducItemInfo info;
        /// <summary>
        /// Kept after ShowMsg so the scroll callback can rebuild each photo path when sprites are
        /// reloaded.
        /// </summary>
        ImageFile[] Files;
        /// <summary>
        /// Pending like change: 1 after a like, -1 after an unlike, 0 once sent. Only 1 is ever
        /// sent.
        /// </summary>
        int likeClick = 0;
        /// <summary>
        /// Set while ShowMsg assigns LikeToggle.isOn so that the change handler ignores the
        /// programmatic change.
        /// </summary>
        bool likeSilent;
        /// <summary>
        /// Follow state as last known by the server; on disable it is compared with AttentionToggle
        /// to decide whether to send a follow or unfollow.
        /// </summary>
        bool isAttention;
        LayoutElement layout;
        /// <summary>
        /// Binds to an existing game object instead of creating one.
        /// </summary>
        public ProducItem(GameObject item, DataModel data)
        {
            this.ahp = item;
            this.data = data;
        }
        //不基于游戏对象进行创建的
        public ProducItem(DataModel data)
        {
            this.data = data;
        }
        /// <summary>
        /// The ShowView is also passed to the comment page and used to size the row's minimum
        /// width.
        /// </summary>
        public ProducItem(DataModel data, ProductionShowView ShowView)
        {
            this.data = data;
            this.ShowView = ShowView;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            user = new UserInfo();
            BindListener();
            // The expand row starts hidden; CharacterControl shows it when the body needs
            // truncation.
            SToggle.transform.parent.gameObject.SetActive(false) ;
        }

        public override void Show()
        {
            // Nothing is shown until a game object exists.
            if (this.ahp == null)
            {
                return;
            }
            ahp.SetActive(true);
            info = data.GetData<ProducItemInfo>();
            if (info != null)
            {
                ShowMsg(info);
                //更改高度
                if (layout == null)
                {
                    // The LayoutElement is added only once per item. Its sizes are set through
                    // WaitFrame so that the rect height and width reflect the laid-out content
                    // before they are read.
                    layout = ahp.AddComponent<LayoutElement>();
                    if (layout != null)
                    {
                        RabbitUtility.WaitFrame(() => { layout.preferredHeight = ahp.GetComponent<RectTransform>().rect.height; }, 50);
                        if (ShowView != null)
                        {
                            RabbitUtility.WaitFrame(() => { layout.minWidth = ShowView.rectTransform.rect.width; }, 50);
                        }
                    }
                }
                // Moving the row to the end of its parent keeps rows in the order they are shown.
                ahp.transform.SetAsLastSibling();
            }
            ScrollItem item = ahp.AddComponent<ScrollItem>();
            item.ID = info.ID;
            // The callback acts only on the matching ID. When state is false it releases the head
            // and photo sprites. When state is true it reloads the head and requests only those
            // photos whose sprite is null.
            item.Update = (bool state, int id, RectTransform self) =>
            {
                if (id == info.ID)
                {
                    if (!state)
                    {
                        Ico.sprite = null;
                        foreach (Transform item2 in Textures)
                        {
                            item2.GetComponent<Image>().sprite = null;
                        }
                        // Lets Unity free the textures that are no longer referenced after the
                        // sprites are cleared.
                        Resources.UnloadUnusedAssets();
                    }
                    else
                    {
                        UserMger.Ins.LoadUserHeadIco(user, Ico);
                        for (int i = 0; i < Textures.childCount; i++)
                        {
                            // Child i is matched with Files[i] to rebuild the file name used to
                            // fetch its image.
                            string path = Files[i].MD5 + Files[i].Type;
                            Image img = Textures.GetChild(i).GetComponent<Image>();
                            if (img.sprite == null)
                            {
                                Controller.Call<PublicController>().GetIcoImage(path, img);
                            }
                        }
                    }
                }
            };
        }

        private void ShowMsg(ProducItemInfo info)
        {
            // Old thumbnails are cleared first, so showing the item again does not duplicate
            // photos.
            Textures.ClearImmediate();
            newImage.gameObject.SetActive(info.BestNew);
            hotImage.gameObject.SetActive(info.BestHot);
            likeSilent = true;
            // An isgood value of 1 means the viewer has already liked the post; the toggle and a
            // red count reflect that.
            LikeToggle.isOn = info.isgood == 1 ? true : false;
            likeSilent = false;
            LikeTxt.color = info.isgood == 1 ? Color.red : Color.black;
            LikeTxt.text = info.Good.ToString();
            // The follow toggle is hidden on the viewer's own posts, so no follow state is loaded
            // or sent for them.
            AttentionToggle.gameObject.SetActive(!(info.Uid == UserMger.Ins.User.ID));
            if (AttentionToggle.gameObject.activeSelf)
            {
                AttentionToggle.isOn = info.isfans == 1 ? true : false;
                isAttention = info.isfans == 1 ? true : false;
            }
            //头像
            user.ID = info.Uid;
            user.Headpath = info.HeadPath;
            UserMger.Ins.LoadUserHeadIco(user, Ico);
            ManImage.gameObject.SetActive(info.Sex);
            WomanImage.gameObject.SetActive(!info.Sex);

            NameTxt.text = info.RealName;
            
            Files = info.Files;
            for (int i = 0; i < Files.Length; i++)
            {
                Debug.LogError(Files.Length);
                string path = Files[i].MD5+Files[i].Type;

                // Each photo loads separately, so thumbnails are added to Textures in the order
                // their loads finish.
                CoroutineUtility.CoolStart(() => LoadUserPhotos(path));
                if (i == (Files.Length - 1))
                {
                    CoroutineUtility.Applay(() =>
                    {
                    }, 1);
                }   
            }
            // The grid height is reserved up front from the file count, before any photo has
            // arrived.
            SetTextureHeight((byte)Files.Length);
            Schooltxt.text = "      来自:" + info.SchoolName;
            TimeTxt.text = info.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
            ShareTxt.text = info.Share.ToString();
            CommentTxt.text = info.Comment.ToString();
            if (!string.IsNullOrEmpty(info.Content))
            {
                // Replace works through ref and rewrites info.Content in place, so the model also
                // keeps the replaced text.
                TrieTree.Instance.Replace(ref info.Content);
                UserText = info.Content;
                //设置字符显示区域
                CharacterControl(UserText, 90);
            }
        }

        IEnumerator AsynLoadPhotos(ImageFile[] Files)
        {
            int i = 0;
            while (i < Files.Length)
            {
                LoadUserPhotos(Files[i].MD5 + Files[i].Type);
                yield return null;
                i++;
            }
        }

        private void LoadUserPhotos(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                // The same relative file name is used both for the server URL and for the local
                // cache path.
                string url = Config.config.ServerUrl + "upload/ico/" + path;
                string dir = Application.persistentDataPath + "/upload/ico/" + path;
                // A cached file skips the download entirely.
                if (File.Exists(dir))
                {
                    CreateImageItem(dir);
                }
                else
                {
                    Require.WebDownLoad(url, (bytes) =>
                    {
                        // The cache directory is created on the first download; both branches then
                        // write the bytes and build the thumbnail from the saved file.
                        if (!Directory.Exists(Application.persistentDataPath + "/upload/ico/"))
                        {
                            Directory.CreateDirectory(Application.persistentDataPath + "/upload/ico/");
                            File.WriteAllBytes(dir, bytes);
                            CreateImageItem(dir);
                        }
                        else
                        {
                            File.WriteAllBytes(dir, bytes);
                            CreateImageItem(dir);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Loads a sprite from the local file path and adds it as a ProducImageItem under Textures,
        /// naming the new object after the file name.
        /// </summary>
        void CreateImageItem(string url)
        {
            RabbitUtility.LoadSprite(url, (Sprite sprite) =>
             {
                 ProducImageItem ImageItem = new ProducImageItem(sprite);
                 ImageItem.Created(Textures, () =>
                 {
                     ImageItem.Show();
                     ImageItem.gameObject.name = Path.GetFileName(url);
                 });
             });
        }

        private void BindListener()
        {
           
            ShareBtn.onClick.AddListener(() =>
            {
                ShareData share = new ShareData();
                // Placeholders map as {2} = server URL, {0} = the current user's Sid, {1} = the
                // fixed value 1.
                share.url= string.Format("{2}platform/schoollore/{0}/{1}", UserMger.Ins.User.Sid, 1, Config.config.ServerUrl);
                share.shareType = ShareType.Class;
                share.title = "分享知识点";
                share.content = string.Format("【行走课堂】{0}院校{1}老师邀请您观看建筑虚拟仿真资源，跟随同学一起进入建筑数字化学习；", UserMger.Ins.User.SchoolName, UserMger.Ins.User.RealName);

                ShareModal modal = new ShareModal(DataModel.CreateDatas(share));
                modal.Created(ViewWrapper.RabbitUI, modal.Show);
                // With a change of 0 and no recolor, this only rewrites the share label with its
                // parsed number.
                UpdateText(ShareBtn.transform.GetChild(0).GetComponent<Text>(), 0, false);
            });
            // When isgood is 1 the toggle is forced back on and a notice is shown. When it is 2,
            // likeClick records +1 or -1 and the count moves by that amount. Any other isgood
            // value does nothing.
            LikeToggle.onValueChanged.AddListener((bool click) =>
            {
                if (likeSilent)
                {
                    return;
                }
                //点赞请求
                if (info.isgood == 1)
                {
                    ModalUtility.Nonmodal("您已经点赞过此条动态！");
                    LikeToggle.isOn = true;
                }
                else if (info.isgood == 2)
                {
                    likeClick = click ? 1 : -1;
                    UpdateText(LikeTxt, likeClick);
                }
            });
            CommentBtn.onClick.AddListener(() =>
            {
                // The comment page receives the post ID, a 0, and the author's uid.
                CommentIDInfo info1 = new CommentIDInfo(info.ID, 0, info.Uid);
                Controller.Call<Page>().ToCommentModel(ShowView,DataModel.CreateDatas(info1));
            });
            // When on, the toggle shows ShortStr; when off, it shows the full UserText. The
            // LayoutElement is then destroyed and re-added later so that its preferredHeight
            // follows the new text height.
            SToggle.onValueChanged.AddListener((bool isClick) =>
            {
                SToggle.transform.GetChild(0).GetComponent<Text>().text = isClick ? "全文" : "收起";
                MainTxt.FindChild<Text>(string.Empty).text = isClick ? ShortStr : UserText;
                if (layout != null)
                {
                    UnityEngine.Object.DestroyImmediate(ahp.GetComponent<LayoutElement>());
                    RabbitUtility.WaitFrame(() => { layout = ahp.AddComponent<LayoutElement>(); layout.preferredHeight = ahp.GetComponent<RectTransform>().rect.height; }, 50);
                }
            });
        }

        /// <summary>
        /// Truncation happens in one of two ways. With two or more line breaks, the text is cut
        /// before the second one: "a\nb\nc" becomes "a\nb...". Otherwise, with Count 90, a
        /// 105-character body is shown whole and the toggle row is destroyed (105-90 &lt; 20). A
        /// 110-character body keeps its first 90 characters plus "...".
        /// </summary>
        private void CharacterControl(string UserText, int Count)
        {
            if (string.IsNullOrEmpty(UserText))
            {
                UserText = string.Empty;
                return;
            }
            char[] arr = UserText.ToCharArray();
            int lenth = arr.Length;
            int j = 0;
            int EnterIndex = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i] == '\n')
                {
                    j++;
                    if (j == 2)
                    {
                        // EnterIndex keeps the position of the second line break only; later
                        // breaks still raise j but do not move it.
                        EnterIndex = i;
                    }
                }
            }
            if (j >= 2)
            {
                ShortStr = UserText.Substring(0, EnterIndex) + "...";
                MainTxt.FindChild<Text>(string.Empty).text = ShortStr;
                SToggle.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                if (lenth - Count < 20)
                {
                    MainTxt.FindChild<Text>(string.Empty).text = UserText;
                    SToggle.transform.parent.Destroy();
                }
                else if (lenth - Count >= 20)
                {
                    ShortStr = UserText.Substring(0, Count) + "...";
                    MainTxt.FindChild<Text>(string.Empty).text = ShortStr;
                    SToggle.transform.parent.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Parses the label as an integer, adds change and writes it back. With changeColor, the
        /// label turns red when change is 1 and black otherwise: "12" with -1 becomes "11" in
        /// black. An empty label is left untouched.
        /// </summary>
        void UpdateText(Text text, int change = 0, bool changeColor = true)
        {
            if (string.IsNullOrEmpty(text.text))
            {
                return;
            }
            string txt = text.text;
            string str = (UnityUtility.ToInt(txt) + change).ToString();
            text.text = str;
            if (changeColor)
            {
                text.color = change == 1 ? Color.red : Color.black;
            }
        }

        /// <summary>
        /// Each row holds three images and is 130 high: 4 images give CeilToInt(4/3) = 2 rows, so
        /// 260; 0 images give 0.
        /// </summary>
        private void SetTextureHeight(byte ImageCount)
        {
            LayoutElement ltem = Textures.GetComponent<LayoutElement>();
            //优先计算高度，一行三个图片
            int count = Mathf.CeilToInt(ImageCount / 3f);
            ltem.preferredHeight = 130 * count;
        }

        /// <summary>
        /// A like is sent only when likeClick is 1, and is then reset. The same follow call is used
        /// both when the toggle was turned on and when it was turned off. isAttention is updated
        /// afterwards whatever the response.
        /// </summary>
        private void SendDynamicInfo()
        {
            //发送火星之声点赞信息
            if (likeClick == 1)
            {
                DynamicInfo dynamicInfo = new DynamicInfo(info.ID, UserMger.Ins.User.ID, "good");
                Controller.Call<Routes>().GiveDynamicInfo(dynamicInfo);
                likeClick = 0;
            }
            //发送关注信息
            if (!isAttention && AttentionToggle.isOn)
            {
                Controller.Call<Routes>().GiveAttentionInfo(UserMger.Ins.User.ID, info.Uid, (ResultData datas) =>
                {
                    if (datas.Success())
                    {
                        Debug.LogError("关注成功");
                    }
                });
            }
            if (isAttention && !AttentionToggle.isOn)
            {
                Controller.Call<Routes>().GiveAttentionInfo(UserMger.Ins.User.ID, info.Uid, (ResultData datas) =>
                {
                    Debug.LogError("取消成功");
                });
            }
            isAttention = AttentionToggle.isOn;
        }

        /// <summary>
        /// Pending like and follow changes go out whenever the item is disabled.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            SendDynamicInfo();
        }

    }
}
