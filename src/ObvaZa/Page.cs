/*
 * Drives screen navigation for the app. Each method either opens a screen by passing its type, and
 * sometimes a DataModel, to ViewWrapper.Show, or returns to a screen found in ViewWrapper through
 * ViewWrapper.Back. The Back methods share one order: record the target as the caller's LastView,
 * point the title bar's back target at it, then go back. Opening a learning resource is the path
 * with real logic: ToSourceView applies login, look-count and purchase rules, then
 * RealOpenSourceView may fetch lore data by callback before showing LorelibView. Methods that
 * return a screen cast Show's result with as, giving null on a type mismatch.
 */
using BralaDor;
using RabbitSQLite;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace ObvaZa
{
    public class Page : BralaDor.Controller
    {
        /// <summary>
        /// Returns to an existing web screen rather than opening a new one, so it is the back
        /// counterpart of ToShowWebView. The error-level log fires on every call.
        /// </summary>
        internal void BackToWebView(ShareView view, ShowWebView web)
        {
            Debug.LogError("BackToWebView");
            // Title and status bar are switched on again before going back. The web screen then
            // reappears with both visible, even if a screen above it had hidden them.
            ViewWrapper.Title.gameObject.SetActive(true);
            ViewWrapper.StateBar.gameObject.SetActive(true);
            // LastView is written on the screen being left, not on the target. This happens before
            // Title.SetBackView and Back run.
            view.LastView = web;
            ViewWrapper.Title.SetBackView(web);
            ViewWrapper.Back(web);
        }

        /// <summary>
        /// Goes back to the main screen that Find locates and returns that same instance, so the
        /// caller can update it after the move.
        /// </summary>
        internal MainView BackToMainView(ShareView view, DataModel data = null)
        {
            var mainView = ViewWrapper.Find<MainView>();
            view.LastView = mainView;
            ViewWrapper.Title.SetBackView(mainView);
            ViewWrapper.Back(mainView);
            return mainView;
        }

        internal void BackToLoginView(ShareView view, DataModel data = null)
        {
            var loginView = ViewWrapper.Find<LoginView>();
            if (loginView == null)
            {
                // No login screen beneath (the user signed in elsewhere): the group closes and one opens.
                ViewWrapper.ClearCurrentGroup(view.IsGroup);
                ToLoginView(view);
                return;
            }
            // Only reached when a login screen exists. The normal back sequence then applies to
            // it.
            view.LastView = loginView;
            ViewWrapper.Title.SetBackView(loginView);
            ViewWrapper.Back(loginView);
        }

        /// <summary>
        /// This is the one public navigation method. The TaskDetails instance from Find is used as
        /// found, with no fallback of the kind BackToLoginView has.
        /// </summary>
        public void BackToTaskDetails(ShareView view)
        {
            var td = ViewWrapper.Find<TaskDetails>();
            view.LastView = td;
            ViewWrapper.Title.SetBackView(td);
            ViewWrapper.Back(td);
        }

        /// <summary>
        /// Both parameters are optional, so this can be called with little context, as
        /// BackToLoginView does with only the view. The opened screen comes back typed as
        /// LoginView.
        /// </summary>
        internal LoginView ToLoginView(View view = null, DataModel data = null)
        {
            var v = ViewWrapper.Show(typeof(LoginView));
            return v as LoginView;
        }

        /// <summary>
        /// Forwards the caller's DataModel, so the collapse screen receives it. Compare
        /// ToTeachingMaterialView below, which shows its screen without data.
        /// </summary>
        internal void ToSourceCollapse(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(SourceCollapseView), data);
        }

        /// <summary>
        /// Returns the opened scan screen as QRView so callers can work with it directly.
        /// </summary>
        internal QRView ShowScan(View view, DataModel data = null)
        {
            var q = ViewWrapper.Show(typeof(QRView));
            var qvv = q as QRView;
            return qvv;
        }

        internal void ToFeedbackView(View view, DataModel data = null)
        {
            ViewWrapper.Show(typeof(FeedbackView));
        }

        internal void ToTeachingMaterialView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(TeachingMaterialView));
        }

        internal void ToOwnedBookView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(OwnedBookView), data);
        }

        /// <summary>
        /// Entry point for opening a learning resource. It reads the SourceInfo from data, applies
        /// the login and purchase rules, and hands off to RealOpenSourceView. The data must carry a
        /// SourceInfo, since si.tid is read on the logged-in path.
        /// </summary>
        internal void ToSourceView(ViewBase view, DataModel data)
        {
            var si = data.GetData<SourceInfo>();
            // Logged-out users get a single free look. With LookCount 0 the check passes, the
            // counter becomes 1 and is saved before the resource opens. On the next try LookCount
            // is 1, so the user gets the prompt and the login screen instead.
            if (!UserMger.Ins.isLogin)
            {
                if (UserMger.Ins.LookCount < 1)
                {
                    UserMger.Ins.LookCount++;
                    UserMger.Ins.SaveLookCount();
                    RealOpenSourceView(data);
                }
                else
                {
                    // The prompt asks the user to log in to see more resources. The login screen
                    // opens right after it, and the method returns without opening the resource.
                    ModalUtility.NormalModal("如需查看更多资源请先登录。");
                    ToLoginView(view as View, data);
                }
                return;
            }

            // For logged-in users, Limited is set to true when the purchase is found in the local
            // SQLite record or the tid is listed in FreeLores. Nothing here sets it to false, so
            // otherwise it keeps whatever value the SourceInfo already had.
            bool cachedBuyed = SourceSqlDataMger.Instance.IsBuyLorePoint(si.tid);
            if (cachedBuyed || UserMger.Ins.FreeLores.Contains(si.tid))
            {
                si.Limited = true;
            }
            RealOpenSourceView(data);
        }
        /// <summary>
        /// Shows the resource library screen. For lore-type sources it first looks up the matching
        /// lore entry and adds it to the same DataModel, so LorelibView gets both the SourceInfo
        /// and the entry.
        /// </summary>
        private void RealOpenSourceView(DataModel data)
        {
            SourceInfo si = data.GetData<SourceInfo>();
            if (si.select == SelectSourceType.NormalLore || si.select == SelectSourceType.TaskLore)
            {
                // GetTypeInfo reports its list through a callback, so the screen opens only when
                // the callback runs and may appear after ToSourceView has returned. A null list
                // opens nothing and shows no message.
                Controller.Call<Routes>().GetTypeInfo(lores =>
                {
                    if (lores != null)
                    {
                        // Entries are matched by id3 against si.tid, and if several match, only
                        // the first in list order is added. Example: entries with id3 4, 9, 9 and
                        // tid 9 give two matches, and the first of those two is used.
                        var ls = lores.Where(x => x.id3 == si.tid);
                        if (ls.Count() > 0)
                        {
                            data.AddData(ls.First());
                            ViewWrapper.Show(typeof(LorelibView), data);
                        }
                        else
                        {
                            // No entry matched. A non-blocking notice says this knowledge point
                            // has no content yet, and no screen opens.
                            ModalUtility.Nonmodal("此知识点暂无内容！");
                        }
                    }
                });
            }
            else
            {
                // Other source types open directly with the DataModel as passed in, with no
                // lookup.
                ViewWrapper.Show(typeof(LorelibView), data);
            }
        }

        /// <summary>
        /// From here most methods are one call to ViewWrapper.Show. Some forward the DataModel and
        /// some pass only the screen type, and a screen opened without it gets no data from this
        /// call. Check which form a method uses before relying on passed data.
        /// </summary>
        internal void ToBookStoreView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(BookStoreView));
        }

        internal void ToPerfectInformation(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(PerfectInformation), data);
        }

        internal void ToCompleteRegister(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(CompleteRegister), data);
        }

        internal void ToRegisterAccount(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(RegisterAccount));
        }

        internal void ToLearnDetails(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(LearnDetails));
        }

        internal void ToScoreTableView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(ScoreTableView));
        }

        internal void ToSourceLibView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(SourceLibView), data);
        }

        internal void ToCreateClass(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(CreateClass));
        }

        internal void ToPersonalData(ViewBase view, DataModel data = null)
        {
            ViewWrapper.Show(typeof(PersonalData));
        }

        internal void ToSafeView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(SafeView));
        }

        internal void ToAuthorizedView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(AuthorizedView));
        }

        internal void ToRepasswordView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(RepasswordView));
        }

        internal void ToSystemView(ViewBase view, DataModel data = null)
        {
            ViewWrapper.Show(typeof(SystemView));
        }

        internal void ToTaskTypeSysView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(TaskTypeSysView));
        }

        internal void ToAboutUs(ViewBase view, DataModel data = null)
        {
            ViewWrapper.Show(typeof(AboutUs));
        }

        internal void ToHelpService(ViewBase view, DataModel data = null)
        {
            ViewWrapper.Show(typeof(HelpService));
        }

        internal void ToShareClass(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(ShareClass), data);
        }

        internal void ToApplyListView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(ApplyListView), data);
        }

        internal void ToFindpasswordView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(FindpasswordView));
        }

        internal void ToSetpasswordView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(SetpasswordView), data);
        }

        internal void ToClassManager(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(ClassManager), data);
        }

        internal void ToSelectCourse(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(SelectCourse), data);
        }

        internal void ToSelectLorePoint(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(SelectLorePoint), data);
        }

        internal void ToMakeTask(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(MakeTask), data);
        }

        internal void ToTaskView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(TaskView), data);
        }

        internal void ToLookClass(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(LookClass), data);
        }

        internal void ToTaskDetails(ViewBase view, DataModel data)
        {

            ViewWrapper.Show(typeof(TaskDetails), data);
        }

        internal void ToSendTask(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(SendTask), data);
        }

        internal void ToMessageView(ViewBase view, DataModel data = null)
        {
            ViewWrapper.Show(typeof(MessageView));
        }

        internal void ToClassTaskView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(ClassTaskView), data);
        }

        internal void ToTeacherTaskView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(TeacherTaskView), data);
        }

        internal void ToEditInfoView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(EditInfoView));
        }

        internal SearchSelect ToSearchSelect(ViewBase view, DataModel data)
        {
            var sc = ViewWrapper.Show(typeof(SearchSelect), data);
            var scs = sc as SearchSelect;
            return scs;
        }

        internal void ToReClassView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(ReClassView), data);

        }

        internal void ToTwoLevelView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(TwoLevelView), data);

        }

        internal void ToTaskRankView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(TaskRankView), data);

        }

        internal void ToLearnRemenber(ViewBase view, DataModel data = null)
        {
            ViewWrapper.Show(typeof(LearnRemenber));
        }

        internal void ToNotebookView(ViewBase view, DataModel data = null)
        {
            ViewWrapper.Show(typeof(NotebookView));
        }

        internal void ToNotebookLore(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(NotebookLore), data);

        }

        internal void ToWrongbookView(ViewBase view, DataModel data = null)
        {
            ViewWrapper.Show(typeof(WrongbookView));
        }

        internal void ToWrongAssessView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(WrongAssessView), data);
        }

        internal void ToLorePointView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(LorePointView), data);
        }

        internal void ToTaskListView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(TaskListView), data);
        }

        internal void ToClassTaskDetailsView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(ClassTaskDetailsView), data);
        }

        internal void ToVersionInstructionView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(VersionInstructionView), data);
        }

        /// <summary>
        /// Takes only the calling view, so the binding screen opens without a DataModel.
        /// BindingPhoneView below is opened with the caller's data.
        /// </summary>
        internal void ToBindingView(ViewBase view)
        {
            ViewWrapper.Show(typeof(BindingView));
        }

        internal void ToBindingPhoneView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(BindingPhoneView), data);
        }

        internal void ToLoadSourceView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(LoadSourceView), data);
        }

        /// <summary>
        /// Picks the send screen from the TaskInfo in data: IsMatch true opens SendMatchTaskView,
        /// false opens SendExaminationView. Both receive the same DataModel. The data must hold a
        /// TaskInfo, because t.IsMatch is read directly.
        /// </summary>
        internal void ToSendExaminationView(ViewBase view, DataModel data)
        {
            var t=data.GetData<TaskInfo>();
            if (t.IsMatch)
            {
                ViewWrapper.Show(typeof(SendMatchTaskView), data);
            }
            else
            {
                ViewWrapper.Show(typeof(SendExaminationView), data);
            }
        }

        /// <summary>
        /// The examination setup methods from here return their screen, typed by an as-cast, so the
        /// caller can keep configuring it after it opens.
        /// </summary>
        internal SetExaminationView ToSetExaminationView(View view,DataModel data)
        {
            var sc = ViewWrapper.Show(typeof(SetExaminationView), data);
            var scs = sc as SetExaminationView;
            return scs;
        }

        internal ExaminationCollapseView ToExaminationCollapseView(View view, DataModel data)
        {
            var sc = ViewWrapper.Show(typeof(ExaminationCollapseView), data);
            var scs = sc as ExaminationCollapseView;
            return scs;
        }

        internal ExaminationSelectLorePoint ToExaminationSelectLorePoint(View view, DataModel data)
        {
            var sc = ViewWrapper.Show(typeof(ExaminationSelectLorePoint), data);
            var scs = sc as ExaminationSelectLorePoint;
            return scs;
        }
        internal ExaminationSelectTopcis ToExaminationSelectTopcis(View view, DataModel data)
        {
            var sc = ViewWrapper.Show(typeof(ExaminationSelectTopcis), data);
            var scs = sc as ExaminationSelectTopcis;
            return scs;
        }

        internal ExaminationPreview ToExaminationPreview(View view, DataModel data)
        {
            var sc = ViewWrapper.Show(typeof(ExaminationPreview), data);
            var scs = sc as ExaminationPreview;
            return scs;
        }

        internal void ToExaminationDetails(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(ExaminationDetails), data);
        }

        internal ExaminationAnswerView ToExaminationAnswerView(View view, DataModel data)
        {
            var sc = ViewWrapper.Show(typeof(ExaminationAnswerView), data);
            var scs = sc as ExaminationAnswerView;
            return scs;
        }

        /// <summary>
        /// The screen opened and returned is CopyExaminationAnswerView, not ExaminationAnswerView,
        /// so code on this path receives that type.
        /// </summary>
        internal CopyExaminationAnswerView ToMatchExaminationAnswerView(View view, DataModel data)
        {
            var sc = ViewWrapper.Show(typeof(CopyExaminationAnswerView), data);
            var scs = sc as CopyExaminationAnswerView;
            return scs;
        }

        /// <summary>
        /// 作业完成报告
        /// </summary>
        internal AssessView ToAssessView(ViewBase view, DataModel data, bool backEnable = true)
        {
            var sc = ViewWrapper.Show(typeof(AssessView), data);
            var scs = sc as AssessView;
            return scs;
        }


        /// <summary>
        /// OtherView is returned with the DataModel already forwarded, so callers can adjust the
        /// screen after it opens.
        /// </summary>
        internal OtherView ToOtherView(ViewBase view, DataModel data)
        {
            var v = ViewWrapper.Show(typeof(OtherView), data);
            return v as OtherView;
        }

        internal void ToModelView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(ModelView),data);
        }

        internal void ToPayView(ViewBase view, DataModel data = null)
        {
            ViewWrapper.Show(typeof(PayView));
        }

        internal HeadIcoView ToHeadIcoView(ViewBase view,DataModel data)
        {
            var v = ViewWrapper.Show(typeof(HeadIcoView),data);
            return v as HeadIcoView;
        }

        internal void ToMatchView(ViewBase view, DataModel data = null)
        {
            ViewWrapper.Show(typeof(MatchView));
        }

        internal void ToMatchTaskView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(MatchTaskView),data);
        }

        internal void ToProductionShowView(ViewBase view)
        {
            ViewWrapper.Show(typeof(ProductionShowView));
        }

        internal void ToMajorShowView(ViewBase view)
        {
            ViewWrapper.Show(typeof(MajorShowView));
        }

        internal void ToMajorMainBodyView(ViewBase view)
        {
            ViewWrapper.Show(typeof(MajorMainBodyView));
        }

        /// <summary>
        /// The cast is applied inline on the Show result and no DataModel is passed. Any setup
        /// therefore has to go through the returned AddCommentView.
        /// </summary>
        internal AddCommentView ToAddCommentView(ViewBase view)
        {
            var cv=ViewWrapper.Show(typeof(AddCommentView)) as AddCommentView;
            return cv;
        }

        internal void ToChatClassView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(ChatClassView), data);
        }

        internal void ToChatSingleView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(ChatSingleView), data);
        }

        internal void ToCommentModel(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(CommentModel), data);
        }

        internal void ToMatchRankView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(MatchRankView), data);
        }

        /// <summary>
        /// Opens the web screen with the caller's data. BackToWebView later returns to such a
        /// ShowWebView and turns the title and status bar back on.
        /// </summary>
        internal void ToShowWebView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(ShowWebView), data);

        }

        internal void ToHBCJLevelView(ViewBase view)
        {
            ViewWrapper.Show(typeof(HBCJLevelView));

        }

        internal void ToHBCJCollapseView(ViewBase view,DataModel data)
        {
            ViewWrapper.Show(typeof(HBCJCollapseView),data);

        }

        internal void ToSchoolIndividualizationView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(SchoolIndividualizationView), data);
        }

        internal void ToIndividualizationCollapseView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(IndividualizationCollapseView), data);
        }

        internal void ToLoadMovieView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(LoadMovieView), data);
        }

        /// <summary>
        /// Like the other methods taking only a view, this opens its screen with no DataModel at
        /// all.
        /// </summary>
        internal void ToOwnedLoreView(ViewBase view)
        {
            ViewWrapper.Show(typeof(OwnedLoreView));
        }

        internal ShowLoreArticleView ToShowLoreArticleView(ViewBase view,DataModel data)
        {
            var v=ViewWrapper.Show(typeof(ShowLoreArticleView),data);
            return v as ShowLoreArticleView;
        }

        internal void ToLookerView(ViewBase view)
        {
            ViewWrapper.Show(typeof(LookerView));
        }

        internal void ToCopySelectLorePoint(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(CopySelectLorePoint),data);
        }

        internal void ToCopySelectCourse(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(CopySelectCourse), data);
        }

        /// <summary>
        /// The screen opened here is CopyMakeTask, with the caller's data forwarded.
        /// </summary>
        internal void ToCopySendTask(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(CopyMakeTask), data);
        }

        internal void ToAritcleTaskDetails(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(ArticleTaskDetails), data);
        }

        internal void ToArticleTeacherTaskView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(ArticleTeacherTaskView), data);
        }

        internal void ToMovieView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(MovieView), data);
        }

        internal void ToTestView(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(TestView), data);
        }

        internal void ToArtExamTaskw(ViewBase view, DataModel data)
        {
            ViewWrapper.Show(typeof(ArtExamTask), data);
        }

        /// <summary>
        /// The two art exam methods at the end return their screens typed, like the examination
        /// methods above, so callers can continue setup on ExamLoreSelect or ArtExamPreview.
        /// </summary>
        internal ExamLoreSelect ToExamLoreSelect(ViewBase view, DataModel data)
        {
            var el = ViewWrapper.Show(typeof(ExamLoreSelect), data);
            var els = el as ExamLoreSelect;
            return els;
        }

        internal ArtExamPreview ToArtExamPreview(ViewBase view, DataModel data)
        {
            var ap = ViewWrapper.Show(typeof(ArtExamPreview), data);
            var aps = ap as ArtExamPreview;
            return aps;
        }
    }
}
