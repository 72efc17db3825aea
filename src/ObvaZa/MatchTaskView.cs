/*
 * Lists the tasks of one match as PublicTaskItem entries and marks whether the current user has
 * already answered one of them. Each time the view is enabled, Center is cleared and
 * LoadNormalData fetches the match's tasks. It then fetches each task's ranking and builds the
 * items only after every ranking response has arrived. A manager also sees a button that opens
 * exam setup for a new task in this match.
 */
using BralaDor;
using ObvaZa;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{

    public class MatchTaskView : ScrollView, IAutomationField
    {
        #region ViewField
        [ViewField]
        private RectTransform Center;
        [ViewField]
        private Button CreatePublicTaskItem;
        #endregion

        private MatchInfo match;

        /// <summary>
        /// Matched and answeredTask are set when a ranking contains the current user; the last such
        /// response decides answeredTask.
        /// </summary>
        bool Matched;

        TaskInfo answeredTask;

        /// <summary>
        /// Filled by CreateMatch and passed to the exam setup view.
        /// </summary>
        TaskInfo taskInfo = new TaskInfo();

        public MatchTaskView(string name) : base(name)
        {

            DontCache = true;
            TitleName = "知识储备公开赛";
            IsGroup = ViewGroup.Task;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            match = data.GetData<MatchInfo>();

            // The create button is shown only for the manager, but its click handler is wired for
            // every user.
            if (IsManager())
            {
                CreatePublicTaskItem.gameObject.SetActive(true);
            }
            UnityUtility.SetClick(CreatePublicTaskItem, CreateMatch);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Center is cleared before each reload so items are not added twice; the two branches
            // use different ClearImmediate overloads.
            if (IsManager())
            {
                Center.ClearImmediate(1, false);
            }
            else
            {
                Center.ClearImmediate(true);
            }
            LoadNormalData();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            // Each task triggers its own ranking request. index counts finished responses, and
            // items are built only when it reaches info.Length, so an empty task list creates no
            // items.
            Call<Routes>().GetMatchTaskID(data.GetData<MatchInfo>().ID, info =>
            {
                int index = 0;
                foreach (var item in info)
                {
                    Call<Routes>().ShowMatchRank(data.GetData<MatchInfo>().ID, item.TaskID, (datas) =>
                    {
                        if (datas.Where(x => x.Uid == UserMger.Ins.User.ID).Count() >= 1)
                        {
                            Matched = true;
                            answeredTask = item;
                        }

                        index++;
                        if (index == info.Length)
                        {
                            foreach (var _info in info)
                            {
                                // By the time this loop runs, index equals info.Length, so every
                                // item gets the total task count as CurrentSrcPoint.
                                _info.CurrentSrcPoint = index;
                                _info.Matched = Matched;
                                // Only the task whose ranking contained the current user is
                                // flagged MatchedTask; every item gets the same Matched value.
                                if (answeredTask != null && answeredTask.TaskID == _info.TaskID)
                                {
                                    _info.MatchedTask = true;
                                }
                                PublicTaskItem _Item = new PublicTaskItem(_info);
                                _info.IsMatch = true;
                                _Item.Created(Center, _Item.Show);
                            }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Fills taskInfo with the current teacher's ID and name, DataSourceID 6, IsMatch and this
        /// match's ID, then opens the exam setup view with it.
        /// </summary>
        private void CreateMatch(Button arg0)
        {
            taskInfo.Tid = UserMger.Ins.User.ID;
            taskInfo.TeacherName = UserMger.Ins.User.RealName;

            taskInfo.DataSourceID = 6;
            taskInfo.IsMatch = true;
            taskInfo.MatchID = match.ID;

            Call<Page>().ToSetExaminationView(this, DataModel.CreateDatas(taskInfo));

        }

        /// <summary>
        /// True only when the current user's ID equals 47.
        /// </summary>
        private bool IsManager()
        {
            if (UserMger.Ins.User.ID == 47)
                return true;

            return false;
        }
    }
}
