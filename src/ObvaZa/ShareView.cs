/*
 * Base for full-screen views that slide or fade in over a previous view. Create builds the object
 * directly in local mode or for four named views. Otherwise it loads an asset bundle, and
 * InitBundle instantiates the prefab, runs Initialize, fires onCreate and unloads the bundle. Show
 * plays the entry animation chosen by ShareAnimStyle and sets IsShowed when it ends. Back fires
 * onBack at once, plays the exit animation and then calls OnBacked and onBacked. LastView points
 * to the view underneath, whose Little shift and CanvasGroup are driven from here.
 */
using UnityEngine;
using System;
using BralaDor;
using UnityEngine.Events;
using ObvaZa;
using System.Collections;

namespace ObvaZa
{
	public class ShareView : View
	{
		/// <summary>
		/// View的名称，默认于View同名
		/// </summary>
		[SerializeField]
		public string TitleName;
		/// <summary>
		/// 上个面板,当模针运行到上个面板时，调用上个面板的little方法。
		/// </summary>
		[SerializeField]
		public ShareView LastView;


		/// <summary>
		/// Android 返回按键功能
		/// </summary>
		[SerializeField]
		public bool DontBack=false;// 禁止Android返回按键绑定
		[SerializeField]
		public bool NoTitle = false;// 没有标题绑定

		[SerializeField]
		public ViewGroup IsGroup;

		public ShareStyle ShareAnimStyle = ShareStyle.DownInTopOut; //分享动画切换方式

		/// <summary>
		/// 自定义回调
		/// </summary>
		public UnityAction<View> customAction;
		/// <summary>
		/// 显示界面回调
		/// </summary>
		public UnityAction<ShareView> onShowed;
		/// <summary>
		/// 返回界面回调
		/// </summary>
		public UnityAction<ShareView> onBacked;
		/// <summary>
		/// 扩展方法
		/// </summary>
		public UnityAction<bool> onLittle;

        public UnityAction<ShareView> onBack;

		/// <summary>
		/// 显示标识
		/// </summary>
		public bool IsShowed = false;

        public bool AutoShow = true;
        
		/// <summary>
		/// Rate passed to every PlayLerp call in this class.
		/// </summary>
		private float speed = 10f;

		public CanvasGroup canvasGroup;

        private ViewRealName view;
        private Hashtable table;
        public ShareView(string name) : base(name)
        {
        }

		public override void Create (Transform parent)
		{
			if (RabbitUtility.mode == ProjectMode.Local) {
				base.Create (parent);
				return;
			}

			// These four views skip bundle loading even outside local mode.
			if (Name == "TextureView" || Name == "DuliView" ||
			    Name == "ForShowView" || Name == "ShowModelView") {
				base.Create (parent);
				return;
			}

			// The bundle arrives in a callback, so Initialize and onCreate run after this method
			// has returned.
			Controller.Call<PublicController> ().LoadItemBundle (Name, BundleType.View, (bundle) => {
				InitBundle (parent, Name, bundle);
			});
		}

		private void InitBundle(Transform parent, string bundleName, string fileName)
		{
			AssetBundle assetBundle;
			// Reuses a bundle already held in viewsABPool under the same name; otherwise fileName
			// is treated as a path and loaded from disk.
			if (ViewWrapper.viewsABPool.ContainsKey (bundleName)) {
				assetBundle = ViewWrapper.viewsABPool [bundleName];
			} else {
				assetBundle = AssetBundle.LoadFromFile (fileName);
			}

			GameObject Item = null;
			// The asset name is the lower-cased view name, e.g. ShowModelView looks for
			// showmodelview.
			if (assetBundle.Contains (Name.ToLower ())) {
				Item = assetBundle.LoadAsset<GameObject> (Name.ToLower ());
			} else {
				Debug.Log ("Bundle is not find!");
			}

			// With no asset, nothing is initialized and onCreate never fires.
			if (!Item) {
				return;
			}

			GameObject item = RabbitUtility.AddChild (parent, Item);
			item.SetActive (false);

			Initialize (item);

			if (onCreate != null) {
				onCreate (this);
			}
			//释放视图包，避免重复加载
			int hashCode = assetBundle.GetHashCode();


			Debug.Log (hashCode);

			// Unload(false) drops the bundle's own data but keeps assets already loaded from it,
			// so the instantiated view stays intact.
			assetBundle.Unload(false);
		}

		private void InitBundle(Transform parent, string bundleName, AssetBundle bundle)
		{
			GameObject Item = null;
			if (bundle.Contains (Name.ToLower ())) {
				Item = bundle.LoadAsset<GameObject> (Name.ToLower ());
			} else {
				Debug.Log ("Bundle is not find!");
			}

			if (!Item) {
				return;
			}

			GameObject item = RabbitUtility.AddChild (parent, Item);
			item.SetActive (false);

			Initialize (item);

			if (onCreate != null) {
				onCreate (this);
			}
			//释放视图包，避免重复加载
			int hashCode = bundle.GetHashCode();
			bundle.Unload(false);
		}

		#region Binding Methods
		/// <summary>
		/// 界面模点上绑定的数据后调用，一般内容赋值（此时数据绑定关系已经有了，在该方法内可以直接使用）
		/// </summary>
		protected override void Initialize (GameObject go)
		{
			// A CanvasGroup is ensured because the fade animations in Show and Back set
			// canvasGroup.alpha.
			canvasGroup = go.GetComponent<CanvasGroup>();
			if (!canvasGroup) {
				canvasGroup = go.AddComponent<CanvasGroup>();
			}

			base.Initialize (go);
            view = new ViewRealName();
            table = view.HashtableValue();
		}

		/// <summary>
		/// 显示视图并绑定模型缓动
		/// </summary>
		public override void Show ()
		{
			base.Show ();

			switch (ShareAnimStyle) {
            case ShareStyle.InToOut:
                {
                    // Starts one screen width to the right and moves by x*(1-value) toward 0; with
                    // x at 1080 and value 0.5 it sits at 540. LastView.Little(true) runs
                    // alongside, shifting the view beneath.
                    var x = ViewWrapper.GetCurrentSize().x;
                    ahp.transform.localPosition = new Vector3 (x, 0, 0);
                    RabbitUtility.PlayLerp ((value) => {
                        ahp.transform.localPosition = new Vector3 (x * (1 - value), 0, 0);
                    }, () => {
                        IsShowed = true;
                        OnShowed ();
                        if (onShowed != null) {
                            onShowed (this);
                        }
                    }, speed);

                    if (ShareAnimStyle == ShareStyle.InToOut && LastView != null) {
                        LastView.Little (true);
                    }
                }
                break;
            case ShareStyle.DownInTopOut: {
                    var y = ViewWrapper.GetCurrentSize().y;
                    ahp.transform.localPosition = new Vector3(y, 0, 0);
                    RabbitUtility.PlayLerp((value) => {
                        ahp.transform.localPosition = new Vector3(0 , y * (1 - value), 0);
                    }, () => {
                        IsShowed = true;
                        OnShowed();
                        if (onShowed != null) {
                            onShowed(this);
                        }
                    }, speed);

                    if (ShareAnimStyle == ShareStyle.InToOut && LastView != null) {
                        LastView.Little(true);
                    }
                }
                break;
            default:
				// Scale grows from 0.8 to 1 while alpha goes from 0 to 1; value 0.5 gives scale
				// 0.9.
				RabbitUtility.PlayLerp ((value) => {
					if(ahp != null){
						var tmp = 1f * value + 0.8f * (1 - value);
						ahp.transform.localScale = Vector3.one * tmp;
						canvasGroup.alpha = value;
					}
			    }, () => {
					IsShowed = true;

					OnShowed();
					if(onShowed != null){
						onShowed(this);
					}
				}, speed);
				break;
			}
			ViewAction("进入界面",true);
		}

		/// <summary>
		/// 缩小动画
		/// </summary>
		/// <param name="state">如果state为true放大，否则缩小</param>
		public virtual void Little (bool state)
		{
			// Only the InToOut style moves anything; other styles return without calling OnLittle
			// or onLittle.
			if (ShareAnimStyle == ShareStyle.InToOut) {
				var x = ViewWrapper.GetCurrentSize().x;
				// With true the view moves from 0 to a quarter width left; with false it moves
				// back from there to 0. With x at 1080 the far point is -270.
				ahp.transform.localPosition = new Vector3 (state ? 0 : -x / 4, 0, 0);
				RabbitUtility.PlayLerp ((value) => {
					var tmp = state ? value : 1f - value;

					ahp.transform.localPosition = new Vector3 (-x / 4 * tmp, 0, 0);
				}, () => {

					OnLittle (state);
					if (onLittle != null) {
						onLittle (state);
					}
				}, speed);
			}
		}
		/// <summary>
		/// 缩小后回调
		/// </summary>
		/// <param name="state">TRUE：放大 False：缩小</param>
		protected virtual void OnLittle (bool state)
		{
            // 缩放后回调
		}

		protected virtual void OnShowed ()
		{
		}

		protected virtual void OnBacked ()
		{
            // 后退回调
			try {
				LastView.gameObject.GetComponent<CanvasGroup> ().blocksRaycasts = true;
			} catch (Exception) { 
			}

            // Unused assets are released on every exit except when the root object is named
            // LorelibView.
            if (ahp.gameObject.name != "LorelibView") {
				// 清理资源
                Resources.UnloadUnusedAssets ();
			}

			ViewAction ("退出界面",false);
		}

		/// <summary>
		/// 动作调取
		/// </summary>
		/// <param name="state">true进入，false退出</param>
		private void ViewAction(string str,bool state){
		}

		public override void Destroy ()
		{
		    // 销毁视图
			Resources.UnloadUnusedAssets ();
            
			base.Destroy ();
		}

		/// <summary>
		/// 返回视图，如果当前视图为View1，调整回退地址为View2的Back方法：需要绑定LastView视图模型
		/// </summary>
		public virtual void Back ()
		{
			// The loading state is cleared first. For every style onBack fires before the
			// animation starts, while OnBacked and onBacked wait for it to finish.
			ViewWrapper.LoadingState (false);
			if (ahp != null) {
				switch (ShareAnimStyle) {
				case ShareStyle.InToOut:
					if (onBack != null) {
						onBack (this);
					}
					ahp.transform.localPosition = Vector3.zero;
					var x = ViewWrapper.GetCurrentSize().x;
					// Slides right from 0 to one screen width; each frame checks ahp first, so the
					// lerp stops touching it once it is gone.
					RabbitUtility.PlayLerp ((value) => {
						if(ahp) {
							ahp.transform.localPosition = new Vector3 (x * value, 0, 0);
						}
					}, () => {
						OnBacked ();
						if (onBacked != null) {
							onBacked (this);
						}
					}, speed);

					if (ShareAnimStyle == ShareStyle.InToOut) {
						LastView.Little (false);
					}
					break;
				case ShareStyle.DownInTopOut:
					if (onBack != null)
					{
						onBack(this);
					}
					ahp.transform.localPosition = Vector3.zero;
					var y = ViewWrapper.GetCurrentSize().y;
					RabbitUtility.PlayLerp((value) => {
						if (ahp)
						{
							ahp.transform.localPosition = new Vector3(0, y * value, 0);
						}
					}, () => {
						OnBacked();
						if (onBacked != null)
						{
							onBacked(this);
						}
					}, speed);
					break;
				default:
					if (onBack != null)
					{
						onBack(this);
					}
					GameObject lastItem = LastView.gameObject;
					// LastView is drawn last among its siblings, so its shrink from 1.2 to 1 and
					// its fade-in show on top; value 0.5 gives scale 1.1. The catch ignores any
					// failure while setting them.
					lastItem.transform.SetAsLastSibling();
					RabbitUtility.PlayLerp((value) => {
						if (ahp)
						{
							var tmp = 1f * value + 1.2f * (1 - value);
							try
							{
								lastItem.transform.localScale = Vector3.one * tmp;
								LastView.canvasGroup.alpha = value;
							}
							catch (Exception)
							{ }
						}
					}, () => {
						OnBacked();
						if (onBacked != null)
						{
							onBacked(this);
						}
					}, speed);

					LastView.Little(false);
					break;
				}
			}
		}
		#endregion
	}
}
