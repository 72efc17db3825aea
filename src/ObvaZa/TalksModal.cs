/*
 * Animates a modal panel open and closed. Show grows the view panel's height from 100 to the
 * current view height minus 100. Hide shrinks it back while fading the background, then destroys
 * the item. The canvas group blocks input while either animation runs. The close button and a
 * click on the background both call Hide, while the Goods toggle only raises an alert.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class TalksModal : ViewItem, IAutomationField
    {
        [ViewField]
        Button Close;
        Toggle Goods;
        [ViewField]
        InputField WriteTalk;
        [ViewField]
        RectTransform ViewPanel;
        [ViewField]
        RectTransform Bottom;
        [ViewField]
        RectTransform Background;

        static UnityAction<bool> bsi;

        public TalksModal(DataModel data)
        {
            this.data = data;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // Goods is not a view field, so it is looked up by name under Bottom.
            Goods = Bottom.gameObject.FindFree<Toggle>("Goods");

            Close.onClick.AddListener(() =>
            {
                Hide();
            });
            Goods.onValueChanged.AddListener(state =>
            {
                alert.i("Goods", "#00FF00");
            });
            Background.GetComponent<Button>().onClick.AddListener(Hide);

        }
        public override void Show()
        {
            base.Show();

            var size = ViewWrapper.GetCurrentSize();

            ahp.GetComponent<CanvasGroup>().interactable = false;

            RabbitUtility.PlayLerp(delegate (float value)
            {
                // value runs from 0 to 1; with size.y 1080 the height goes from 100 at the start
                // to 980 at the end.
                var v = (size.y - 100) * value + 100f * (1f - value);

                ViewPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(0, v);
            }, delegate ()
            {
                // Input is enabled again only when the open animation finishes.
                ahp.GetComponent<CanvasGroup>().interactable = true;
            }
                , 10f);
        }

        public override void Hide()
        {
            var size = ViewWrapper.GetCurrentSize();
            ahp.GetComponent<CanvasGroup>().interactable = false;

            RabbitUtility.PlayLerp(delegate (float value)
            {
                // Mirrors Show: with size.y 1080, value 0 gives 980 and value 1 gives 100, while
                // the background alpha falls from 1 to 0.
                var v = (size.y - 100) * (1 - value) + 100f * value;
                Background.GetComponent<CanvasGroup>().alpha = 1 - value;
                ViewPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(0, v);
            }, delegate ()
            {
                Destroy();
            }
                , 10f);
        }
    }
}
