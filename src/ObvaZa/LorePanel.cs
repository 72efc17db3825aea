/*
 * Builds and wires the home lore page: once the view is created, LoadNormalData loads sprite
 * atlases, hooks the book banner and the two More buttons, spaces the top grid to the screen width
 * and then calls InitializeData, which binds the category buttons, the fixed picture and movie
 * shortcuts and the banner carousel. The carousel state (center, toggles, curIndex, hbcj,
 * indiviBanner) is shared by FlushAD, FlushADToggle and SchoolCoures, which rebuild the
 * page-indicator toggles whenever the set of banner children changes. Login state from UserMger
 * decides which extra banner appears and whether title and banner clicks lead to the login view.
 * While a login is in progress, FlushPanel defers the carousel rebuild until that login finishes.
 */
namespace ObvaZa {
    using BralaDor;
    using RabbitSQLite;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class LorePanel : MainPanel, IAutomationField {
        private View parentView;
        public int pageIndex;
        private List<Toggle> toggles = new List<Toggle>();
        [ViewTreeField("ViewPanel/Viewport/Content")]
        private RectTransform TopPanel;
        [ViewTreeField("ViewPanel/Viewport/Content")]
        private RectTransform MoviePanel;
        [ViewTreeField("ViewPanel/Viewport/Content")]
        private RectTransform PicLabelPanel;
        [ViewTreeField("ViewPanel/Viewport/Content")]
        private RectTransform MoviePanel_ModalBody;
        [ViewTreeField("ViewPanel/Viewport/Content")]
        private RectTransform PicLabelPanel_ModalBody;
        [ViewTreeField("ViewPanel/Viewport/Content")]
        private RectTransform MoviePanel_ModalBody_Lv2;
        [ViewTreeField("ViewPanel/Viewport/Content")]
        private RectTransform ADPanel_Content;
        [ViewField]
        private RectTransform ADItem;
        [ViewField]
        private RectTransform ADPanel;
        [ViewField]
        private Button AD1;
        [ViewField]
        private Button AD2;
        [ViewField]
        private Button AD3;
        [ViewField]
        private Button ShowMovieInfoItem1;
        [ViewField]
        private Button ShowMovieInfoItem2;
        [ViewField]
        private Button ShowMovieInfoItem3;
        [ViewField]
        private Button ImageInfoItem1Btn;
        [ViewField]
        private Button ImageInfoItem2Btn;
        [ViewField]
        private Button ImageInfoItem3Btn;
        [ViewField]
        private Button ImageInfoItem1InfoText;
        [ViewField]
        private Button ImageInfoItem2InfoText;
        [ViewField]
        private Button ImageInfoItem3InfoText;
        [ViewField]
        private Text TitleName1;
        [ViewField]
        private Text TitleName2;
        [ViewField]
        private Text TitleName3;
        [ViewField]
        private Image ImageInfoItem1;
        [ViewField]
        private Image ImageInfoItem2;
        [ViewField]
        private Image ImageInfoItem3;
        [ViewField]
        private Button TotalClassItem1;
        [ViewField]
        private Button TotalClassItem2;
        [ViewField]
        private Button TotalClassItem3;
        [ViewField]
        private Button TotalClassItem4;
        [ViewField]
        private Button TotalClassItem5;
        [ViewTreeField("ViewPanel/Viewport/Content")]
        private Button BookPanel_Button;
        private AssetBundle ab;
        private Vector2 curPos = Vector2.zero;
        private NormalData normal;
        private GameObject hbcj;
        /// <summary>
        /// Index into toggles of the banner page currently shown; ADMove steps it and wraps it at
        /// both ends.
        /// </summary>
        private int curIndex;
        /// <summary>
        /// Set by FlushPanel while a login is still running; InitializeData returns early while it
        /// is true, so no buttons get wired during that window.
        /// </summary>
        private bool doLogin;
        private bool totalClass;
        private int loop;
        /// <summary>
        /// School-specific banner created by SchoolCoures at most once while it stays alive;
        /// FlushAD destroys it when the special banner hbcj takes its place.
        /// </summary>
        private GameObject indiviBanner;
        /// <summary>
        /// Carousel component that FlushAD adds to ADPanel; FlushADToggle depends on it being set
        /// before it runs, because its loop writes into center.toggles.
        /// </summary>
        private CenterOnChild center;

        public LorePanel(View parentView, DataModel data) {
            this.parentView = parentView;
            this.data = data;
        }

        /// <summary>
        /// Rebuilds the title bar each time the panel is enabled: a centered search button that
        /// always opens the source library at tab 0, plus a left info button leading to login only
        /// for guests.
        /// </summary>
        public override void SetTitle() {
            base.SetTitle();
            ViewWrapper.Title.BackState(false);
            TitleView mainTitle = ViewWrapper.Title;
            GameObject go = mainTitle.SetCustom(TitleCustom.Center, "ViewItem/NormalItem/SearchBtn");
            UnityUtility.SetClick(go.GetComponent<Button>(),
                delegate (Button btn) {
                    NormalData param = new NormalData {
                        index = 0
                    };
                    Controller.Call<Page>().ToSourceLibView(parentView, DataModel.CreateDatas(new SQLObject[] { param }));
                });
            // The search button's left offset depends on login state: 0 when the info button also
            // occupies the bar, -60 when it does not.
            if (!UserMger.Ins.isLogin) {
                go.GetComponent<RectTransform>().offsetMin = new Vector2(0f, 10);
                GameObject mainGo = mainTitle.SetCustom(TitleCustom.Left, "ViewItem/NormalItem/Info");
                UnityUtility.SetClick(mainGo.GetComponent<Button>(),
                delegate (Button btn) {
                    Controller.Call<Page>().ToLoginView(parentView);
                });
            } else {
                go.GetComponent<RectTransform>().offsetMin = new Vector2(-60f, 10);
            }
        }

        protected override void OnEnable() {
            base.OnEnable();
            SetTitle();
        }

        /// <summary>
        /// Loading is deferred to the onCreate callback so that LoadNormalData, and the
        /// InitializeData call at its end, run only after the view exists.
        /// </summary>
        protected override void Initialize(GameObject go) {
            base.Initialize(go);
            onCreate += delegate (View view) {
                LoadNormalData();
            };
        }

        /// <summary>
        /// Loads the atlases and wires the fixed, login-independent controls, then hands off to
        /// InitializeData; each call adds new listeners, so repeated calls stack click handlers.
        /// </summary>
        public override void LoadNormalData() {
            base.LoadNormalData();
            // The MainView atlas is kept only in the ab field and supplies the book banner sprite;
            // the other two atlases are stored on normal, which the category and school views
            // receive as a parameter.
            this.ab = RabbitUtility.LoadAssetBundle(Application.streamingAssetsPath + "/MainView.atlas");
            BookPanel_Button.image.sprite = ab.LoadAsset<Sprite>("bookbanner");
            this.normal = new NormalData();
            this.normal.icos = RabbitUtility.LoadAssetBundle(Application.streamingAssetsPath + "/TwoLevelView.atlas");
            // The pool gets an entry only when the key is absent, so after a reload the first
            // registered bundle stays in the pool even though normal.icos refers to the new one.
            if (!ViewWrapper.atlasABPool.ContainsKey("TwoLevelView.atlas")) {
                ViewWrapper.atlasABPool.Add("TwoLevelView.atlas", normal.icos);
            }
            this.normal.ab = RabbitUtility.LoadAssetBundle(Application.streamingAssetsPath + "/Courese.atlas");
            if (!ViewWrapper.atlasABPool.ContainsKey("Courese.atlas")) {
                ViewWrapper.atlasABPool.Add("Courese.atlas", normal.ab);
            }
            BookPanel_Button.onClick.AddListener(
                () => {
                    Controller.Call<Page>().ToShowWebView(this, DataModel.CreateDatas(new NormalData {
                        url = "http://www.lorecloud.example/platform/lorelib/article/1164"
                    }));
                }
            );
            // The two More buttons open the source library on different tabs: index 2 from the
            // movie section, index 1 from the picture section.
            MoviePanel.FindFree<Button>("More").onClick.AddListener(
                () => {
                NormalData param = new NormalData {
                    index = 2
                };
                Controller.Call<Page>().ToSourceLibView(parentView, DataModel.CreateDatas(new SQLObject[] { param }));
            });
            PicLabelPanel.FindFree<Button>("More").onClick.AddListener(
                delegate () {
                NormalData param = new NormalData {
                    index = 1
                };
                Controller.Call<Page>().ToSourceLibView(parentView, DataModel.CreateDatas(new SQLObject[] { param }));
            });
            // Spreads the horizontal gaps of the top grid over the width left after a fixed 460
            // units: on a 1080-wide screen, x = 620 and each spacing becomes 155, while vertical
            // spacing keeps its old value.
            Vector2 oldPading = TopPanel.GetChild(0).GetComponent<GridLayoutGroup>().spacing;
            float x = ViewWrapper.GetCurrentSize().x - 460F;
            Debug.LogError("输出这个值： " + ViewWrapper.GetCurrentSize().x);
            Debug.LogError("输出这个值： " + x);
            TopPanel.GetChild(0).GetComponent<GridLayoutGroup>().spacing = new Vector2(x / 4F, oldPading.y);
            InitializeData();
        }

        public override void Show() {
            base.Show();
        }

        public override void FlushData() {
        }
        /// <summary>
        /// If a login is in progress, the indicator dots are cleared and a handler is queued for
        /// its end; each call made while the login is still running queues one more handler.
        /// </summary>
        public override void FlushPanel() {
            base.FlushPanel();
            if (UserMger.Ins.doing) {
                doLogin = true;
                UnityUtility.ClearImmediate(ADItem, false);
                UserMger.Ins.onFinish += delegate (bool state) {
                    doLogin = false;
                    // Only a successful login rebuilds the carousel: the old CenterOnChild is
                    // destroyed and toggles emptied before FlushAD adds a fresh component and new
                    // indicators for the new login state.
                    if (state) {
                        if(center != null) {
                            UnityEngine.Object.Destroy(center);
                        }
                        toggles.Clear();
                        FlushAD();
                    }
                };
            }
        }
        /// <summary>
        /// Order matters only in that SetLocalBanners ends by calling FlushAD, which builds the
        /// carousel; the other setters just attach click listeners.
        /// </summary>
        protected override void InitializeData() {
            base.InitializeData();
            if (doLogin) {
                return;
            }
            SetTotalClick();
            SetLocalBanners();
            SetMoives();
            SetPicLabels();
        }

        /// <summary>
        /// Each of the five category buttons opens the two-level view with a LayerTree whose id0
        /// runs from 1 to 5 and whose name0 is that category's display name, along with the shared
        /// normal data holding the loaded atlases.
        /// </summary>
        private void SetTotalClick() {
            TotalClassItem1.onClick.AddListener(
                delegate () {
                    LayerTree tree = new LayerTree {
                        id0 = 1,
                        name0 = "基础学科类"
                    };
                    Controller.Call<Page>().ToTwoLevelView(this, DataModel.CreateDatas(new SQLObject[] { tree, normal }));
                });
            TotalClassItem2.onClick.AddListener(
                delegate () {
                    LayerTree tree = new LayerTree {
                        id0 = 2,
                        name0 = "建筑设备类"
                    };
                    Controller.Call<Page>().ToTwoLevelView(this, DataModel.CreateDatas(new SQLObject[] { tree, normal }));
                });
            TotalClassItem3.onClick.AddListener(
                delegate () {
                    LayerTree tree = new LayerTree {
                        id0 = 3,
                        name0 = "土建施工类"
                    };
                    Controller.Call<Page>().ToTwoLevelView(this, DataModel.CreateDatas(new SQLObject[] { tree, normal }));
                });
            TotalClassItem4.onClick.AddListener(
                delegate () {
                    LayerTree tree = new LayerTree {
                        id0 = 4,
                        name0 = "工程管理类"
                    };
                    Controller.Call<Page>().ToTwoLevelView(this, DataModel.CreateDatas(new SQLObject[] { tree, normal }));
                });
            TotalClassItem5.onClick.AddListener(
                delegate () {
                    LayerTree tree = new LayerTree {
                        id0 = 5,
                        name0 = "市政道桥类"
                    };
                    Controller.Call<Page>().ToTwoLevelView(this, DataModel.CreateDatas(new SQLObject[] { tree, normal }));
                });
        }

        /// <summary>
        /// Each picture item has two clickable parts, the image and its caption, and both are bound
        /// to the same handler.
        /// </summary>
        private void SetPicLabels() {
            ImageInfoItem1Btn.onClick.AddListener(LabelItem1Click);
            ImageInfoItem1InfoText.onClick.AddListener(LabelItem1Click);

            ImageInfoItem2Btn.onClick.AddListener(Labe2Item1Click);
            ImageInfoItem2InfoText.onClick.AddListener(Labe2Item1Click);
            ImageInfoItem3Btn.onClick.AddListener(Labe3Item1Click);
            ImageInfoItem3InfoText.onClick.AddListener(Labe3Item1Click);
        }

        /// <summary>
        /// The three picture handlers differ only in tid and display name; all use stid 1 and pass
        /// through OpenSourceView, which supplies the rest of the request.
        /// </summary>
        private void LabelItem1Click() {
            SourcesInfo info = new SourcesInfo();
            info.stid = 1;
            info.tid = 107;
            info.sourceName = "柱梁板混凝土施工";
            OpenSourceView(info);
        }

        private void Labe2Item1Click() {
            SourcesInfo info = new SourcesInfo();
            info.stid = 1;
            info.tid = 1074;
            info.sourceName = "预制混凝土墙板";
            OpenSourceView(info);
        }

        private void Labe3Item1Click() {
            SourcesInfo info = new SourcesInfo();
            info.stid = 1;
            info.tid = 166;
            info.sourceName = "多塔作业";
            OpenSourceView(info);
        }

        private void SetMoives() {
            ShowMovieInfoItem1.onClick.AddListener(MovieItem1Click);
            ShowMovieInfoItem2.onClick.AddListener(MovieItem2Click);
            ShowMovieInfoItem3.onClick.AddListener(MovieItem3Click);
        }

        /// <summary>
        /// The three movie handlers build a complete MovieInfo locally with stid 2, so the source
        /// view opens straight on that clip; unlike OpenSourceView they pass null as the parent
        /// view and add the movie as a third data item.
        /// </summary>
        private void MovieItem1Click() {
            MovieInfo movie = new MovieInfo();
            movie.id = 790;
            movie.tid = 107;
            movie.stid = 2;
            movie.zikan = "2018-08-22 17:30:50";
            movie.pannhuretto = "柱梁板混凝土浇筑施工工艺介绍了混凝土浇筑前机械和混凝土的准备以及混凝土浇筑施工";
            movie.movname = "柱梁板混凝土施工";
            // filename and md5 carry the same value here.
            movie.filename = "dc7c49900b79928173b3dca6b294db3c";
            movie.entension = ".mp4";
            movie.md5 = "dc7c49900b79928173b3dca6b294db3c";
            movie.sakka = "作者甲";
            SourceInfo sourceInfo = new SourceInfo();
            sourceInfo.select = SelectSourceType.Single;
            sourceInfo.stid = movie.stid;
            sourceInfo.sid = 2550;
            sourceInfo.Limited = true;
            LayerInfo layer = new LayerInfo();
            layer.Name = movie.movname;
            Controller.Call<Page>().ToSourceView(null, DataModel.CreateDatas(sourceInfo, layer, movie));
        }

        private void MovieItem2Click() {
            MovieInfo movie = new MovieInfo();
            movie.id = 593;
            movie.tid = 611;
            movie.stid = 2;
            movie.zikan = "2018-06-08 10:16:59";
            movie.pannhuretto = "是承受和围护的作用，分为有檩体系和无檩体系。";
            movie.movname = "屋盖";
            movie.filename = "a2ef393c26e8aaefca813a9c90a65bc5";
            movie.entension = ".mp4";
            movie.md5 = "a2ef393c26e8aaefca813a9c90a65bc5";
            movie.sakka = "作者乙";
            SourceInfo sourceInfo = new SourceInfo();
            sourceInfo.select = SelectSourceType.Single;
            sourceInfo.stid = movie.stid;
            sourceInfo.sid = 2550;
            sourceInfo.Limited = true;
            LayerInfo layer = new LayerInfo();
            layer.Name = movie.movname;
            Controller.Call<Page>().ToSourceView(null, DataModel.CreateDatas(sourceInfo, layer, movie));
        }

        private void MovieItem3Click() {
            MovieInfo movie = new MovieInfo();
            movie.id = 903;
            movie.tid = 1074;
            movie.stid = 2;
            movie.zikan = "2018-08-29 15:14:44";
            movie.pannhuretto = "预制外墙安装与施工控制要点";
            movie.movname = "预制外墙安装与施工控制要点";
            movie.filename = "ea0c6ebda01442aabdc9f35b02dcff93";
            movie.entension = ".mp4";
            movie.md5 = "ea0c6ebda01442aabdc9f35b02dcff93";
            movie.sakka = "作者乙";
            SourceInfo sourceInfo = new SourceInfo();
            sourceInfo.select = SelectSourceType.Single;
            sourceInfo.stid = movie.stid;
            sourceInfo.sid = 2550;
            sourceInfo.Limited = true;
            LayerInfo layer = new LayerInfo();
            layer.Name = movie.movname;
            Controller.Call<Page>().ToSourceView(null, DataModel.CreateDatas(sourceInfo, layer, movie));
        }

        /// <summary>
        /// Requires ADPanel_Content to hold at least three Button children, inactive ones included,
        /// since indices 0 to 2 are used directly; fewer would throw an index exception.
        /// </summary>
        private void SetLocalBanners() {
            Button[] bannerBtn = ADPanel_Content.GetComponentsInChildren<Button>(true);
            var mySize = ViewWrapper.GetCurrentSize().x;
            foreach (var i in bannerBtn) {
                // Every banner is made exactly one screen wide, so one carousel page equals one
                // banner and ADMove can convert offsets with -width * index.
                i.GetComponent<LayoutElement>().minWidth = ViewWrapper.GetCurrentSize().x;
                i.GetComponent<LayoutElement>().preferredWidth = ViewWrapper.GetCurrentSize().x;
            }
            bannerBtn[0].onClick.AddListener(
                delegate () {
                    // Guests get a notice and are sent to login instead of the match view; the
                    // login state is checked at click time, not when the listener is added.
                    if (UserMger.Ins.isLogin) {
                        Controller.Call<Page>().ToMatchView(ViewWrapper.curView);
                    } else {
                        ModalUtility.NormalModal("如需查看更多资源请登录！");
                        Controller.Call<Page>().ToLoginView(this);
                    }                   
                });
            // Banners 1 and 2 open web articles identified only by ArtID, 224 and 226.
            bannerBtn[1].onClick.AddListener(
                () => {
                    MatchArticleInfo info = new MatchArticleInfo();
                    info.ArtID= 224;
                    Controller.Call<Page>().ToShowWebView(this, DataModel.CreateDatas(info));
                });
            bannerBtn[2].onClick.AddListener(
                () => {
                  
                    MatchArticleInfo info = new MatchArticleInfo();
                    info.ArtID = 226;
                    Controller.Call<Page>().ToShowWebView(this, DataModel.CreateDatas(info));
                });
            // Carousel setup has to follow the width changes above, because FlushADToggle creates
            // one indicator per child of ADPanel_Content.
            FlushAD();
        }
        #region move scroe
        /// <summary>
        /// Chooses the extra banner for the current user and rebuilds the indicators to match; each
        /// call adds another CenterOnChild to ADPanel, so callers destroy the old one first.
        /// </summary>
        private void FlushAD() {
            center = ADPanel.gameObject.AddComponent<CenterOnChild>();
            // For a guest the indicators are built immediately; the Sid 1655 test below then fails
            // and execution falls into the else branch, which rebuilds again only when hbcj
            // exists.
            if (!UserMger.Ins.isLogin) {
                FlushADToggle();
            }
           // The one hard-coded school id gets the hbcj banner in place of the personal school
           // banner; hbcj is created only once, so repeated calls keep a single copy.
           if (UserMger.Ins.isLogin && UserMger.Ins.User.Sid == 1655) {
                if(indiviBanner != null) {
                    UnityEngine.Object.DestroyImmediate(indiviBanner);
                }
                if (hbcj == null) {
                    hbcj = RabbitUtility.AddChild(ADPanel_Content, Resources.Load("ViewItem/NormalItem/HBCJBtn")as GameObject);
                    var btn = hbcj.GetComponent<Button>();
                    hbcj.GetComponent<LayoutElement>().minWidth = ViewWrapper.GetCurrentSize().x;
                    hbcj.GetComponent<LayoutElement>().preferredWidth = ViewWrapper.GetCurrentSize().x;
                    btn.onClick.AddListener(
                        () => {
                            Controller.Call<Page>().ToHBCJLevelView(this);
                        });
                }
                FlushADToggle();
            } else {
                // Destroying hbcj removes a child of ADPanel_Content, so the indicators are
                // rebuilt right away to keep their count equal to the number of banners.
                if (hbcj != null) {
                    UnityEngine.Object.DestroyImmediate(hbcj);
                    FlushADToggle();
                }
                // For any other logged-in user the school banner arrives asynchronously;
                // SchoolCoures rebuilds the indicators when the reply comes back, whether it
                // succeeds or not.
                if (UserMger.Ins.isLogin) {
                    GetSchoolCourse(UserMger.Ins.User.Sid);
                }
            }    
        }

        /// <summary>
        /// Rebuilds the indicator toggles from scratch: one per child of ADPanel_Content, the first
        /// switched on, all in ADItem's ToggleGroup, and all registered with center; only the first
        /// is added to toggles.
        /// </summary>
        private void FlushADToggle() {
            var group = ADItem.GetComponent<ToggleGroup>();
            // Old indicators are cleared only when center exists; the loop below would fail on a
            // null center anyway, so callers must run FlushAD first.
            if (center != null) {
                center.toggles.Clear();
                UnityUtility.ClearImmediate(ADItem, true);
            }
            for (int i = 0; i < ADPanel_Content.childCount; i++) {
                // Copies the loop variable into a separate local for each iteration.
                int index = i;
                var item = RabbitUtility.AddChild(ADItem, Resources.Load("ViewItem/NormalItem/ADToggle") as GameObject);
                item.SetActive(true);
                var itemToggle = item.GetComponent<Toggle>();
                if (i == 0) {
                    itemToggle.isOn = true;
                    toggles.Add(itemToggle);
                }
                center.toggles.Add(itemToggle);
                itemToggle.group = group;
            }
            // After the children are in place, center refreshes them and resizes, and changeTime
            // is set to 20; automatic paging starts only after the 20-second delay in
            // WaifForStartChange.
            center.FlushChild();
            center.Resize();
            center.changeTime = 20;
            // The coroutine runs on the shared RabbitUtility.RunTime host rather than on this
            // panel, and each rebuild starts one more of them.
            RabbitUtility.RunTime.StartCoroutine(WaifForStartChange(delegate () { center.StartChange(); }));
        }

        /// <summary>
        /// Waits a fixed 20 seconds and then invokes the action if one was given; a null action
        /// simply ends the coroutine.
        /// </summary>
        private IEnumerator WaifForStartChange(UnityAction action) {
            WaitForSeconds wait = new WaitForSeconds(20f);
            yield return wait;
            if (action != null)
                action();
        }
        /// <summary>
        /// Requests the user's school course data by sid and hands the reply, together with the
        /// sid, to SchoolCoures.
        /// </summary>
        private void GetSchoolCourse(int sid) {
            string url = Config.config.GetServerUrl("resource/schoolcourse/{0}", new object[] { sid });
            Controller.Call<Routes>().GetSchoolCourse(sid,
                (ResultData data) => {
                    SchoolCoures(data, sid);
                });
        }
        /// <summary>
        /// On success, turns a copy of the HBCJBtn prefab into the school's banner: the school name
        /// is shown as text unless the SchoolUniqueImg atlas contains a sprite named after the sid,
        /// in which case the sprite replaces the text.
        /// </summary>
        private void SchoolCoures(ResultData data, int sid) {
            if (data.Success()) {
                if (indiviBanner == null) {
                    indiviBanner = RabbitUtility.AddChild(ADPanel_Content, Resources.Load("ViewItem/NormalItem/HBCJBtn") as GameObject);
                }
                Button btn = indiviBanner.GetComponent<Button>();
                // The first child Image is hidden so that the button's own Image is the only
                // visible one; an empty name is passed to both FindChild calls.
                UnityUtility.FindChild<Image>(indiviBanner, string.Empty).gameObject.SetActive(false);
                var text = UnityUtility.FindChild<Text>(indiviBanner, string.Empty);
                text.text = UserMger.Ins.User.SchoolName;
                var img = RabbitUtility.LoadAssetBundle(Application.streamingAssetsPath + "/SchoolUniqueImg.atlas");
                var bgm = img.LoadAsset<Sprite>(sid.ToString());
                if (bgm != null) {
                    text.gameObject.SetActive(false);
                    var image = indiviBanner.GetComponent<Image>();
                    // Color is reset to opaque white so the sprite shows untinted; for sid 42, for
                    // instance, the sprite "42" is looked up, and when it is missing the name text
                    // stays visible.
                    image.color = new Color(1, 1, 1, 1);
                    image.sprite = bgm;
                }
                var un = indiviBanner.GetComponent<LayoutElement>();
                un.minWidth = un.preferredWidth = ViewWrapper.GetCurrentSize().x;
                // Listeners are removed before one is added, because a later call reuses the same
                // indiviBanner, and without this each call would add another navigation handler.
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(
                    () => {
                        Controller.Call<Page>().ToSchoolIndividualizationView(this, DataModel.CreateDatas(normal));
                    });
                FlushADToggle();
            } else {
                // The indicators are rebuilt even on failure, so the guest-style carousel still
                // starts its timer.
                FlushADToggle();
            }  
        }
        #endregion
        private void SetNetBanners() {
        }

        /// <summary>
        /// Turns a picture shortcut into a single-selection, limited source request with a fixed
        /// sid of 2550 and the stid and tid of the item, and opens it on top of the current view
        /// with the display name as the layer title.
        /// </summary>
        private void OpenSourceView(SourcesInfo data) {
            SourceInfo sourceInfo = new SourceInfo();
            sourceInfo.select = SelectSourceType.Single;
            sourceInfo.stid = data.stid;
            sourceInfo.sid = 2550;
            sourceInfo.tid = data.tid;
            sourceInfo.Limited = true;
            LayerInfo layer = new LayerInfo();
            layer.Name = data.sourceName;
            Controller.Call<Page>().ToSourceView(ViewWrapper.curView, DataModel.CreateDatas(sourceInfo, layer));
        }
        #region content move
        /// <summary>
        /// Decides from a drag offset whether to change page: beyond a quarter of the screen width
        /// the index steps one page in the drag's direction and wraps at both ends, otherwise the
        /// content eases back to the current page.
        /// </summary>
        private void ADMove(Vector2 dist) {
            // With a 1080-wide screen the threshold is 270: a drag of +300 turns on the next
            // toggle (or the first after the last one), while a drag of -100 snaps back.
            if (Mathf.Abs(dist.x) > ViewWrapper.GetCurrentSize().x / 4) {
                int page = (int)Mathf.Abs(dist.x) / (int)ViewWrapper.GetCurrentSize().x;
                if (dist.x > 0) {
                    if (curIndex < toggles.Count - 1) {
                        toggles[curIndex + 1].isOn = true;
                        curIndex += 1;
                    } else {
                        toggles[0].isOn = true;
                        curIndex = 0;
                    }
                } else if (dist.x < 0) {
                    if (curIndex > 0) {
                        toggles[curIndex - 1].isOn = true;
                        curIndex -= 1;
                    } else {
                        toggles[toggles.Count - 1].isOn = true;
                        curIndex = toggles.Count - 1;
                    }
                }
            } else {
                // The target for page curIndex is -width * curIndex, for example -2160 for page 2
                // on a 1080-wide screen; the lerp blends from the current x to that value and pins
                // y to 0.
                float tar = -ViewWrapper.GetCurrentSize().x * curIndex;
                Debug.LogError(tar);
                float ori = ADPanel_Content.anchoredPosition.x;
                Debug.LogError(ori);
                RabbitUtility.PlayLerp(delegate (float f) { ADPanel_Content.anchoredPosition = new Vector2(ori * (1 - f) + tar * f, 0); },
                    null, 9);
            }
        }
        #endregion
    }
    /// <summary>
    /// Record with one public field for each banner attribute: id, project name, position, link
    /// path, checksum, size and file type.
    /// </summary>
    public class BannerInfo :SQLObject
    {
        public int ID;
        public string PRJNAME;
        public int POSITION;
        public string HREFPATH;
        public string MD5;
        public long SIZE;
        public string FTYPE;
    }
}
