/*
 * Entry page for the knowledge match. InteractionBtn opens the production show view, ShowBtn opens
 * the major show view, and MatchBtn is bound to an active match once the match list loads. Up to
 * three "hot" articles are also placed under Down as MajorShowItem entries.
 */
using BralaDor;
using ObvaZa;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class MatchView : ScrollView, IAutomationField
    {
        #region ViewField
        [ViewField]
        private Button MatchBtn;
        [ViewField]
        private Button InteractionBtn;
        [ViewField]
        private Button ShowBtn;
        [ViewField]
        private Button CreateMatchBtn;
        [ViewField]
        private RectTransform Content;
        [ViewField]
        private RectTransform Top;
        [ViewField]
        private RectTransform Down;
        #endregion

        TaskInfo taskInfo = new TaskInfo();

        public MatchView(string name) : base(name)
        {

            DontCache = true;
            TitleName = "知识储备赛";
            IsGroup = ViewGroup.Task;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            InteractionBtn.SetClick(OnClick);
            ShowBtn.onClick.AddListener(() => 
            {
                Call<Page>().ToMajorShowView(this);
            });
            LoadNormalData();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            Call<Routes>().GetMatchInfo(match =>
            {
                // Only matches with State 1 are used. Each one replaces the listener on MatchBtn,
                // so the button and the label keep the last one.
                var select = match.Where(x => x.State == 1);
                foreach (var item in select)
                {
                    // MatchBtn is made interactable only here, so with no State 1 match it keeps
                    // whatever state it started with.
                    MatchBtn.interactable = true;
                    MatchBtn.FindChild<Text>().text = item.Name;
                    MatchBtn.onClick.RemoveAllListeners();
                    MatchBtn.onClick.AddListener(() =>
                    {
                        // The lambda captures the loop's item, so the button opens the match task
                        // view for that specific match.
                        Call<Page>().ToMatchTaskView(this, DataModel.CreateDatas(item));
                    });
                }
            });
            
            // Shows at most the first three entries of data.list.
            Call<Routes>().GetMatchArticle(UserMger.Ins.User.ID, "hot", 1, (MatchArticleInfos data) =>
             {
                 // With 5 articles returned this makes 3 items; with 2 it makes 2.
                 for (int i = 0; i < 3 && i < Enumerable.Count(data.list); i++)
                 {
                     var item = new MajorShowItem(DataModel.CreateDatas(data.list[i]));
                     item.Created(Down, () =>
                     {
                         item.Show();
                         //删掉ScrollItem
                         UnityEngine.MonoBehaviour.DestroyImmediate(item.rectTransform.GetComponent<ScrollItem>());
                     });
                 }
             }, 0, 1);
        }
        /// <summary>
        /// Same setup as MatchTaskView.CreateMatch but without setting MatchID. It fills taskInfo
        /// with the teacher's ID and name, DataSourceID 6 and IsMatch, then opens exam setup.
        /// </summary>
        private void CreateMatch(Button arg0)
        {
            taskInfo.Tid = UserMger.Ins.User.ID;
            taskInfo.TeacherName = UserMger.Ins.User.RealName;

            taskInfo.DataSourceID = 6;
            taskInfo.IsMatch = true;

            Call<Page>().ToSetExaminationView(this, DataModel.CreateDatas(taskInfo));

        }

        public override void Show()
        {
            base.Show();
        }
        /// <summary>
        /// Handler for InteractionBtn; it opens the production show view.
        /// </summary>
        private void OnClick(Button arg0)
        {
            Call<Page>().ToProductionShowView(this);
        }
    }
}
