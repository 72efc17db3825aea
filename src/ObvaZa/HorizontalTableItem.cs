/*
 * Draws a horizontal bar chart with three sliders: people the task was sent to, people who
 * answered (sent minus noAnswer), and people who completed it. All three share one scale, which is
 * sendNum rounded up to the next multiple of 10. The bottom axis labels are derived from that same
 * scale. The counts can come from the first constructor or later from SetValue, and both end in
 * Normal. The article constructor sets only a flag, so LoadNormalData draws nothing until SetValue
 * is called.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;


namespace ObvaZa
{
    public class HorizontalTableItem : ViewItem, IAutomationField
    {
        [ViewField]
        private Text Title;
        [ViewField]
        private Text unit;
        [ViewField]
        private Text SendLabel;
        [ViewField]
        private Text StudyLabel;
        [ViewField]
        private Text CompleteLabel;
        [ViewField]
        private Slider Send;
        [ViewField]
        private Slider Study;
        [ViewField]
        private Slider Complete;
        [ViewField]
        private RectTransform Down;
        private int sendNum;
        private int completeNum;
        private int noAnswer;
        bool isTest;
        private View parentView;
        bool article;

        /// <summary>
        /// The default for isTest keeps the general labels. Passing true switches the captions to
        /// exam wording.
        /// </summary>
        public HorizontalTableItem(View parentView, int sendNum, int completeNum, int noAnswer, bool isTest = false)
        {
            this.sendNum = sendNum;
            this.completeNum = completeNum;
            this.noAnswer = noAnswer;
            this.isTest = isTest;
            this.parentView = parentView;
        }
        /// <summary>
        /// This form carries no counts. It sets article, so the initial load skips drawing.
        /// </summary>
        public HorizontalTableItem(View parentView)
        {
            this.parentView = parentView;
            article = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // If the parent view's GameObject is already gone, the item destroys itself instead of
            // building.
            if (parentView.gameObject == null)
            {
                Destroy();
                return;
            }
            DontCache = false;
            LoadNormalData();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            if (!article)
                Normal();
        }
        private void Normal(bool ani = true)
        {
            // The scale rounds sendNum up to a multiple of 10. For example, sendNum 23 gives f1
            // 30; Send is then 23/30 ≈ 0.77, and with noAnswer 3, Study is 20/30 ≈ 0.67. When
            // sendNum is 0, f1 is 0 and every bar is set to 0, which avoids dividing by zero.
            float f1 = Mathf.Ceil(sendNum / 10f) * 10;
            float v1 = f1 == 0 ? 0 : sendNum / f1;
            float v2 = f1 == 0 ? 0 : (sendNum - noAnswer) / f1;
            float v3 = f1 == 0 ? 0 : completeNum / f1;
            if (ani)
            {
                RabbitUtility.PlayLerp(value =>
                {
                    // The animation callback can outlive the item, so it stops once the GameObject
                    // is gone.
                    if (ahp == null)
                        return;
                    Send.value = v1 * value;
                    Study.value = v2 * value;
                    Complete.value = v3 * value;
                }, null, 9f);
            }
            else
            {
                Send.value = v1;
                Study.value = v2;
                Complete.value = v3;
            }
            //发送任务  作答任务  完成任务
            Send.FindFree<Text>("SendNum").text = sendNum.ToString() + "人";
            // The answered count is derived as sendNum minus noAnswer. It is not stored
            // separately.
            Study.FindFree<Text>("StudyNum").text = (sendNum - noAnswer).ToString()+"人";
            Complete.FindFree<Text>("CompleteNum").text = completeNum.ToString() + "人";
           
            if (isTest)
            {
                SendLabel.text = "考试人数";
                StudyLabel.text = "作答人数";
                CompleteLabel.text = "完成人数";
            }

           

            // With fewer than five people, the intermediate ticks are blanked and only the last
            // tick shows sendNum.
            if (sendNum < 5)
            {
                Down.FindChild<Text>("bottom1").text = string.Empty;
                Down.FindChild<Text>("bottom2").text = string.Empty;
                Down.FindChild<Text>("bottom3").text = string.Empty;
                Down.FindChild<Text>("bottom4").text = string.Empty;
                Down.FindChild<Text>("bottom5").text = sendNum.ToString();
            }
            else
            {
                foreach (Transform item in Down.transform)
                {
                    // Each tick gets its value from its position among its siblings. Index 0 shows
                    // 0, index 5 shows f1, and indices 1 to 4 show f1/5 times the index, rounded.
                    // For f1 30 that gives 0, 6, 12, 18, 24, 30.
                    var INDEX = item.GetSiblingIndex();
                    if (INDEX == 0) item.GetComponent<Text>().text = 0.ToString();
                    if (INDEX == 5) item.GetComponent<Text>().text = f1.ToString();
                    if (INDEX > 0 && INDEX < 5)
                        item.GetComponent<Text>().text = Mathf.Round(f1 / 5 * INDEX).ToString();
                }
            }

        }
        /// <summary>
        /// Replaces all counts and redraws. Pass ani as false to jump straight to the final bar
        /// lengths without animating.
        /// </summary>
        public void SetValue(int sendNum, int completeNum, int noAnswer, bool ani = true, bool isTest = false)
        {
            this.sendNum = sendNum;
            this.completeNum = completeNum;
            this.noAnswer = noAnswer;
            this.isTest = isTest;
            Normal(ani);
        }
    }

}
