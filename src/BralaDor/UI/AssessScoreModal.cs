/*
 * Fills the result panel once, when its object is built, from the LayerInfo and AssessScoreInfo
 * held in the data model passed to the constructor.
 */
using ObvaZa;
using UnityEngine;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// Result panel of an assessment: the lore's names (LayerInfo), the score, total, accuracy and
    /// time used (AssessScoreInfo). Close hides it.
    /// </summary>
    public class AssessScoreModal : ViewItem, IAutomationField
    {
        [ViewField]
        private Button Close;
        [ViewField]
        private Text name;
        [ViewField]
        private Text totalScore;
        [ViewField]
        private Text userTime;
        [ViewField]
        private Text scoreLabel;

        public AssessScoreModal(View parentView, DataModel data)
        {
            this.data = data;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            LayerInfo layer = data.GetData<LayerInfo>();
            AssessScoreInfo info = data.GetData<AssessScoreInfo>();
            // With no LayerInfo the name is left empty.
            name.text = layer != null ? layer.Name + " " + layer.SmallName : string.Empty;
            // The score gets one decimal place: 87.26 shows as 87.3 in large type above 得分.
            totalScore.text = string.Format("<size=60>{0}</size>\n得分", info.score.ToString("f1"));
            userTime.text = info.userTime;
            // Placeholder {1} is the total and {0} the rate; a correctRate of 0.856 shows as 86%.
            scoreLabel.text = string.Format(" 总分{1} 准确率{0}%", (info.correctRate * 100).ToString("f0"), info.totalScore);
            Close.onClick.AddListener(Hide);
        }
    }
}
