/*
 * Boots the app as a single MonoBehaviour: Start sets platform options, loads Config, initializes
 * the thread utility and view wrapper, then asks the server for the app version. The version
 * callback either calls StartApp or shows a blocking update, updating or quit screen. StartApp
 * checks the bundle JSON version, opens the first-run page, the main view or AboutUs, and sets up
 * the bad-word trie and analytics. Update maps keys to server routes and logs the results,
 * OnApplicationPause destroys or reloads the web view, and OnApplicationQuit closes the analytics
 * session opened in StartApp.
 */
using System;
using System.Collections;
using UnityEngine;
using BralaDor;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Networking;
using System.Net;
using System.Linq;

namespace ObvaZa
{
    [DisallowMultipleComponent]
    public class RabbitMain : MonoBehaviour
    {
        /// <summary>
        /// Copied into RabbitUtility.mode in Start, before any view is created.
        /// </summary>
        [SerializeField]
        public BralaDor.ProjectMode mode;
        public Canvas canvas;
        public Transform root;
        public GameObject CameraGroup;
        int[] array;
        /// <summary>
        /// Starts as StopUse and is overwritten with the server's answer in the CheckApkVersion
        /// callback.
        /// </summary>
        VersionState state = VersionState.StopUse;
        Func<string, string> square = (string x) => string.Concat(x, x);
        Dictionary<long, string> team = new Dictionary<long, string>();
        long[] phoneNums = new long[] { 13800000000L };
        string[] teamNames = new string[] { "扬帆起航er" };

        void Awake()
        {
            // Windowed mode is set here and again every frame in Update.
            Screen.fullScreen = false;
        }
        void Start()
        {
            AndroidStatusBar.statusBarState = AndroidStatusBar.States.VisibleOverContent;
            AndroidStatusBar.statusBarColor = 0xFFFFFF00;
            // Raises the limit on concurrent System.Net connections per host to 500.
            ServicePointManager.DefaultConnectionLimit = 500;
            // Keeps the player updating while the app is unfocused, so pending requests keep being
            // processed.
            Application.runInBackground = true;
            // Must run before anything below reads Config.config; StartApp logs its ServerUrl and
            // SqliteUrl.
            Config.LoadConfig("Config");
            BralaDor.ThreadUtility.Init();
            RabbitUtility.mode = mode;
            // ViewWrapper.Init has to come before InitLoading and every later use of
            // ViewWrapper.AD, Get and Set.
            ViewWrapper.Init(canvas, root);
            ViewWrapper.InitLoading();

            array = new int[] {
                 41, 16, 11, 45,
                 2, 3, 58, 72, 75, 84, 77, 1481, 87, 93, 102, 1514, 106, 114, 1576, 265,
                 278, 283, 300, 322, 309, 236, 251, 260,
                 134, 210, 195, 180, 199, 194, 148, 166, 168,
                 438, 443, 458, 464, 482, 488, 491, 505, 506,
                 714, 730, 736, 739, 754, 755,
                 604, 605, 1156, 1157, 1158, 1159, 617, 622, 632, 626, 652, 627,
                 925, 926, 936, 942, 960, 964,
                 675, 696, 654, 646, 970, 975, 1441, 987,
                 1206, 1207, 1211, 1214, 342, 353, 874, 784, 795, 371, 405, 410, 411, 419
            };

            // The fixed id list is handed to the user manager unchanged.
            UserMger.Ins.FreeLores = array;
            ViewWrapper.AD.gameObject.SetActive(true);
            // Keeps the canvas and the camera group alive when a new scene loads.
            DontDestroyOnLoad(canvas.gameObject);
            DontDestroyOnLoad(CameraGroup.gameObject);

            // The reachability check runs before the version request, which needs the network.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                ModalUtility.NormalModal("当前无网络连接，请确认网络良好后重新启动应用");
                Application.Quit();
            }
            ViewWrapper.CheckApkVersion((VersionState state) =>
            {
                this.state = state;
                // CanUse and New both continue into StartApp; StopUse and Updating hide the AD
                // object and show a blocking view instead; None shows a modal whose two callbacks
                // both quit.
                switch (state)
                {
                    case VersionState.CanUse:
                        StartApp();
                        break;
                    case VersionState.New:
                        StartApp();
                        break;
                    case VersionState.StopUse:
                        ViewWrapper.AD.gameObject.SetActive(false);
                        ViewWrapper.Set(ViewWrapper.Get<PleaseUpdateView>(), true);
                        break;
                    case VersionState.Updating:
                        ViewWrapper.AD.gameObject.SetActive(false);
                        ViewWrapper.Set(ViewWrapper.Get<UpdatingView>(), true);
                        break;
                    case VersionState.None:
                        ModalUtility.ImageModal("未检测到当前版本信息", null, () =>
                        {
                            Application.Quit();
                        }, () =>
                        {
                            Application.Quit();
                        });
                        break;

                }
            }, (string error) =>
            {
                // On a request error only a message is shown; state keeps its previous value and
                // StartApp is not called.
                ModalUtility.NormalModal("未检测到当前版本信息，请检查网络是否通畅或重新启动应用!");

            });
        }

        void StartApp()
        {
            ViewWrapper.CheckBundleJsonVersion((state) =>
            {
                if (state)
                {
                    // The MainBigPage key stays empty only until it is saved as "save" below, so
                    // the big page is built on the first launch and later launches go straight to
                    // MainView.
                    string str = RabbitUtility.LoadObject<string>("MainBigPage", false);
                    if (string.IsNullOrEmpty(str))
                    {
                        RabbitUtility.SaveObject("MainBigPage", "save", false);
                        MainBigPage mbp = ViewWrapper.Get<MainBigPage>();
                        mbp.Create(ViewWrapper.Views);
                        // The page is shown from its onCreate event rather than right after
                        // Create.
                        mbp.onCreate += (BralaDor.View a) => { mbp.Show(); };
                    }
                    else
                        ViewWrapper.Set(ViewWrapper.Get<MainView>(), true);
                }
                else
                {
                    // A false result from the bundle check leads to AboutUs instead of the main
                    // flow.
                    ViewWrapper.AD.gameObject.SetActive(false);
                    ViewWrapper.Set(ViewWrapper.Get<AboutUs>(), true);
                }
            });
            // These steps are called right after CheckBundleJsonVersion is invoked, not from its
            // callback.
            UserMger.Ins.InitIco();

            UnityUtility.Clear(ViewWrapper.Views, true);
            AddToTree();
            // Opens the analytics behavior that AppAction(false) in OnApplicationQuit closes.
            AppAction(true);
            alert.i(Config.config.ServerUrl, "#00FF00");
            alert.i(Config.config.SqliteUrl, "#00FF00");
            alert.i(string.Format("Install Mode:{0}", Application.installMode), "#00FF00");
            alert.i("Crash Report Count:" + UnityEngine.CrashReport.reports.Length, "#00FF00");
        }
        static bool full = false;
        void Update()
        {
            Screen.fullScreen = false;

            // Backspace returns early, so no other key is handled in the same frame.
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                BralaDor.Controller.Call<PublicController>().FreeScan("http://203.0.113.10/platform/schoollore/1654/266");
                return;
            }

            if (Input.GetKeyDown(KeyCode.P))
            {
                Debug.LogError(BralaDor.Request.GetCookieHeader());
            }
            if (Input.GetKeyDown(KeyCode.C))
            {
                // Each call hashes the previous call's output, so three chained values are logged.
                string str = RegexUtility.MD5Encrypt32("aaa111");
                Debug.LogError(str);
                str = RegexUtility.MD5Encrypt32(str);
                Debug.LogError(str);
                str = RegexUtility.MD5Encrypt32(str);
                Debug.LogError(str);
            }
            if (Input.GetKeyDown(KeyCode.S))
            {
                // Logs schools whose name contains the given substring and the one with the fixed
                // ID; a school that matches both is logged twice.
                Controller.Call<Routes>().GetSchool((SchoolInfo[] schools) =>
                {
                    foreach (SchoolInfo info in schools)
                    {
                        if (info.Name.Contains("衢州"))
                        {
                            Debug.LogError("衢州:" + info.Name + "_" + info.ID);
                        }
                        if (info.ID == 941)
                        {
                            Debug.LogError("941:" + info.Name + "_" + info.ID);
                        }
                    }
                });
            }

            if (Input.GetKeyDown(KeyCode.O))
            {
                Controller.Call<Routes>().GetSchoolLore(datas => { Debug.LogError(datas); }, 907, null);
            }

            if (Input.GetKeyDown(KeyCode.L))
            {
                Controller.Call<Routes>().GetLoreQRCode("VE|-1|-1|-1|16", (QrResultData data) =>
                {
                    Debug.LogError(data);
                });
            }
        }
        private void OnApplicationPause(bool pause)
        {
            Debug.LogError("Main OnApplicationPause:" + pause);
            ShowWebView web = ViewWrapper.Find<ShowWebView>();
            Debug.LogError("web != null : " + (web != null));
            Debug.LogError("curView : " + ViewWrapper.curView.GetType());
            if (web != null)
            {
                if (pause)
                {
                    // On pause the web view is destroyed only when AssessView, MovieView or
                    // ModelView is current; nothing happens when no ShowWebView exists.
                    if (ViewWrapper.curView.GetType() == typeof(AssessView) ||
                        ViewWrapper.curView.GetType() == typeof(MovieView) || ViewWrapper.curView.GetType() == typeof(ModelView))
                        web.DestoryWeb();
                }
                else if (ViewWrapper.curView.GetType() == typeof(ShowWebView))
                {
                    // On resume the page is reloaded only if ShowWebView is current and its web
                    // object is gone.
                    if (web.GetWeb() == null)
                    {
                        web.Reload();
                    }
                }
            }
        }
        void OnApplicationQuit()
        {
            AppAction(false);
            alert.i("Quit", "#00FF00");
        }
        void AppAction(bool state)
        {
            // The start and end calls use the same behavior name so the analytics SDK can pair
            // them; each carries the local time.
            if (state)
            {
                Hashtable ht = new Hashtable();
                ht.Add("Time", DateTime.Now);
                com.analysdk.unity3d.AnalySDK.behaviorStart("使用APP", ht);
                com.analysdk.unity3d.AnalySDK.trackEvent("启动APP", ht);
            }
            else
            {
                Hashtable ht = new Hashtable();
                ht.Add("Time", DateTime.Now);
                com.analysdk.unity3d.AnalySDK.behaviorEnd("使用APP", ht);
            }
        }

        void RegAccount(long Identifier, int i)
        {
            // Builds a student account with fixed school and major fields; the Identifier number
            // fills both Identifier and SNO, and i changes only RealName.
            UserInfo info = new UserInfo();
            info.Sid = 119;
            info.SchoolName = "示例学院";
            info.Credential = "<credential-hash>";
            info.GradeID = 3;
            info.Identifier = Identifier.ToString();
            info.IdentityType = IdentityType.Student;
            info.MajorID = 1;
            info.MajorName = "建筑工程技术";
            info.RealName = "学生10" + i;
            info.CourseIDs = "1";
            info.Sex = 1;
            info.LoginType = LoginType.Phone;
            info.SNO = Identifier.ToString();

            Controller.Call<Routes>().Register(info, (ResultData data) =>
            {
                if (data.Success())
                {
                    ModalUtility.NormalModal("注册成功");
                }
                else
                {
                    // Quota and duplicate-account errors get their own log text; any other code is
                    // logged as is.
                    switch (data.GetErrorCode())
                    {
                        case ServerErrorCode.OutOfRange:
                            Debug.LogError(string.Format("注册失败！该学校{0}注册限额已用完。", info.IdentityType == IdentityType.Student ? "学生" : "老师"));
                            break;
                        case ServerErrorCode.DuplicationData:
                            Debug.LogError(string.Format("注册失败！已存在该账户。"));
                            break;
                        default:
                            Debug.LogError(string.Format("注册失败！code:" + data.GetErrorCode()));
                            break;
                    }
                }
            });
        }

        void SetLoreQRCode()
        {
            Dictionary<int, string> songSet = new Dictionary<int, string>();
            int[] loreArr = new int[] { };
            string[] strs = new string[] { };
            Debug.LogError(strs);
            List<LoreUrl> loreUrls = new List<LoreUrl>();
            // loreArr and strs are parallel arrays, so strs needs at least as many entries; a
            // repeated lore id keeps its first link, and later ones are skipped through songSet.
            for (int i = 0; i < loreArr.Length; i++)
            {
                if (!songSet.ContainsKey(loreArr[i]))
                {
                    LoreUrl loreUrl = new LoreUrl();
                    loreUrl.loreid = loreArr[i];
                    loreUrl.link = strs[i];

                    loreUrls.Add(loreUrl);
                    songSet.Add(loreUrl.loreid, loreUrl.link);
                    Debug.LogError(loreUrl.loreid + ":" + loreUrl.link);
                }
            }
            Debug.LogError(loreUrls);
            Controller.Call<Routes>().SetLoreQRCode(loreUrls.ToArray(), (ResultData data) =>
            {
                Debug.LogError(data);
            });
        }

        void AddToTree()
        {
            BadWord.Init("BadWords");
            // Split keeps empty entries, so a trailing or doubled comma adds an empty key to the
            // trie.
            string[] strs = BadWord.Bad.badWords.Split(',');

            for (int i = 0; i < strs.Length; i++)
            {
                TrieTree.Instance.AddKey(strs[i]);
            }
        }


        void FindLores()
        {
            Controller.Call<Routes>().GetTypeInfo(tree =>
            {
                //建筑装饰工程技术
                string[] str0 = new string[] { "一般抹灰工程施工工艺","装饰抹灰工程施工工艺","轻钢龙骨石膏板吊顶","轻钢龙骨铝扣板吊顶","铝合金龙骨矿棉板吊顶","地面铺贴石材","架空拼花实木木地板铺贴","复合木地板铺贴","地砖铺贴","地毯铺贴-倒刺条","活动地板","石材干挂施工","墙面砖铺贴","马赛克铺贴","木装饰饰面","裱糊墙纸","墙面软包","木饰面油漆","乳胶漆","集成墙面饰面","轻钢龙骨石膏板隔墙","玻璃砖隔墙","成品木门安装","断桥铝门窗安装","门、窗套安装","卫生间盥洗台","固定橱柜（家具）制作安装 ","管道安装","卫生间洁具安装","厨柜安装"};
                string str3 = string.Empty;
                Debug.LogError(str0.Length);
                foreach (string str1 in str0)
                {

                    // Every node whose name3 equals the trimmed entry adds its id3 and a comma, so
                    // str3 ends with a comma and an entry matching two nodes adds two ids; for
                    // example matches with ids 5 and 9 give "5,9,".
                    foreach (LayerTree tt in tree)
                    {
                        if (tt.name3 == str1.Trim())
                        {

                            Debug.LogError(tt.name3 + "," + tt.id3);
                            str3 = str3 + tt.id3 + ",";
                        }
                    }
                }
                Debug.LogError(str3);
            }, null);
        }
    }


    /// <summary>
    /// Pairs a lore id with its link; SetLoreQRCode sends an array of these to the server.
    /// </summary>
    public class LoreUrl
    {
        public int loreid;
        public string link;
    }
}
