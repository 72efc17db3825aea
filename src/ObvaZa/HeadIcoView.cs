/*
 * Avatar screen. LoadImage shows the picture from the HeadIcoInfo path and fits it to the view.
 * Sure saves a screenshot through HeadIcoControl, compresses it and uploads it. A successful
 * upload stores the returned URL in the headpath field and goes back. OnBacked hands that field to
 * callBack, so closing without an upload passes whatever headpath holds at that time.
 */
using System.IO;

using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class HeadIcoView : ShareView, IAutomationField
    {
        [ViewField]
        private Image MainTexture;
        [ViewField]
        private Button Sure;
        [ViewField]
        private Button Close;

        /// <summary>
        /// Receives the headpath field on back; the field stays null unless an upload succeeded
        /// first.
        /// </summary>
        public UnityAction<string> callBack;

        private string headpath;
        private HeadIcoControl hic;

        public HeadIcoView(string name) : base(name)
        {
            DontCache = true;
            TitleName = string.Empty;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            hic = MainTexture.GetComponent<HeadIcoControl>();

            AddListeners();
            LoadImage();
        }

        private void AddListeners()
        {
            Sure.onClick.AddListener(() =>
            {
                // Button and scaling stay locked while the upload runs; the upload failure branch
                // unlocks both.
                Sure.interactable = false;
                hic.canScale = false;

                // This local shadows the field and only names the screenshot file; the field is
                // set from the upload result.
                string headpath;
                if (UserMger.Ins.isLogin)
                {
                    headpath = UserMger.Ins.User.ID + "_headIco";
                }
                else
                {
                    headpath = "Vistor_headIco";
                }

                Debug.LogError("id" + UserMger.Ins.User.ID);
                // Since {0} already ends with a slash, user ID 42 yields persistentDataPath +
                // "/upload//42_headIco.png".
                string path = string.Format("{0}/{1}.{2}", Application.persistentDataPath + "/upload/", headpath, "png");
                hic.ScreenShot(path);

                // The existence check runs inside RabbitUtility.WaitFrame with a count of 50,
                // after ScreenShot was started.
                RabbitUtility.WaitFrame(() =>
                {
                    if (File.Exists(path))
                    {
                        TextureUtility.CompressPicture(path);
                        Controller.Call<Routes>().UploadFile(path, (resultdata) =>
                        {
                            if (resultdata.Success())
                            {
                                ModalUtility.Nonmodal("头像选择成功！");
                                this.headpath = resultdata.json.Url;
                                ViewWrapper.Title.BackClick();
                            }
                            else
                            {
                                hic.canScale = true;
                                ModalUtility.NormalModal("上传头像失败！");
                                Sure.interactable = true;
                            }
                        }, isApk: false);
                    }
                    else
                    {
                        hic.canScale = true;
                        ModalUtility.NormalModal("图片路径读取出错！");
                    }
                },50
                );
            });

            Close.onClick.AddListener(() =>
            {
                ViewWrapper.Title.BackClick();
            });
        }

        private void LoadImage()
        {
            RabbitUtility.LoadSprite(data.GetData<HeadIcoInfo>().path, (sprite) =>
            {
                onDataLoaded?.Invoke();
                this.MainTexture.sprite = sprite;
                MainTexture.SetNativeSize();
                Debug.LogError("MainTexture.SetNativeSize():" + MainTexture.rectTransform.rect.height + "," + MainTexture.rectTransform.rect.width);

                // Waits one frame before reading the rect that SetNativeSize set.
                RabbitUtility.WaitFrame(() =>
                {
                    RectTransform rect = MainTexture.rectTransform;

                    Vector2 view = ViewWrapper.GetCurrentSize();

                    float removeX = Mathf.Abs(rect.rect.x);
                    float removeY = Mathf.Abs(rect.rect.y);

                    // rect.x is minus width times pivot x, so with a centred pivot removeX is half
                    // the width, and the test fires when either dimension exceeds the view.
                    // Because -rect.x equals removeX, the new sizeDelta is exactly the view size.
                    // A 2000x1000 image in a 1080x1920 view becomes 1080x1920, so the aspect ratio
                    // is not kept.
                    if (2 * removeX > view.x || 2 * removeY > view.y)
                    {
                        MainTexture.rectTransform.sizeDelta = new Vector2(-rect.rect.x * (view.x / removeX), -rect.rect.y * (view.y / removeY));
                    }
                },1
                );
            });
        }

        protected override void OnBacked()
        {
            base.OnBacked();
            if (callBack != null)
            {
                Debug.LogError("callbackPath:" + headpath);
                callBack(headpath);
            }
        }
    }
}
