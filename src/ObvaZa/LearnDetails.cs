/*
 * Shows an animated score-details page: a national learner count with its fill image, plus fill
 * bars and counts for each row under Items. One lerp value drives all of them. Clicking the
 * National text opens the score table view.
 */
namespace ObvaZa
{
    using UnityEngine;
    using UnityEngine.UI;
    using BralaDor;

    public class LearnDetails : ShareView, IAutomationField
    {
        public LearnDetails(string name) : base(name)
        {
            TitleName = "积分详情";
        }

        [ViewField]
        private RectTransform Nav;
        [ViewField]
        private RectTransform Items;
        [ViewField]
        private RabbitScrollRect InfoScroll;
        [ViewField]
        private Text National;
        [ViewField]
        private Image NationalImage;

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            LerpNational();

            National.GetComponent<Button>().onClick.AddListener(() => Controller.Call<Page>().ToScoreTableView(this, null));

        }

        protected override void OnShowed()
        {
            base.OnShowed();
        }

        /// <summary>
        /// 逐渐开始
        /// </summary>
        void LerpNational()
        {
            // Declared as null first so the lambda can capture the variable and later unregister
            // the delegate that PlayLerp returns.
            UnityEngine.Events.UnityAction action = null;
            action = RabbitUtility.PlayLerp((value) =>
            {
                // When ahp is false the callback removes itself from updates, leaving the display
                // at its last value.
                if (!ahp)
                {
                    RabbitUtility.RemoveUpdate(action);
                    return;
                }
                NationalImage.fillAmount = value;
                // Counts scale linearly with value and are truncated: at 0.5 the national figure
                // is (int)499999.5 = 499999 and each row shows (int)499.5 = 499.
                SerializeNational((int)(999999 * value));
                for (int i = 0; i < Items.childCount; i++)
                {
                    var image = Items.GetChild(i).gameObject.FindFree<Image>(string.Empty);
                    image.fillAmount = value;
                    var leftText = Items.GetChild(i).gameObject.FindFree<Text>(string.Empty);
                    SetNumber(leftText, (int)(999 * value));
                }
            }, null, 6);
        }


        void SerializeNational(int number)
        {
            // The text is rebuilt from empty on every call so appended parts do not pile up. The
            // dashed line grows with the digit count: 499999 has six digits, giving "- - -" plus
            // six " - -" segments.
            National.text = string.Empty;
            National.text += "<b><color=#4274E7><size=60>" + number + "</size></color></b>人\n";
            National.text += "- - -";
            for (int i = 0; i < number.ToString().Length; i++)
            {
                National.text += " - -";
            }
            National.text += "\n\n";
            National.text += "<color=#646464><size=30>全国学习人数</size></color>";
        }

        void SetNumber(Text t, int number)
        {
            t.text = "<b><color=#4274E7>" + number + "人</color></b>";
        }
    }
}
