/*
 * Shows the result of an examination in a dialog that slides in and out from below. Initialize
 * first fills the time, score and accuracy labels from the AssessScoreInfo in the data model. It
 * then asks Routes for the task ranking and, when that answers, rewrites the labels using the
 * current user's ranking entry. The close button and the view-answers button both leave through
 * Hide, which slides the panel away and then destroys it. The view-answers button also calls
 * LookAnswer on the parent view, which it expects to be an ExaminationAnswerView.
 */
using System.Linq;
using BralaDor;
using static BralaDor.Config;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class ExaminationScoreModal : ViewItem, IAutomationField
    {
        [ViewField]
        private Button LookAnswer;
        [ViewField]
        private Button Close;
        [ViewField]
        private Text name;
        [ViewField]
        private Text totalScore;
        [ViewField]
        private Text userTime;
        [ViewField]
        private Text totalUserTime;
        [ViewField]
        private Text scoreLabel;
        [ViewField]
        private Text TipLabel;
        private View parentView;

        private RankInfo info;

        private AssessScoreInfo assessInfo;
        public ExaminationScoreModal(View parentView, DataModel data)
        {
            this.data = data;
            this.parentView = parentView;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // The labels are filled from this local result right away, so they show something
            // before the ranking request returns.
            assessInfo = data.GetData<AssessScoreInfo>();// 考试成绩
            TaskInfo taskInfo = data.GetData<TaskInfo>();
            Debug.Log(data);
            userTime.text = assessInfo.userTime;
            totalScore.text = string.Format("<size=60>{0}</size>\n得分", assessInfo.score.ToString("f1"));
            // Accuracy is the score over the total, as a percentage: score 45 out of 50 gives 45 /
            // 50 * 100 = 90. The placeholders are swapped, so {1} is the total and {0} is the
            // accuracy.
            scoreLabel.text = string.Format(" 总分{1} 准确率{0}%", assessInfo.score / assessInfo.totalScore * 100, assessInfo.totalScore);
            Controller.Call<Routes>().GetTestTaskRank(taskInfo.TaskID, rank =>
            {
                // Picks the ranking entry whose Uid matches the logged-in user's ID. Its
                // TotalScore replaces the locally held score in every label below.
                info = rank.Where(x => x.Uid == UserMger.Ins.User.ID).First();
                scoreLabel.text = string.Format(" 总分{1} 准确率{0}%", info.TotalScore / assessInfo.totalScore * 100, assessInfo.totalScore);
                var value = 0f;
                // If either the ranked score or the total is zero, the time and score labels show
                // 0 instead. When the total is zero, this also keeps the score label from using a
                // quotient over zero.
                if (info.TotalScore == 0 || assessInfo.totalScore == 0)
                {
                    userTime.text = 0.ToString();
                    totalScore.text = string.Format("<size=60>{0}</size>\n得分", 0);
                }
                else
                {
                    userTime.text = assessInfo.userTime;
                    totalScore.text = string.Format("<size=60>{0}</size>\n得分", info.TotalScore.ToString("f1"));
                    value = info.TotalScore / assessInfo.totalScore;
                }
                // The tip is chosen from the score in the data model, not from the ranked score. A
                // score of 80 or more gets the encouraging "keep it up" message, and anything
                // lower gets the "keep trying" message.
                if (data.GetData<AssessScoreInfo>().score >= 80)
                    TipLabel.text = "成绩不错，请继续保持！";
                else
                    TipLabel.text = "继续努力，相信你能行的！";
            });

            Close.onClick.AddListener(() =>
            {
                Hide();
            });
            LookAnswer.onClick.AddListener(() =>
            {
                var view = parentView as ExaminationAnswerView;
                view.LookAnswer();
                Hide();
            });
        }
        public override void Show()
        {
            base.Show();
            // The panel is made non-interactive while it moves and is placed 1280 units below its
            // resting spot. Clicks during the animation are ignored.
            ahp.GetComponent<CanvasGroup>().interactable = false;
            ahp.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -1280);
            RabbitUtility.PlayLerp(value =>
            {
                // Position interpolates from -1280 at value 0 up to 0 at value 1. The completion
                // callback turns interaction back on.
                var pos = 0 * value + -1280 * (1 - value);
                ahp.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, pos);
            },
            () => ahp.GetComponent<CanvasGroup>().interactable = true, 10f);
        }
        public override void Hide()
        {
            ahp.GetComponent<CanvasGroup>().interactable = false;
            RabbitUtility.PlayLerp(value =>
            {
                // This is the mirror of Show: at value 0 the panel sits at 0, and at value 1 it is
                // at -1280. Destroy is passed as the completion callback, so the item is removed
                // only after it has slid out.
                var pos = 0 * (1 - value) + -1280 * value;
                ahp.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, pos);
            },
           Destroy, 10f);

        }
    }
}
