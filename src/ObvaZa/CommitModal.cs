/*
 * A modal that slides up from below and slides away when either the Close or Back button is
 * pressed. Hide invokes BackClicked before the animation starts and destroys the modal once it
 * finishes.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvaZa
{
    public class CommitModal : ViewItem, IAutomationField
    {
        [ViewField]
        private Button Close;
        [ViewField]
        private Button Back;
        [ViewField]
        private Text TipLabel;
        private View parentView;
        public UnityAction BackClicked;
        public CommitModal(View parentView, DataModel data)
        {
            this.data = data;
            this.parentView = parentView;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            UnityUtility.SetClick(Close, Clicked);
            UnityUtility.SetClick(Back, Clicked);
        }

        void Clicked(Button btn)
        {
            this.Hide();
        }
        public override void Show()
        {
            base.Show();
            // The submission message is set only when the data carries a TaskInfo; otherwise
            // TipLabel keeps its existing text.
            if (data.GetData<TaskInfo>() != null)//判断是获取到的值是类容得的值
            {
                TipLabel.text = "<size=26>提交成功，比赛结束后将统一公布成绩，敬请期待!</size>";
            }
            ahp.GetComponent<CanvasGroup>().interactable = false;
            // The modal starts 1280 units below and lerps to y 0. Input stays blocked until the
            // slide completes.
            ahp.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -1280);
            RabbitUtility.PlayLerp((value) =>
            {
                float target = 0 * (value) + -1280 * (1 - value);
                ahp.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, target);
            }, () =>
                {
                    ahp.GetComponent<CanvasGroup>().interactable = true;
                }, 10);
        }

        public override void Hide()
        {
            // BackClicked fires as soon as hiding starts, before the slide-out, and the modal is
            // destroyed after the slide ends.
            if (BackClicked != null)
            {
                BackClicked();
            }
            ahp.GetComponent<CanvasGroup>().interactable = false;
            RabbitUtility.PlayLerp((value) =>
            {
                float target = 0 * (1 - value) + -1280 * value;
                ahp.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, target);
            }, () =>
            {
                this.Destroy();
            }, 10);
        }
    }
}
