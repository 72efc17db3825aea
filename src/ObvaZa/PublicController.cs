/*
 * Routes scanned QR codes and links to login, class joining, lore pages or movies, and fetches
 * images, asset bundles and lore downloads, caching each under Application.persistentDataPath.
 * FreeScan is the entry point for codes: links that carry the configured server or socket IP go to
 * RealScan, which dispatches on a path segment; any other text is looked up on the server as a
 * legacy lore code. Loaders check an in-memory pool first, then a local file, then download and
 * save before loading. Static state (modelPool, loadList, LoaderUsing) is shared by every
 * instance. Model bundles are stored on disk in Xor form, and movies in the Encrpty layout that
 * Decrpty reverses.
 */
using EasyAR;
using Newtonsoft.Json;
using BralaDor;
using RabbitSQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Timer = System.Timers.Timer;

namespace ObvaZa
{
    public class PublicController : Controller
    {
        #region 屏幕转向处理

        /// <summary>
        /// 处理屏幕翻转问题
        /// </summary>
        /// <param name="dirct"></param>
        public static void SetScreenDirct(ScreenOrientation dirct)
        {
            Screen.orientation = dirct;
        }

        #endregion

        #region AB包加载

        public float progress;

        /// <summary>
        /// Model bundles keyed by the relative path passed to LoadModelAB; a hit skips both disk
        /// and network.
        /// </summary>
        public static Dictionary<string, AssetBundle> modelPool = new Dictionary<string, AssetBundle>();
        public int[] loadingID;
        /// <summary>
        /// Queue of layers awaiting download, drained head-first by DownLoadMultiLore.
        /// </summary>
        public static List<Layer> loadList = new List<Layer>();
        /// <summary>
        /// True while DownLoadMultiLore is working through loadList; it is reset once the list is
        /// found empty.
        /// </summary>
        public static bool LoaderUsing;

        #endregion

        #region 通用方法

        #region 二维码与链接处理

        /// <summary>
        /// 处理新版知识点
        /// </summary>
        /// <param name="sid"></param>
        /// <param name="loreid"></param>
        private void GoLore(int sid, int loreid)
        {
            Debug.Log("GoLore:"+ sid+","+ loreid);
            // Fetches the whole layer tree and looks for the entry whose id3 equals loreid; its
            // name1 and name2 become the page titles, and the source view opens as a NormalLore
            // source for the given school.
            Call<Routes>().GetTypeInfo((LayerTree[] datas) =>
            {
                Debug.Log("LayerTree:" + datas.Length);    
                var type = datas.Where(x => x.id3 == loreid);
                if (type.Any())
                {
                    // Any() above guarantees that First() finds an element here.
                    var data = datas.Where(x => x.id3 == loreid).First();
                    LayerInfo layerinfo = new LayerInfo();
                    layerinfo.Name = data.name1;
                    layerinfo.SmallName = data.name2;

                    SourceInfo sourceinfo = new SourceInfo();
                    sourceinfo.sid = sid;
                    sourceinfo.tid = loreid;
                    sourceinfo.select = SelectSourceType.NormalLore;

                    (Call<Page>()).ToSourceView(null, DataModel.CreateDatas(layerinfo, sourceinfo));
                }
                else
                {
                    ModalUtility.NormalModal("扫描失败，未找到知识点!");
                }
            });
        }

        /// <summary>
        /// Splits a numeric class code into a school part and a class part. The code needs at least
        /// four characters for Substring(0,4).
        /// </summary>
        private void RealJoinClass(string code)
        {
            // The first four digits are the school ID and the rest is the class ID, e.g. "12345"
            // gives sid 1234 and classid 5.
            int sid = code.Substring(0,4).ToInt();
            int classid = code.Substring(4).ToInt();

            // A class can only be joined by a user from the same school; other codes get a modal
            // and no request is sent.
            if (UserMger.Ins.User.Sid == sid)
            {
                Call<Routes>().ApplyClass(classid, UserMger.Ins.User.ID);
            }
            else
            {
                ModalUtility.NormalModal("扫描失败，无法加入，此班级不是自己院校的班级!");
            }
        }

        /// <summary>
        /// 进行所有二维码与链接分类 
        /// </summary>
        /// <param name="value"></param>
        public void FreeScan(string value)
        {
            Debug.Log("PublicControllerFreeScan:" + value);
            // Links to this platform's own server are parsed by URL path. Everything else is sent
            // to the server as a legacy lore code.
            if (value.Contains(Config.config.ServerIP)|| value.Contains(Config.config.SocketIP))
            {
                RealScan(value);
            }
            else
            { 
                OldSchoolLore(value);
            }
        }

        private void RealScan(string value)
        {
            // Server links without "/platform/" fall through with no message.
            if (value.Contains("/platform/"))
            {
                // Every platform action needs a logged-in user, so a logged-out scan only opens
                // the login view.
                if (UserMger.Ins.isLogin == false)
                {
                    Call<Page>().ToLoginView();
                    return;
                }
                // This initial value is always replaced: each matching branch sets its own type,
                // and the unmatched case returns.
                URLType type = URLType.Joinclass;
                // Checks run in order, so a URL containing several markers is treated as the first
                // one matched.
                if (value.Contains("/joinclass/"))
                {
                    type = URLType.Joinclass;
                }
                else if (value.Contains("/schoollore/"))
                {
                    Debug.Log("school：" + value);
                    type = URLType.SchoolLore;
                }
                else if (value.Contains("/platformlogin/"))
                {
                    type = URLType.PlatformLogin;
                }
                else
                {
                    ModalUtility.NormalModal("扫描失败，无法识别的二维码！");
                    return;
                }
                switch (type)
                {
                    //平台登陆
                    case URLType.PlatformLogin:
                        PlatformLogin(value);
                        break;
                    //加入班级
                    case URLType.Joinclass:
                        JoinClass(value);
                        break;
                    //新版知识点
                    case URLType.SchoolLore:
                        SchoolLore(value);
                        break;
                }
            }
        }

        #region 知识点二维码处理

        /// <summary>
        /// 处理老版知识点
        /// </summary>
        /// <param name="value"></param>
        private void OldSchoolLore(string value)
        {
            // Asks the server to resolve the scanned text. A null reply means the code is unknown.
            // Otherwise a login is required before any navigation.
            Call<Routes>().GetLoreQRCode(value, (QrResultData data) =>
            {
                if (data != null)
                {
                    if (UserMger.Ins.isLogin)
                    {
                        // A non-empty md5 marks a personal movie code, which is played without the
                        // school check. Plain lore codes must belong to the user's own school.
                        if(!string.IsNullOrEmpty(data.md5))
                        { 
                            GoMovie(data);                        
                        }
                        else if (data.SchoolID == UserMger.Ins.User.Sid)
                        {
                            GoLore(data.SchoolID, data.LoreID);
                        }
                        else
                        {
                            ModalUtility.NormalModal("扫描失败，此二维码不属于自己院校!");
                        }
                    }
                    else
                    {
                        Call<Page>().ToLoginView();
                        ModalUtility.NormalModal("请先登录！");
                    }
                }
                else
                {
                    ModalUtility.NormalModal("扫描失败，无法识别的二维码！");
                }
            });  
        }

        /// <summary>
        /// 前往个性化知识点视频
        /// </summary>
        /// <param name="data"></param>
        private void GoMovie(QrResultData data)
        {
            // Purchase state is read from the local source database, so a lore that is not marked
            // as bought never reaches the movie view.
            bool IsBuy = SourceSqlDataMger.Instance.IsBuyLorePoint(data.LoreID);        
            if (IsBuy == false)
            {
                ModalUtility.NormalModal("暂无当前视频查看权限");
                return;
            }        
            // Despite the variable name, this holds the full upload URL of "<md5>.mp4", passed to
            // the movie view as its url.
            string md5 = Config.config.GetUploadUrl(data.md5 + ".mp4");
            Call<Page>().ToMovieView(ViewWrapper.curView, DataModel.CreateDatas(new NormalData() { url = md5 }));
        }

        #endregion

        #region 班级二维码处理

        /// <summary>
        /// 加入班级
        /// </summary>
        /// <param name="value"></param>
        private void JoinClass(string value)
        {
            // Only students may join. The class code is the last segment after "/joinclass/", e.g.
            // "…/platform/joinclass/12345" yields "12345".
            if (UserMger.Ins.User.IdentityType == IdentityType.Student)
            {
                string[] str = value.Split(new string[] { "/joinclass/" }, StringSplitOptions.RemoveEmptyEntries);
                string strCode = str[str.Length - 1];
                int sid = 0;
                // The code must parse as an int before RealJoinClass splits it, so letters or
                // out-of-range values are rejected here.
                if (int.TryParse(strCode, out sid))
                {
                    RealJoinClass(strCode);
                }
                else
                {
                    ModalUtility.NormalModal("扫描失败，无法识别的二维码！");
                }
            }
            else
            {
                ModalUtility.NormalModal("教师身份无法加入班级！");
            }
        }

        #endregion

        /// <summary>
        /// 处理新版知识点
        /// </summary>
        /// <param name="value"></param>
        private void SchoolLore(string value)
        {
            // Expects "<schoolId>/<loreId>" after "/schoollore/", e.g. "…/schoollore/1001/57"
            // opens lore 57 of school 1001.
            string[] strUrl = value.Split(new string[] { "/schoollore/" }, StringSplitOptions.RemoveEmptyEntries);
            string str = strUrl[strUrl.Length - 1];

            int scantSid = -1, scantLid = -1;
            string[] strids = null;
            if (str.Contains("/"))
            {
                strids = str.Split('/');
                // Exactly two parts are accepted, so a trailing slash such as "1001/57/" gives
                // three parts and is rejected.
                if (strids.Length != 2)
                {
                    ModalUtility.NormalModal("扫描失败，不是对应任务的二维码！");
                }
                else if (int.TryParse(strids[0], out scantSid) && int.TryParse(strids[1], out scantLid))
                {
                    // Both IDs must parse as ints before the login and same-school checks; a
                    // logged-out user is sent to the login view.
                    if (UserMger.Ins.isLogin)
                    {
                        if (scantSid == UserMger.Ins.User.Sid)
                        {
                            GoLore(scantSid, scantLid);
                        }
                        else
                        {
                            ModalUtility.NormalModal("扫描失败，此二维码不属于自己院校!");
                        }
                    }
                    else
                    {
                        Call<Page>().ToLoginView();
                        ModalUtility.NormalModal("请先登录！");
                    }
                }
                else
                {
                    ModalUtility.NormalModal("扫描失败，无法识别的二维码！");
                }
            }
            else
            {
                ModalUtility.NormalModal("扫描失败，无法识别的二维码！");
            }
        }

        #region 网页登陆到APP

        /// <summary>
        /// 授权网页登陆
        /// </summary>
        /// <param name="value"></param>
        private void PlatformLogin(string value)
        {
            // The token after "/platformlogin/" must be exactly 32 characters; any other length is
            // reported as unrecognised.
            string[] str = value.Split(new string[] { "/platformlogin/" }, StringSplitOptions.RemoveEmptyEntries);
            string strCode = str[str.Length - 1];            
            if (strCode.Length == 32)
            {
                Debug.Log(strCode + "_32");
                // The web login is only sent after the user confirms in the modal. It pairs the
                // current user ID with the scanned token, and the reply's Success() picks the
                // result message.
                ModalUtility.ImageModal("是否授权登录？", null, () =>
                {
                    Call<Routes>().MobWebLogin(UserMger.Ins.User.ID, strCode, (ResultData rd) =>
                    {
                        if (rd.Success())
                        {
                            ModalUtility.NormalModal("登录成功！");
                        }
                        else
                        {
                            ModalUtility.NormalModal("登录失败！");
                        }
                    });
                });
            }
            else
            {
                ModalUtility.NormalModal("扫描失败，无法识别的二维码！");
            }
        }

        #endregion

        #region 微信小程序打开

        public void InitWebOpen(string msg)
        {
            // Rebuilds a platform URL from an underscore-separated message and hands it to
            // FreeScan, as if the link had been scanned. Example: "joinclass_12345" becomes
            // "<ServerUrl>platform/joinclass/12345".
            if (msg.Contains("_"))
            {
                var urls = msg.Split('_');
                var openType = urls[0];
                string url = string.Empty;
                if (openType == "joinclass")
                {
                    url = $"{Config.config.ServerUrl}platform/joinclass/{urls[1]}";               
                }
                // The schoollore form needs three parts, e.g. "schoollore_1001_57" gives
                // ".../schoollore/1001/57".
                if (openType == "schoollore")
                {
                    url = $"{Config.config.ServerUrl}platform/schoollore/{urls[1]}/{urls[2]}";                
                }
                FreeScan(url);
            }
        }

        #endregion

        #endregion

        #region 版本更新

        public void UpdateVersion()
        {
            // Opens the platform page in the system browser instead of updating inside the app.
            string registerUrl = Config.config.ServerUrl + "platform/walkclass";
            Application.OpenURL(registerUrl);
        }

        #endregion

        #region 获取图片

        public void GetImage(string path, Image image)
        {
            // Swaps "upload/" for "upload/ico/", so the icon copy is requested. The local cache
            // path mirrors the server-relative path.
            path = path.Replace("upload/", "upload/ico/");
            if (!string.IsNullOrEmpty(path))
            {                
                string serverurl = string.Empty;
                serverurl = Config.config.ServerUrl + path;
                string localurl = Application.persistentDataPath +"/"+ path;

                DownloadImage(localurl, serverurl, image);
            }
        }
        
        public void GetIcoImage(string path, Image image)
        {
            // The path is relative to upload/ico on both the server and the local cache.
            string serverurl = Config.config.ServerUrl + "upload/ico/" +path;
            string localurl = Application.persistentDataPath +"/upload/ico/"+ path;
            DownloadImage(localurl, serverurl, image);
        }

        /// <summary>
        /// Loads an upload image from the local cache, or downloads and caches it first. The
        /// optional action runs only after the sprite has been assigned.
        /// </summary>
        public void GetUploadImage(string url, Image image, UnityAction action = null)
        {            
            string localUrl = Application.persistentDataPath + "/upload/" + url;
            string netUrl = Config.config.ServerUrl + "upload/" + url;
            // A cached file is used as is and is never checked against the server copy.
            if (File.Exists(localUrl))
            {
                RabbitUtility.LoadSprite(localUrl, sprite =>
                {
                    image.sprite = sprite;
                    if(action != null)action.Invoke();
                });                         
            }
            else
            {                
                Require.WebDownLoad(netUrl, (bytes) =>
                {
                    Debug.LogError(netUrl);
                    // Only the top upload folder is created before the bytes are written under it.
                    Directory.CreateDirectory(Application.persistentDataPath + "/upload");
                    File.WriteAllBytes(localUrl, bytes);
                    RabbitUtility.LoadSprite(localUrl, sprite =>
                    {
                        image.sprite = sprite;
                        if (action != null) action.Invoke();
                    });
                });
            }
        }
        #region Private

        /// <summary>
        /// Here url is the local cache path and headpath is the server address. A cached file is
        /// shown directly; otherwise the download is written to url and then loaded.
        /// </summary>
        private void DownloadImage(string url, string headpath, Image image)
        {
            if (File.Exists(url))
            {
                //头像文件存在
                RabbitUtility.LoadSprite(url, sprite =>
                {
                    image.sprite = sprite;
                });
            }
            else
            {
                //头像文件不存在，下载图片，保存到本地 
                Require.WebDownLoad(headpath, (bytes) =>
                {
                    var dir = Application.persistentDataPath + "/upload/ico";
                    // The icon folder is created on first use, and after that both branches do the
                    // same write-then-load.
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                        File.WriteAllBytes(url, bytes);
                        RabbitUtility.LoadSprite(url, sprite =>
                        {
                            image.sprite = sprite;
                        });
                    }
                    else
                    {
                        File.WriteAllBytes(url, bytes);
                        RabbitUtility.LoadSprite(url, sprite =>
                        {
                            image.sprite = sprite;
                        });
                    }
                });
            }
        }

        #endregion

        #endregion

        #region 加载AB包

        #region 预加载

        /// <summary>
        /// 加载AB包
        /// </summary>
        /// <param name="name"></param>
        /// <param name="action"></param>
        public void LoadAtlasBundle(string name, UnityAction<AssetBundle> action, bool allPath = false)
        {
            // Resolves an atlas bundle from ViewWrapper.atlasABPool, then from the local bundle
            // folder, then from the server. The file name is used without any suffix.
            string bundlepath = ViewWrapper.GetAtlasAssetBundlePath();
            string serverUrl = Config.config.GetServerAssetBundleUrl();
            string fileDir = Config.config.GetLocalAssetBundleUrl();
            string abName = name;
            string fileName = fileDir + bundlepath + abName;
            string serverFileName = serverUrl + bundlepath + abName;
            // The pool is keyed by name, so repeated calls reuse one loaded AssetBundle.
            if (ViewWrapper.atlasABPool.ContainsKey(name) == true)
            {
                if (action != null) action(ViewWrapper.atlasABPool[name]);
            }
            else if (File.Exists(fileName))
            {
                // A bundle found on disk is loaded and pooled synchronously, so the action runs
                // before this method returns.
                AssetBundle bundle = AssetBundle.LoadFromFile(fileName);
                ViewWrapper.atlasABPool.Add(name, bundle);
                if (action != null) action(bundle);
            }
            else
            {
                Require.WebDownLoad(serverFileName,
                    data =>
                    {
                        if (!Directory.Exists(fileDir + bundlepath)) Directory.CreateDirectory(fileDir + bundlepath);
                        Debug.Log(serverFileName + " Bundle is load!");
                        File.WriteAllBytes(fileName, data);
                        AssetBundle bundle = AssetBundle.LoadFromFile(fileName);
                        // This is checked again because the download finishes later and another
                        // call may have pooled the same name meanwhile; Dictionary.Add would throw
                        // on a duplicate key.
                        if (ViewWrapper.atlasABPool.ContainsKey(name) == false) ViewWrapper.atlasABPool.Add(name, bundle);
                        if (action != null) action(bundle);
                    }
                );
            }
        }

        /// <summary>
        /// The bundle type picks the file suffix (.items, .views or .atlas), the server folder and
        /// the shared pool. The name is lower-cased for file names but used unchanged as the pool
        /// key.
        /// </summary>
        public void LoadItemBundle(string name, BundleType type, UnityAction<AssetBundle> action)
        {
            // This placeholder pool is only kept when the type matches none of the cases below.
            Dictionary<string, AssetBundle> abPool = new Dictionary<string, AssetBundle>();
            string abName = string.Empty;
            string bundlepath = string.Empty;
            switch (type)
            {
                case BundleType.Item:
                    abName = name.ToLower() + ".items";
                    bundlepath = ViewWrapper.GetItemAssetBundlePath();
                    abPool = ViewWrapper.itemsABPool;
                    break;
                case BundleType.View:
                    abName = name.ToLower() + ".views";
                    bundlepath = ViewWrapper.GetViewAssetBundlePath();
                    abPool = ViewWrapper.viewsABPool;
                    break;
                case BundleType.Atlas:
                    abName = name.ToLower() + ".atlas";
                    bundlepath = ViewWrapper.GetAtlasAssetBundlePath();
                    abPool = ViewWrapper.atlasABPool;
                    break;
            }
            // A pooled bundle is reused only when a callback is supplied and the entry is not
            // null.
            if (abPool.ContainsKey(name) && action != null && abPool[name] != null)
            {
                action(abPool[name]);
                return;
            }

            //网络文件资源地址
            string serverUrl = Config.config.GetServerAssetBundleUrl();
            //本地资源目录     
            string fileDir = Config.config.GetLocalAssetBundleUrl();
            //Json文件名             
            string jsonName = name.ToLower() + ".json";
            //Json文件路径
            string jsonPath = fileDir + bundlepath + jsonName;
            //资源本地存储路径
            string fileName = fileDir + bundlepath + abName;
            //网络资源路径
            string serverFileName = serverUrl + bundlepath + abName;


            // The server's <name>.json manifest is fetched each time a bundle is not served from
            // the pool. Its Hash decides whether the local copy is still current.
            Require.WebGet(Config.config.GetServerAssetBundleUrl() + bundlepath + name.ToLower() + ".json", json =>
            {
                BundleInfo serverInfo = RabbitJson.ConvertJson<BundleInfo>(json);
                //判断本地有无
                if (File.Exists(fileName))
                {
                    string jsonStr = File.ReadAllText(jsonPath, System.Text.Encoding.Default);

                    BundleInfo localInfo = RabbitJson.ConvertJson<BundleInfo>(jsonStr);

                    //判断更新
                    if (serverInfo.Hash != localInfo.Hash)
                    {
                        // On a hash mismatch the new bundle is downloaded. The manifest is written
                        // next to it so the next call compares against this version.
                        Require.WebDownLoad(serverFileName,
                            data =>
                            {
                                Debug.Log(serverFileName + " Bundle is load!");
                                File.WriteAllText(jsonPath, json);
                                File.WriteAllBytes(fileName, data);

                                if (action != null)
                                {
                                    AssetBundle bundle = AssetBundle.LoadFromFile(fileName);
                                    action(bundle);
                                    if (!abPool.ContainsKey(name)) abPool.Add(name, bundle);
                                }
                            }
                        );
                    }
                    else
                    {
                        // With equal hashes, the local bundle is loaded only when both the
                        // manifest and the bundle files are present.
                        if (File.Exists(jsonPath) && File.Exists(fileName))
                        {
                            if (action != null)
                            {
                                AssetBundle bundle = AssetBundle.LoadFromFile(fileName);
                                action(bundle);
                                if (!abPool.ContainsKey(name)) abPool.Add(name, bundle);
                            }
                            return;
                        }
                    }
                }
                else
                {
                    Require.WebDownLoad(serverFileName,
                        data =>
                        {
                            // First download for this name: the folder is created, then the
                            // manifest and the bundle are saved before loading.
                            Directory.CreateDirectory(fileDir + bundlepath);

                            File.WriteAllText(jsonPath, json);
                            File.WriteAllBytes(fileName, data);

                            if (action != null)
                            {
                                AssetBundle bundle = AssetBundle.LoadFromFile(fileName);
                                action(bundle);
                                if (!abPool.ContainsKey(name)) abPool.Add(name, bundle);
                            }
                        }
                    );
                }
            }, null, null, true);
        }
        #endregion

        #region 加载模型 

        /// <summary>
        /// 载入模型
        /// </summary>
        public void LoadModelAB(string path,UnityAction<AssetBundle> action,UnityAction<float> progress = null)
        {
            // Model bundles are kept under persistentDataPath/material in Xor form and are turned
            // back with Xor before AssetBundle.LoadFromMemory.
            string localfile = Application.persistentDataPath + "/material";
            string localpath = Path.Combine(localfile, path);
            string netpath = Config.config.GetUploadUrl(path);

            Directory.CreateDirectory(localfile);
            // A pool or disk hit reports progress 1 at once, while a download reports through
            // WebDownLoad's progress callback.
            if (modelPool.ContainsKey(path))
            {
                action(modelPool[path]);
                if (progress != null) progress(1);
            }
            else if (File.Exists(localpath))
            {
                byte[] bytes = File.ReadAllBytes(localpath);
                // Xor changes the array in place, so the bytes read here are consumed by the load.
                AssetBundle depModel = AssetBundle.LoadFromMemory(Xor(bytes));
                modelPool.Add(path, depModel);
                action(depModel);
                if (progress != null) progress(1);
            }
            else
            {
                Require.WebDownLoad(Config.config.GetUploadUrl(path), (bytes) =>
                {
                    if (bytes != null)
                    {
                        // The file is written before Xor is applied, so disk keeps the stored
                        // form; because Xor changes the same array, swapping these steps would
                        // save decoded bytes. A null download calls neither the action nor
                        // progress.
                        File.WriteAllBytes(localpath, bytes);
                        AssetBundle depModel = AssetBundle.LoadFromMemory(Xor(bytes));
                        modelPool.Add(path, depModel);
                        action(depModel);
                    }
                }, progress);
            }
        }
        #endregion

        #region 动作核心

        /// <summary>
        /// Ensures the pool has an entry for name. If the pooled bundle is null, it loads the file
        /// again for the callback without storing that second load.
        /// </summary>
        private void DoAction(string name, string fileName, Dictionary<string, AssetBundle> abPool, UnityAction<AssetBundle> action)
        {
            if (!abPool.ContainsKey(name))
            {                
                abPool.Add(name, AssetBundle.LoadFromFile(fileName));
                if (action != null)
                {
                    if (abPool[name] != null)
                    {
                        action(abPool[name]);
                    }
                    else
                    {
                        action(AssetBundle.LoadFromFile(fileName));
                    }
                }
            }
            else
            {
                if (action != null)
                {
                    if (abPool[name] != null)
                    {
                        action(abPool[name]);
                    }
                    else
                    {
                        action(AssetBundle.LoadFromFile(fileName));
                    }
                }
            }
        }

        #endregion

        #endregion

        #region 补充方法

        #region 时间处理
        /// <summary>
        /// 开启任务失效任务监听器
        /// </summary>
        /// <param name="endtime"></param>
        /// <param name="action"></param>
        public void TaskTimer(string endtime, UnityAction<bool> action)
        {
            // endtime is parsed with Convert.ToDateTime. An end time already in the past reports
            // false at once.
            TimeSpan tasktime = Convert.ToDateTime(endtime) - DateTime.Now;
            if (tasktime.TotalSeconds < 0)
            {
                if (action != null) action(false);
                return;
            }
            int usetime = 0;
            RabbitUtility.LoopTimer(1, (Timer a) => {
                usetime++;
                // The counter goes up once per tick, and true is reported when it reaches the
                // remaining whole seconds minus three; e.g. 63.5 s left gives (int)63.5 = 63, so
                // it fires on tick 60.
                if (usetime == (int)tasktime.TotalSeconds - 3)
                {
                    if (action != null) action(true);
                    return;
                }
            });            
        }
        #endregion

        #region 任务重试
        
        #region 单任务重试

        public void ListAddLoad(Layer layer)
        {
            // Adds the layer to the shared static queue, so every instance sees it.
            loadList.Add(layer);
        }

        public void ListRemoveLoad(Layer layer)
        {
            loadList.Remove(layer);
        }

        #endregion  

        //单任务下载
        public void DownLoadMultiLore(UnityAction<Layer, float> progress)
        {          
            // Downloads loadList[0] and calls itself again when that download finishes. This
            // method never removes the head, so entries must be taken off elsewhere, such as with
            // ListRemoveLoad, for the loop to reach the next layer or to stop.
            LoaderUsing = true;
            if (loadList.Count == 0)
            {
                LoaderUsing = false;
                return;
            }
            DownLoadLoreSource(loadList[0], () =>
            {
                //单任务下载
                DownLoadMultiLore(progress);
            }, progress);

        }

        /// <summary>
        /// 获取知识点资源，并下载保存到本地文件
        ///  </summary>
        /// <param name="layer"></param>
        public void DownLoadLoreSource(Layer layer, UnityAction action = null, UnityAction<Layer,float> progress = null)
        {
            // Chains three server requests in order (labels, then assessments, then movies),
            // filling one LoreInfo. It saves the record as "lore_<id>" in the user's lore folder
            // before any movie is handled.
            LoreInfo lore = new LoreInfo();
            lore.layer = layer;
            // When no user is logged in this is empty, so the record path becomes just
            // "lore_<id>".
            string loreDir = GetLoreDir();
            Call<Routes>().GetSourceInfo(layer.id, RequireSourceType.label, (SourcesInfo[] labels) =>
            {
                lore.label = SourcesInfo.ToLabelInfoArray(labels);
             
                Call<Routes>().GetAssessInfo(layer.id, (AssessInfo[] assessinfos) =>
                {
                    lore.assess = assessinfos;
                    Call<Routes>().GetSourceInfo(layer.id, RequireSourceType.movie, (SourcesInfo[] movies) =>
                    {
                        // Only the first movie returned is kept.
                        if (movies.Length > 0)
                        {
                            lore.movie = movies[0].ToMovieInfo();
                            RabbitUtility.SaveObject(loreDir + "lore_" + layer.id, lore, true);     
                          
                            string movieDir = Application.persistentDataPath+ "/PersonalData/MoviePool/";
                            Directory.CreateDirectory(movieDir);
                            // Movies go to a pool shared by all users and are named
                            // "<filename>.rtvideo". An existing file counts as done, reports
                            // progress 1 and continues the chain.
                            string filePath = movieDir + lore.movie.filename + ".rtvideo";
                            if (File.Exists(filePath))
                            {
                                ModalUtility.Nonmodal(layer.name + "已存在");                                
                                if(progress != null) progress(layer, 1);
                                if(action != null) action();
                                return;
                            }
                            Call<Routes>().LoadLoreMovie(lore.movie.filename, lore.movie.entension, bytes =>
                           {
                               // The downloaded movie is stored in the Encrpty layout. The
                               // completion action runs after the write, and progress is reported
                               // only through the download callback.
                               Encrpty(bytes, filePath);
                               ModalUtility.Nonmodal(layer.name + "知识点下载完成");                              
                               if (action != null) action();
                           }, (process) =>
                           {
                               if (progress != null) progress(layer, process);
                           });
                        }
                        else
                        {
                            // Without a movie, the completion message and progress 1 are shown
                            // only when a progress callback was given, but the action always runs.
                            RabbitUtility.SaveObject(loreDir + "lore_" + layer.id, lore, true);
                            if (progress != null)
                            {
                                ModalUtility.Nonmodal(layer.name + "知识点下载完成");
                                progress(layer, 1);
                            }
                            if (action != null) action();
                        }
                    });
                });
            });
        }
       /// <summary>
       /// 资源文件加密
       /// </summary>
       /// <param name="bytes"></param>
       /// <param name="path"></param>
        static public void Encrpty(byte[] bytes, string path)
        {
            // Writes the bytes with 100 zero bytes inserted at offset 100, e.g. a 300-byte input
            // becomes a 400-byte file. The input must hold at least 100 bytes, or InsertRange
            // throws.
            List<byte> filebytes = new List<byte>();
            filebytes = bytes.ToList();
            byte[] source = new byte[100];
            filebytes.InsertRange(100, source);
            File.WriteAllBytes(path, filebytes.ToArray());
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="path"></param>
        static public byte[] Decrpty(string path)
        {
            // Reverses Encrpty by removing the 100 bytes at offset 100. Files shorter than 200
            // bytes make RemoveRange throw.
            List<byte> filebyte = new List<byte>();
            filebyte = File.ReadAllBytes(path).ToList();
            filebyte.RemoveRange(100, 100);
            return filebyte.ToArray();
        }

        /// <summary>
        /// 某个文件夹中的内容
        /// </summary>
        /// <param name="dir">文件路径</param>
        public static void DeleteFolder(string dir)
        {
            // Deletes the contents of dir, but not dir itself. Each entry is attempted separately,
            // and any exception is swallowed, so a failed entry is left in place without notice.
            foreach (string file in Directory.GetFileSystemEntries(dir))
            {
                if (File.Exists(file))//文件中包含的名称是文件
                {
                    try
                    {
                        var fi = new FileInfo(file);//实例化FileInfo类
                        // Clears a ReadOnly attribute first, found by searching the attribute
                        // flags' string form, since File.Delete cannot remove read-only files.
                        if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                        {
                            fi.Attributes = FileAttributes.Normal;
                        }                       
                        File.Delete(file);//直接删除没有只读属性的文件
                    }
                    catch
                    {
                    }
                }
                else  //包含的文件中包括文件夹
                {
                    try
                    {
                        DirectoryInfo fileInfo = new DirectoryInfo(file);
                        // A subfolder is recursed into only when it directly contains files.
                        // Directory.Delete without the recursive flag then succeeds only if the
                        // folder is empty.
                        if (fileInfo.GetFiles().Length != 0)
                        {
                            //如果文件夹不为空，递归删除
                            DeleteFolder(fileInfo.FullName);
                        }
                        Directory.Delete(file);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 遍历文件夹中的类容
        /// </summary>
        /// <param name="dir">文件路径</param>
        /// <returns></returns>
        public static List<string> Director(string dir)
        {
            // Returns full paths of all files under dir, depth-first, entering subfolders before
            // the later entries of the same level, and logs each path.
            List<string> filelist = new List<string>();
            DirectoryInfo di = new DirectoryInfo(dir); //文件路径
            FileSystemInfo[] fileinfo = di.GetFileSystemInfos();
            foreach (FileSystemInfo i in fileinfo)
            {
                if (i is DirectoryInfo)         //如果是文件夹
                {
                    filelist.AddRange(Director(i.FullName));      //递归调用（是文件夹继续循环）
                }
                else    
                {
                    filelist.Add(i.FullName);     
                    Debug.LogError(i.FullName);
                }
            }
            return filelist;
        }

        /// <summary>
        /// 获取用户的知识点目录
        /// </summary>
        /// <returns></returns>
        public static string GetLoreDir()
        {
            if (UserMger.Ins.isLogin == false) return string.Empty;
            // The user ID comes before persistentDataPath in the arguments, giving e.g.
            // "<persistentDataPath>/PersonalData/42/LoadedLores/".
            return string.Format("{1}/PersonalData/{0}/LoadedLores/", UserMger.Ins.User.ID,Application.persistentDataPath);
        }

        /// <summary>
        /// 获取用户资源目录
        /// </summary>
        /// <returns></returns>
        public static string GetSourceDir()
        {
            // Per-user sources folder, in the same layout as GetLoreDir; it is empty when no user
            // is logged in.
            if (UserMger.Ins.isLogin == false) return string.Empty;
            return string.Format("{1}/PersonalData/{0}/LoadedSources/", UserMger.Ins.User.ID,Application.persistentDataPath);
        }

        /// <summary>
        /// 获取本地的视频资源目录
        /// </summary>
        /// <returns></returns>
        public static string GetMovieDir()
        {
            // Shared by all users, unlike the per-user lore and source folders.
            return string.Format("{0}/PersonalData/MoviePool/",Application.persistentDataPath);
        }

        /// <summary>
        /// 获取本地视频的临时解密目录
        /// </summary>
        /// <returns></returns>
        public static string GetMovieTempDir()
        {
            // Temp subfolder of the movie pool.
            return string.Format("{0}/PersonalData/MoviePool/Temp/",Application.persistentDataPath);
        }

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Repeating key used by Xor on model bundle bytes.
        /// </summary>
        static private readonly byte[] xorKey = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 };

        /// <summary>
        /// Changes the given buffer in place and returns that same array. Applying it twice
        /// restores the original bytes.
        /// </summary>
        static public byte[] Xor(byte[] buffer)
        {
            int len = xorKey.Length;
            for (int i = 0; i < buffer.Length; i++)
            {

                // The key repeats along the buffer: byte i is combined with key entry i modulo the
                // key length.
                buffer[i] = (byte)(buffer[i] ^ xorKey[i % len]);
            }
            return buffer;
        }
    }
}
