/*
 * Modal that fades in, then closes either from the Close button or when the Slider is dragged all
 * the way to 1; closing fades it out and destroys the item.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{
    public class CheckModal : ViewItem, IAutomationField
    {
        [ViewField]
        Button Close;
        [ViewField]
        Slider Slider;
        [ViewField]
        RectTransform Background;

        public CheckModal(DataModel data)
        {
            this.data = data;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            Slider.onValueChanged.AddListener((float value) =>{
                // Only an exact value of 1 triggers; the image under the slider handle has its
                // fill animated before Hide runs.
                if (value == 1)
                {
                    RabbitUtility.PlayLerp((val) => {
                        UnityUtility.FindChild<Image>(Slider.handleRect, string.Empty).fillAmount = val;
                    }, () => {
                        Hide();
                    }, 9f);
                }
            });
            Close.onClick.AddListener(Hide);
        }

        public override void Show()
        {
            base.Show();
            // Interaction stays off until the fade-in completes, so the modal cannot be used while
            // it is still transparent.
            ahp.GetComponent<CanvasGroup>().interactable = false;
            ahp.GetComponent<CanvasGroup>().alpha = 0;
            RabbitUtility.PlayLerp((value) => {
                ahp.GetComponent<CanvasGroup>().alpha = value;
            }, () => {
                ahp.GetComponent<CanvasGroup>().interactable = true;
            }, 10f);
        }

        public override void Hide()
        {
            ahp.GetComponent<CanvasGroup>().interactable = false;
            RabbitUtility.PlayLerp((value) => {
                // The alpha step is skipped whenever ahp tests false.
                if (ahp)
                {
                    ahp.GetComponent<CanvasGroup>().alpha = 1 - value;
                }
            }, () => {
                Destroy();
            }, 10f);
        }
    }
}
