/*
 * Shows a full-page pager of three images loaded from the MainBigView.atlas bundle in streaming
 * assets, and fades itself out on close. Closing first sets MainView visible, then fades the ahp
 * CanvasGroup and destroys this page when the fade completes.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class MainBigPage : ShareView, IAutomationField
    {
        [ViewField] Image p1;
        [ViewField] Image p2;
        [ViewField] Image p3;

        [ViewField] Button Close;
        [ViewField] RectTransform Content;

        public MainBigPage(string name) : base(name)
        {
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            ahp.gameObject.SetActive(true);

            var ab = RabbitUtility.LoadAssetBundle(Application.streamingAssetsPath + "/MainBigView.atlas");
            p1.sprite = ab.LoadAsset<Sprite>("1");
            p2.sprite = ab.LoadAsset<Sprite>("2");
            p3.sprite = ab.LoadAsset<Sprite>("3");

            UnityUtility.SetOneceClick(Close, FlipClose);

            // Each grid cell takes the page's own size, so every image fills the page.
            Content.GetComponent<GridLayoutGroup>().cellSize = rectTransform.rect.size;
        }

        void FlipClose(Button btn)
        {
            ViewWrapper.Set(ViewWrapper.Get<MainView>(), true);

            var curve = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 0, 0));

            RabbitUtility.PlayTweener(curve, 0f, 1f, 1f, (value) =>
            {
                // As the tweened value rises toward 1, alpha falls toward 0.
                ahp.GetComponent<CanvasGroup>().alpha = 1 - value;
            }, () =>
            {
                Destroy();
            });
        }

        /// <summary>
        /// The empty override means the base Show never runs for this page.
        /// </summary>
        public override void Show()
        {
        }
    }
}
