/*
 * Keeps the app's view navigation in static state, so Init must run before any other member. Init
 * locates the UI roots, registers every View subclass by its class name, and builds the title bar
 * and state bar. Show pushes a view onto viewPool, whose top is curView, either reusing a view
 * from bufferPool or creating one by reflection. Back pops the top view into bufferPool and then
 * destroys or hides it. WaitShow carries the pending step that shows a view and updates the title
 * until the view is ready. Raycasts on the views root stay blocked from the start of a transition
 * until its show or back callback runs. Helpers cover the loading overlay, per-platform bundle
 * folders and the app version check.
 */
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UnityEngine.Events;
using System.Linq;
using BralaDor;
using UnityEngine.Networking;
using System.Threading;
using System.Timers;
using RabbitSQLite;

namespace ObvaZa
{
    /// <summary>
    /// 页面包裹类
    /// </summary>
    public class ViewWrapper
    {
        /// <summary>
        /// 页面初始化
        /// </summary>
        public static void Init(Canvas RabbitCanvas , Transform RabbitUI)
        {
            ViewWrapper.RabbitCanvas = RabbitCanvas;
            ViewWrapper.RabbitUI = RabbitUI;
            Views = RabbitUI.Find("Views");
            Loading = RabbitUI.Find("Loading");
            EasyAR = RabbitUI.Find("ARCamera");
            AD = RabbitUI.Find("AD");           
            RabbitUIGroup = RabbitUI.GetComponent<CanvasGroup>();
            // Views are keyed by the type's simple name, so two View subclasses with the same name
            // in different namespaces make Add throw.
            views = new Dictionary<string, Type>();
            viewPool = new BetterList<View>();
            bufferPool = new BetterList<View>();
            groupPool = new Dictionary<ViewGroup, BetterList<View>>();
            var types = RabbitUtility.GetChildTypes(typeof(View));
            for (int i = 0; i < types.Length; i++)
            {
                views.Add(types[i].Name, types[i]);
            }
            // The title and state bar wrap fixed children of the UI root, and Android back presses
            // go to the title's back handler.
            Title = new TitleView(RabbitUI.Find("Title").gameObject);
            StateBar = new StateBar(RabbitUI.Find("StateBar").gameObject);
            DevMger.ins.OnAndroidBack = Title.BackClick;
        }

        public static GameObject GetMainView()
        {
            // The result is also kept in the static mainview field; null is returned when the
            // Views root has no child named MainView.
            mainview = Views.Find("MainView");
            if (mainview != null)
                return mainview.gameObject;
            else
                return null;
        }

        /// <summary>
        /// Deletes and recreates the platform's view bundle folder under the local bundle path,
        /// then reports true and sets MainInitState.
        /// </summary>
        public static void CheckBundleJsonVersion(UnityAction<bool> action)
        {
            string path = Config.config.GetLocalAssetBundleUrl();
            string AssetBundlePath = GetViewAssetBundlePath();
            //清楚就目录 并创建新目录
            if (Directory.Exists(path + AssetBundlePath)) Directory.Delete(path + AssetBundlePath , true);
            Directory.CreateDirectory(path + AssetBundlePath);
            if (action != null) action(true);
            MainInitState = true;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public static void CheckApkVersion(UnityAction<VersionState> action , UnityAction<string> errorBack = null)
        {
            // The order of checks decides the state. If the first entry's code is below 9 the
            // result is CanUse. If no entry has code 9 the result is None. Otherwise: Maintain 1
            // gives Updating, State 0 gives StopUse, and any other case asks the server, where a
            // code above 9 gives CanUse and anything else gives New.
            Controller.Call<Routes>().GetAllAPKInfo(delegate (VersionInfo[] infos)
            {
                 VersionInfo  oldinfo = new VersionInfo();
                 try {
                     // First throws when no entry matches, and the catch turns that into null.
                     oldinfo = infos.Where(x => x.VersionCode == 9).First();
                 }
                 catch
                 {
                    oldinfo = null;
                 }

                // This early branch calls action without a null check, so callers must pass one.
                if (9 > infos[0].VersionCode)
                 {
                    action(VersionState.CanUse);
                    return;
                }
                if (oldinfo == null)
                {
                    action(VersionState.None);
                    return;
                }
                 //保存当前版本到本地
                if(VersionInfo.LoadVersionCode() == null)
                {
                    RabbitUtility.SaveObject(string.Format("/VersionInfo"), oldinfo, false);
                }
                if (oldinfo.Maintain == 1 && action != null)//维护
                {
                    action(VersionState.Updating);
                    return;
                }
                if (oldinfo.State == 0)//停用
                {
                    action(VersionState.StopUse);
                }
                else
                {
                    //请求新的版本信息
                    Controller.Call<Routes>().GetVersionInfo(delegate (VersionInfo info)//对比远端
                    {
                        if (9 < info.VersionCode)
                        {
                            if (action != null)
                            {
                                action(VersionState.CanUse);
                            }
                        }
                        else
                        {
                            if (action != null)
                            {
                                action(VersionState.New);
                            }
                        }
                    });
                }
            }, delegate (string error)
            {
                if (errorBack != null) errorBack(error);
            });
        }

        
        /// <summary>
        /// Removes only the files in the platform's view folder. Directory.GetFiles throws when the
        /// folder is missing, so CheckBundleJsonVersion must have created it.
        /// </summary>
        public static void CleacLocalViewsBundle()
        {
            string path = Config.config.GetLocalAssetBundleUrl() + GetViewAssetBundlePath();
            string[] fileNames = Directory.GetFiles(path);
            foreach (var item in fileNames)
            {
                File.Delete(item);
            }
        }

        /// <summary>
        /// The Android player and the Windows editor share the Android folder, and iOS and the
        /// macOS editor share the iOS one; any other platform gets an empty string, which means the
        /// bundle root.
        /// </summary>
        public static string GetViewAssetBundlePath()
        {
            string path = string.Empty;
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
                path = "AndroidViews/";
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor)
                path = "IOSViews/";
            return path;
        }

        public static string GetItemAssetBundlePath()
        {
            string path = string.Empty;
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
                path = "AndroidItems/";
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor)
                path = "IOSItems/";
            return path;
        }

        public static string GetAtlasAssetBundlePath()
        {
            string path = string.Empty;
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
                path = "AndroidAtlas/";
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor)
                path = "IOSAtlas/";
            return path;
        }

        /// <summary>
        /// 清除所有界面
        /// </summary>
        public static void ClearView()
        {
            // Iterating over a ToArray copy allows removal from the pool inside the loop; MainView
            // is kept.
            foreach (View item in viewPool.ToArray())
            {
                if(item != null && item.Name != "MainView")
                {
                    item.Destroy();
                    viewPool.Remove(item);
                }
            }
            foreach (View item in bufferPool)
            {
                if(item != null && item.Name != "MainView")
                {
                    item.Destroy();
                    viewPool.Remove(item);
                }
            }
        }

        /// <summary>
        /// 设置标题栏的可射线检测性
        /// </summary>
        public static void TitleBlocksRaycasts(bool state)
        {
            Title.gameObject.GetComponent<CanvasGroup>().blocksRaycasts = state;
        }

        /// <summary>
        /// 设置可射线检测
        /// </summary>
        public static void BlocksRaycasts(bool state)
        {
			// Does nothing before Init has found the Views root, or when that root has no
			// CanvasGroup.
			if (Views == null || Views.GetComponent<CanvasGroup>() == null)
				return;
			Views.GetComponent<CanvasGroup>().blocksRaycasts = state;

        }

        /// <summary>
        /// 设置当前界面的可射线检测
        /// </summary>
        public static void BlocksRaycastsCurView(bool state)
        {
            if (curView != null)
                curView.gameObject.GetComponent<CanvasGroup>().blocksRaycasts = state;
        }

		public static void InitLoading()
		{
            // Each call adds another handler. On every request event the overlay stays hidden for
            // URLs that contain any listed fragment; otherwise it shows while the request queue is
            // busy, and raycasts are blocked while it is visible.
            Request.Ins.onWebRequire += delegate (RequestState rstate)
            {
                BralaDor.ThreadUtility.Invoke(() =>
                {
                    //获取影片,获取说明书,获取电子书,删除书包,试读电子书 影片,是启动弹出
                    List<string> urls = new List<string>();
					urls.Add("getmovie");
					urls.Add("?filetype=other");
                    urls.Add("upload");
                    urls.Add("taskbook");
                    urls.Add("getmessage");
                    bool isin = false;
                    foreach (var item in urls)
                    {
                        if (rstate.url.AbsoluteUri.Contains(item))
                        {
                            isin = true;
                            break;
                        }
                    }
                    // The overlay is left untouched while there is no current view or while the
                    // movie-loading view is current, matched by its lowercased full type name.
                    if (curView != null && curView.GetType().ToString().ToLower() != "obvaza.loadmovieview")
                    {
                        if (isin)
                        {
                            Loading.gameObject.SetActive(false);
                        }
                        else
                        {
                            bool state = BralaDor.Request.Ins.IsBusy();
                            Loading.gameObject.SetActive(state);
                        }
                        BlocksRaycasts(!Loading.gameObject.activeSelf);
                    }
                });
            };
		}

        /// <summary>
        /// 设置LOADING客户端状态
        /// </summary>
        public static void LoadingState(bool state = false)
        {
			// While CloseLoadingState(true) is in effect these calls are ignored; the
			// request-driven handler from InitLoading does not check this flag.
			if (closeState)
				return;
			Loading.gameObject.SetActive(state);
			BlocksRaycasts(!state);
		}

		public static void CloseLoadingState(bool state)
		{
			closeState = state;
		}


		public static List<View> GetCurrentViews()
        {
            // Returns a new list, so callers can change it without touching viewPool.
            var views = new List<View>((View[])viewPool.ToArray());
            List<View> _views = new List<View>();
            foreach (var item in views)
            {
                _views.Add(item);
            }
            return _views;
        }

        public static Vector2 GetCanvasScreen()
        {
            // Returns the scaler's design resolution, not the actual size; GetCurrentSize gives
            // the real rect rounded, e.g. 750.4 x 1334.6 becomes (750, 1335).
            return RabbitCanvas.GetComponent<CanvasScaler>().referenceResolution;
        }

        public static Vector2 GetCurrentSize()
        {
            var width = RabbitCanvas.GetComponent<RectTransform>().rect.size.x;
            var height = RabbitCanvas.GetComponent<RectTransform>().rect.size.y;
            Vector2 size = new Vector2(Mathf.RoundToInt(width), Mathf.RoundToInt(height));
            return size;
        }

        /// <summary>
        /// 设置状态
        /// </summary>
        public static void Set(View view , bool state = true)
        {
            // Showing the current view again is a no-op. The view must be a ShareView, because its
            // title flags are read before creation. The title is updated at once, while the pool
            // push, the LastView link and customAction wait for onCreate.
            if (view != curView)
            {
                ShareView share = view as ShareView;
                view.onCreate = delegate (View v)
                {
                    View _view = null;
                    if (viewPool.size != 0) _view = viewPool.Peek();
                    else _view = null;
                    viewPool.Add(view);
                    if (onViewPoolChange != null)
                        onViewPoolChange();
                    curView = view;
                    ShareView lastview = _view as ShareView;
                    share.LastView = lastview;
                    share.gameObject.SetActive(state);
                    share.gameObject.transform.localPosition = new Vector3(0, 0, 0);
                    if (share.customAction != null)
                        share.customAction(Title);
                };
                Title.ClearCustom();
                Title.BackState(!share.DontBack);
                Title.SetCurrentTitle((view as ShareView));
                view.Create(Views);
            }
        }

        static bool closeState = false;

		public static View Show(Type type, DataModel data)
		{
			SQLObject[] datas = null;
			if (data != null)
				datas = data.GetDatas();
			return Show(type, datas);
		}

		/// <summary>
		/// Raycasts are blocked until the shown view's onShowed handler runs. curView must be set,
		/// and asking for curView's own type creates nothing: view stays null, raycasts are
		/// restored and null is returned.
		/// </summary>
		public static View Show(Type type, params SQLObject[] datas)
		{
            //设置射线检测
            BlocksRaycasts(false);
            View view = null;
            if (type != curView.GetType())
            {
                // A cached instance of this type in bufferPool is reused before a new one is
                // created.
                View _buff = Findbuffer(type);
                if (_buff!=null)
                {
                    ShareView share = _buff as ShareView;
                    // Unity's bool conversion is false for a destroyed GameObject, so a stale
                    // cache entry is dropped and the lookup retried.
                    if (_buff.gameObject == false)
                    {
                        bufferPool.Remove(_buff);
                        return Show(type, datas);
                    }
                    // Moving it to the last sibling draws the reused view above the others under
                    // the Views root.
                    _buff.gameObject.transform.SetAsLastSibling();
                    _buff.data = DataModel.CreateDatas(datas);
                    View _view = null;
                    if (viewPool.size != 0) _view = viewPool.Peek();
                    else _view = null;
                    bufferPool.Remove(_buff);
                    viewPool.Add(_buff);
                    if (onViewPoolChange != null)
                        onViewPoolChange();
                    curView = _buff;
                    share.LastView = _view as ShareView;               
                    // The previous view is reactivated so it stays visible behind the transition;
                    // the onShowed handler hides it afterwards.
                    if (share.LastView != null)
                        share.LastView.gameObject.SetActive(true);
                    SetWaitAction(share);
                    // AutoShow is set by an earlier WaitShow for cacheable views, so they run
                    // their show step at once; otherwise WaitShow stays pending for another
                    // caller.
                    if (share.AutoShow)
                    {
                        WaitShow();
                        WaitShow = null;
                    }
                    view = _buff;
                }
                else
                {
					// Get returns null for a type that Init did not register, so the type must be
					// a registered ShareView subclass.
					View _view = Get(type);
                    ShareView share = _view as ShareView;
					if (share.LastView != null)
						share.LastView.gameObject.SetActive(true);
					_view.data = DataModel.CreateDatas(datas);
                    View last = null;
                    if (viewPool.size != 0) last = viewPool.Peek();
                    else last = null;
                    share.LastView = last as ShareView;
                    // A new view joins the pool and becomes curView only when its creation
                    // completes.
                    _view.onCreate =  delegate (View v)
                    {
                        viewPool.Add(_view);
                        if(onViewPoolChange != null)
                            onViewPoolChange();
                        curView = _view;
                        if (share.AutoShow)
                        {
                            if (WaitShow != null)
                                WaitShow();
                            WaitShow = null;
                        }
                    };
                    SetWaitAction(share);                  
                    view = _view;
                    _view.Create(Views);
                }
            }
            ShareView _share = view as ShareView;
            if (_share == null)
            {
                BlocksRaycasts(true);
                return view;
            }
            try
            {
                // When the show finishes the previous view is hidden and raycasts are restored,
                // but only if the view is still in the pool, meaning it was not backed out first.
                _share.onShowed += delegate (ShareView a)
                {
                    if (viewPool.Contains(_share))
                    {
                        if (_share.LastView != null)
                        {
                            ShareView last = _share.LastView;
                            last.Hide();
                        }
                        BlocksRaycasts(true);
                    }
                };
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
            }


            return view;
		}

        /// <summary>
        /// The previous view is captured now, and WaitShow replaces any step still pending. The
        /// step shows the view, registers it under its group when IsGroup is above zero, and
        /// updates the title. customAction runs after ClearCustom so the view's own buttons remain,
        /// and AutoShow is set for cacheable views.
        /// </summary>
        private static void SetWaitAction(View view)
        {
            ShareView _share = view as ShareView;
            ShareView _last = _share.LastView;
            WaitShow = delegate ()
            {
                _share.Show();
                if (_share.IsGroup > 0)
                {
                    if (!groupPool.ContainsKey(_share.IsGroup))
                    {
                        groupPool.Add(_share.IsGroup, new BetterList<View>());
                    }
                    groupPool[_share.IsGroup].Add(_share);
                }
                Title.BackState(!_share.DontBack);
                if (!_share.NoTitle)
                {
                    Title.Show(_last, _share);
                }
                Title.Background(true, _share);
                Title.ShowBackView(_last, _share);
                Title.SetBackView(_share);
                Title.ClearCustom();
                if (_share.customAction != null)
                    _share.customAction(Title);
                if (!_share.DontCache)
                {
                    _share.AutoShow = true;
                }
                WaitShow = null;
            };
        }

        /// <summary>
        /// Raised after every push or pop of viewPool and after ClearCurrentGroup.
        /// </summary>
        public static event UnityAction onViewPoolChange;
        /// <summary>
        /// 等待Wait信号执行
        /// </summary>
        public static UnityAction WaitShow;

        /// <summary>
        /// Pops the top view into bufferPool and restores the title bar to the view below it before
        /// the back animation starts. That view must exist, because its fields are read at once.
        /// Raycasts stay blocked until onBacked runs.
        /// </summary>
        public static void Back(View view , UnityAction action = null)
        {
            //设置射线检测
            BlocksRaycasts(false);
            if (viewPool.size == 0)
                return;
            View _view = viewPool.Pop();
            bufferPool.Add(_view);
            if(onViewPoolChange != null)
                onViewPoolChange();
            if(_view is ShareView)
            {
                ShareView share = _view as ShareView;
                ShareView last = share.LastView;
                share.onBacked += delegate (ShareView a)
                {
                    // DontCache views are destroyed and removed from the buffer, so the next Show
                    // builds a new instance; others are only hidden and kept for Findbuffer.
                    if (share.DontCache)
                    {
                        share.Destroy();
                        bufferPool.Remove(share);
                    }
                    else 
                        share.Hide();
                    curView = last;
                    if (action != null)
                        action();
                    BlocksRaycasts(true);
                };
                // The back label takes the title of the view two levels down, which is the one the
                // restored view would return to.
                Title.SetBackContent(last.LastView);
                Title.BackAction(last, share);
                Title.SetBackView(last);
                Title.ClearCustom();
                if (last.customAction != null)
                    last.customAction(Title);
                Title.BackState(!last.DontBack);
                Title.Background(false, last);
                // The view being returned to is reactivated before the leaving view animates, so
                // it is visible underneath.
                share.LastView.gameObject.SetActive(true);
                share.Back();
            }
        }

        /// <summary>
        /// 获取缓存池
        /// </summary>
        static BetterList<View> viewPool;

        /// <summary>
        /// Holds views popped by Back. Show reuses an entry through Findbuffer and removes it, or
        /// discards a destroyed one.
        /// </summary>
        static BetterList<View> bufferPool;

        /// <summary>
        /// 界面组
        /// </summary>
        static Dictionary<ViewGroup, BetterList<View>> groupPool;

        /// <summary>
        /// 界面动画类型
        /// </summary>
        public enum ActionType: int
        {
            Show,
            Back,
        }

        /// <summary>
        /// 实例类型
        /// </summary>
        private static View Instance(Type t)
        {
            // Every View subclass needs a constructor taking one string, which receives the class
            // name, as ARView's does.
            return Activator.CreateInstance(t , new object[] { t.Name}) as View;
        }
        private static T Instance<T>() where T : View
        {
            Type t = typeof(T);
            return Activator.CreateInstance(t, new object[] { t.Name }) as T;
        }

        /// <summary>
        /// Type.GetType needs a namespace-qualified name; when it returns null, CreateInstance
        /// throws.
        /// </summary>
        public static ViewBase Instance(string name , params object[] args)
        {
            Type t = Type.GetType(name);
            return Activator.CreateInstance(t,args) as ViewBase;
        }

        public static UnityEngine.Canvas RabbitCanvas;
        /// <summary>
        /// 获取主画布
        /// </summary>
        public static Transform RabbitUI;

        /// <summary>
        /// 界面池
        /// </summary>
        public static Transform Views;
        /// <summary>
        /// LOADING界面
        /// </summary>
        public static Transform Loading;
        /// <summary>
        /// 标题
        /// </summary>
        public static TitleView Title;
        /// <summary>
        /// 状态栏
        /// </summary>
        public static StateBar StateBar;

        /// <summary>
        /// 当前View焦点
        /// </summary>
        public static View curView;

        public static AssetBundle ViewBundle;
        public static Dictionary<string, AssetBundle> viewsABPool = new Dictionary<string, AssetBundle>();
        public static Dictionary<string, AssetBundle> itemsABPool = new Dictionary<string, AssetBundle>();
        public static Dictionary<string, AssetBundle> atlasABPool = new Dictionary<string, AssetBundle>();
        /// <summary>
        /// View字典
        /// </summary>
        private static Dictionary<string, Type> views;

        public static Transform EasyAR;
        public static Transform AD;

        /// <summary>
        /// 查找类型
        /// </summary>
        public static T Get<T>() where T : View
        {
            // Each call creates a new instance, and only for types that Init registered; otherwise
            // the result is null.
            foreach (var item in views)
            {
                if(item.Value == typeof(T))
                {
                    return Instance<T>();
                }
            }
            return null;
        }

        public static View Get(Type type)
        {
            foreach (var item in views)
            {
                if (item.Value == type)
                {
                    return Instance(type);
                }
            }
            return null;
        }

        /// <summary>
        /// Matches the exact runtime type only, not subclasses, and returns the first cached match.
        /// </summary>
        protected static View Findbuffer(Type t)
        {
            foreach (var item in bufferPool)
            {
                if (item.GetType() == t)
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// 查找指定View
        /// </summary>
        public static T Find<T>() where T : View
        {
            foreach (var item in viewPool)
            {
                if (item.GetType() == typeof(T))
                {
                    return item as T;
                }
            }
            return null;
        }

        /// <summary>
        /// 删除一个页面
        /// </summary>
        public static void Delete<T>() where T : View
        {
            // Only the first view of the exact type is destroyed, and the loop stops right after
            // its removal.
            foreach (var item in viewPool)
            {
                if (item.GetType() == typeof(T))
                {
                    item.Destroy();
                    viewPool.Remove(item);
                    break;
                }
            }
        }

        /// <summary>
        /// Set to true by CheckBundleJsonVersion once the view bundle folder is recreated.
        /// </summary>
        public static bool MainInitState = false;

        /// <summary>
        /// Destroys every view registered under the group and removes it from viewPool; the indexer
        /// throws if no view of that group was ever shown.
        /// </summary>
        public static void ClearCurrentGroup(ViewGroup gid)
        {
            foreach (var item in groupPool[gid])
            {
                item.Destroy();
                viewPool.Remove(item);
            }
            if (onViewPoolChange != null)
                onViewPoolChange();
        }

		public static Transform mainview;

        private static System.Timers.Timer timer;

        private static CanvasGroup RabbitUIGroup;
	}
}
