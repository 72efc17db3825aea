/*
 * Drives the shared title bar that ViewWrapper updates on every navigation step. When a view is
 * shown, Show and ShowBackView set the titles and back label. When the user goes back, BackAction,
 * SetBackContent and SetBackView restore the previous view's state. Titles animate between two
 * Text fields: "current" holds the outgoing or steady title and "change" the incoming one, sliding
 * horizontally over 250 units while fading over 0.2 seconds of unscaled time. Background slides or
 * fades the bar's background according to the view's NoTitle flag. Per-view custom buttons go into
 * left, center and right slots, which ClearCustom empties before each view adds its own.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BralaDor;

namespace ObvaZa
{
    /// <summary>
    /// 标题的基础方法
    /// </summary>
    public class TitleView : ViewItem , IAutomationField
    {
        /// <summary>
        /// The view that the back button acts on, set by SetBackView; BackClick passes it to
        /// ViewWrapper.Back.
        /// </summary>
        View backView;//上一级界面 

        [ViewTreeField]
        private RectTransform Custom;//自定义菜单 (奖杯,音乐)

        [ViewTreeField]
        private RectTransform Custom_Left;//自定义菜单(左)

		[ViewTreeField]
		private RectTransform Custom_Right;//自定义菜单(右)
		[ViewTreeField]
		private RectTransform Custom_Center;//自定义菜单(中)

		[ViewTreeField]
        private Text BackBtn_Text;//返回按钮

        [ViewField]
        private Button BackBtn;//返回按钮

        [ViewField]
        private Text current;
        [ViewField]
        private Text change;
        [ViewField]
        private RectTransform Head;
        [ViewField]
        private RectTransform BackGround;
        /// <summary>
        /// Remembers the last hide state Background applied, so Background only animates when
        /// NoTitle actually changes between views.
        /// </summary>
        bool BackgroundIsHide = false;

        public TitleView(GameObject Item)
        {
            this.gameObject = Item;
            Initialize(Item);
        }

        /// <summary>
        /// 公用界面初始化
        /// </summary>
        /// <param name="go"></param>
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // Tapping the head area asks the current view to rescroll when it is a ScrollView;
            // other view types ignore the tap.
            BackBtn.onClick.AddListener(BackClick);
            Head.GetComponent<Button>().onClick.AddListener(delegate
            {
                if(ViewWrapper.curView is ScrollView)
                {
                    ScrollView sv = ViewWrapper.curView as ScrollView;
                    sv.Rescorll();
                }
            });
        }

        /// <summary>
        /// 返回前个界面
        /// </summary>
        public void BackClick()
        {
            // When the stored view is a MainView the back button does nothing; ViewWrapper.Init
            // also routes the Android back key here.
            if(backView is MainView) return;
            if(backView != null) ViewWrapper.Back(backView);
        }

        /// <summary>
        /// 点击返回并执行Action
        /// </summary>
        public void BackClick(UnityAction action)
        {
			if(backView is MainView) return;
			if(backView != null)  ViewWrapper.Back(backView , action);
		}

        public void Show(ShareView current , ShareView change)//展示
        {
            // A null view gives an empty title, but change must still be non-null because its
            // ShareAnimStyle is read next.
            string currentname = current != null ? current.TitleName : string.Empty;
            string changename = change != null ? change.TitleName : string.Empty;
            // FromRight: the old title fades out in place while the new one slides from x=250 to 0
            // and fades in; at lerp value 0.5 it sits at x=125.
            if (change.ShareAnimStyle == ShareStyle.FromRight)
            {
                this.ChangeHead(currentname, changename);
                this.current.GetComponent<CanvasRenderer>().SetAlpha(1);
                this.current.CrossFadeAlpha(0, 0.2f, true);
                float y = this.change.transform.localPosition.y;
                RabbitUtility.PlayLerp(delegate (float value)
                {
                    this.change.transform.localPosition = new Vector3(250 * (1 - value), y, 0); ;
                }, null, 10);
                this.change.GetComponent<CanvasRenderer>().SetAlpha(0);
                this.change.CrossFadeAlpha(1, 0.2f, true);
            }
            // These styles set the new title in both fields, hide the sliding field and fade the
            // steady field in from zero alpha.
            if (change.ShareAnimStyle == ShareStyle.SmallInBigOut || change.ShareAnimStyle == ShareStyle.DownInTopOut)
            {
                ChangeHead(changename, changename);
                this.change.gameObject.SetActive(false);
                this.current.GetComponent<CanvasRenderer>().SetAlpha(0);
                this.current.CrossFadeAlpha(1, 0.2f, true);
            }
            ShowBackView(current, change);
        }

        public void ShowBackView(ShareView current , ShareView change)
        {
            string name = current != null ? current.TitleName : string.Empty;
            // The back button is labelled with the previous view's title, fading in from
            // transparent.
            BackBtn_Text.text = name;
            BackBtn_Text.GetComponent<CanvasRenderer>().SetAlpha(0);
            BackBtn_Text.CrossFadeAlpha(1, 0.2f, true);
        }

        public void SetBackView(View view)
        {
            this.backView = view;
        }

        /// <summary>
        /// 切换标题的背景
        /// </summary>
        public void Background(bool showback , ShareView share)
        {
            // The hidden state comes from the view's NoTitle; showback only chooses which way the
            // background slides.
            bool hide = share.NoTitle;
            if (BackgroundIsHide == hide) return;
            if(share.ShareAnimStyle == ShareStyle.FromRight)
            {
                float y = 0;
                y = BackGround.transform.localPosition.y;
                float w = ViewWrapper.GetCurrentSize().x;
                Head.gameObject.SetActive(!hide);
                // Hiding slides the background from 0 to -w when showing a view, or to +w when
                // going back, where w is the canvas width; with w=750 and value 0.5 it is at -375
                // or 375.
                if (hide)
                {
                    RabbitUtility.PlayLerp(delegate (float value)
                    {
                        BackGround.localPosition = new Vector3((showback ? -w : w) * value, y, 0);
                    }, null , 10);
                }
                else
                {
                    // Revealing slides the background from +w (show) or -w (back) to 0, the mirror
                    // of the hide path.
                    RabbitUtility.PlayLerp(delegate (float value)
                    {
                        BackGround.localPosition = new Vector3((showback ? w : -w) * (1 - value), y, 0);
                    }, null, 10);

                }
            }
            else
            {
                // Other animation styles fade the CanvasGroup instead: alpha runs 1 to 0 when
                // hiding and 0 to 1 when revealing.
                Head.gameObject.SetActive(!hide);
                RabbitUtility.PlayLerp(x =>
                {
                    float value = hide ? 1 - x : x;
                    BackGround.GetComponent<CanvasGroup>().alpha = value;
                }, ()=> { } , 10);
            }
            BackgroundIsHide = hide;
        }

        /// <summary>
        /// 返回之前的界面
        /// </summary>
        public void BackAction(ShareView current , ShareView change)
        {
            // Reverses the FromRight animation of Show: the returning title fades in while the
            // leaving title slides from 0 to 250 and fades out.
            ShareView view = change;
            if(view.ShareAnimStyle == ShareStyle.FromRight)
            {
                this.ChangeHead(current.TitleName, change.TitleName);
                this.current.GetComponent<CanvasRenderer>().SetAlpha(0);
                this.current.CrossFadeAlpha(1, 0.2f, true);
                float y = this.change.transform.localPosition.y;
                RabbitUtility.PlayLerp(delegate (float value)
                {
                    this.change.transform.localPosition = new Vector3(250 * value, y, 0); ;
                }, null , 10);
                this.change.GetComponent<CanvasRenderer>().SetAlpha(1);
                this.change.CrossFadeAlpha(0, 0.2f, true);
            }
            if (view.ShareAnimStyle == ShareStyle.SmallInBigOut || view.ShareAnimStyle == ShareStyle.DownInTopOut)
            {
                if (current.TitleName == null || current.TitleName == null)
                {

                }
                else
                {
                    // Both fields are given the returning view's title before the sliding field is
                    // hidden.
                    ChangeHead(current.TitleName, current.TitleName);
                }
                this.change.gameObject.SetActive(false);
                this.current.GetComponent<CanvasRenderer>().SetAlpha(0);
                this.current.CrossFadeAlpha(1, 0.2f, true);
            }
        }

        /// <summary>
        /// 设置返回键状态
        /// </summary>
        public void BackState(bool state)
        {
            BackBtn.gameObject.SetActive(state);
        }

        public void HeadState(bool state)
        {
            // The flag is inverted: true hides the head area.
            Head.gameObject.SetActive(!state);
        }

        /// <summary>
        /// 设置返回键的标题
        /// </summary>
        public void SetBackContent(ShareView view)
        {
            if(view == null) { BackBtn_Text.text = string.Empty;  return; }
            BackBtn_Text.text = view.TitleName;
        }

        /// <summary>
        /// 设置当前标题
        /// </summary>
        public void SetCurrentTitle(ShareView view)
        {
            // Best fit is enabled only for two-line titles, which ConvertTitleName marks with a
            // closing size tag; view must not be null.
            this.current.resizeTextForBestFit = view.TitleName.Contains("</size>");
            this.current.text = view.TitleName;
        }

        /// <summary>
        /// 切换标题
        /// </summary>
        protected void ChangeHead(string current , string change)
        {
            // A null title becomes empty so Contains cannot fail; the incoming title alone decides
            // best fit for both fields.
            if (string.IsNullOrEmpty(change))
                change = string.Empty;
            bool resizeText = change.Contains("</size>");
            this.current.resizeTextForBestFit = resizeText;
            this.change.resizeTextForBestFit = resizeText;
            this.current.text = current;
            this.change.text = change;
        }

        /// <summary>
        /// 设置标题处的自定义按钮
        /// </summary>
        /// <param name="prefabName">prefab名称</param>
        /// <returns></returns>
        public GameObject SetCustom(TitleCustom custom , string prefabName)
        {
            // Returns the created child, or null for an enum value outside the three slots.
            GameObject go = null;
            switch (custom)
            {
                case TitleCustom.Left:
                    go = RabbitUtility.AddChild(Custom_Left, prefabName);
                    // A left-slot button hides the back button; ClearCustom shows it again by
                    // default.
                    BackState(false);
                    break;
				case TitleCustom.Center:
					go = RabbitUtility.AddChild(Custom_Center, prefabName);
					break;
				case TitleCustom.Right:
                    go = RabbitUtility.AddChild(Custom_Right, prefabName);
                    break;
            }
            return go;
        }


        /// <summary>
        /// 清空自定义按钮
        /// </summary>
        public void ClearCustom(bool resetBack = true)
        {
            // Called by ViewWrapper before each view's customAction runs, so only that view's
            // buttons remain.
            BackState(resetBack);
            BralaDor.UnityUtility.Clear(Custom_Left);
            BralaDor.UnityUtility.Clear(Custom_Center);
            BralaDor.UnityUtility.Clear(Custom_Right);
        }

        /// <summary>
        /// Example: ("Math", "Grade 1") gives "Math\n&lt;size=22&gt;Grade 1&lt;/size&gt;", a second
        /// smaller line whose tag turns on best fit.
        /// </summary>
        public static string ConvertTitleName(string name , string smallname)
        {
            return string.Format("{0}\n<size=22>{1}</size>", name, smallname);
        }


        public static string ConvertTitleName(LayerInfo info)
        {
            // Without a small name the plain name is returned, so best fit stays off.
            if (string.IsNullOrEmpty(info.SmallName))
                return string.Format("{0}", info.Name);
            else
                return string.Format("{0}\n<size=22>{1}</size>", info.Name, info.SmallName);
        }
    }
}
