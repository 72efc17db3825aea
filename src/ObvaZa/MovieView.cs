/*
 * Plays a video from the URL in NormalData inside the Movies container. When a TaskInfo is
 * present, it also counts the seconds watched and reports a score once playback passes 90 percent.
 * The progress handler, the one-second timer and SendScore share isSendScore and userTime. Back
 * stops the timer and restores portrait orientation, the title and the state bar. OnBacked then
 * runs any action registered through SetOnBacked.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using System.Timers;

namespace ObvaZa
{
    /// <summary>
    /// 视频界面 
    /// </summary>
    public class MovieView : ScrollView, IAutomationField
    {
        [ViewField]
        private RectTransform Movies;
        private TaskInfo task;

        //设置超时或者看完成功
        private bool isSendScore = false;
        private Timer timer;
        /// <summary>
        /// Whole seconds counted by the timer while a task is attached. SendScore sends this value
        /// as the time used.
        /// </summary>
        private int userTime;

        private UnityAction backedAction;
        public MovieView(string name) : base(name)
        {
            DontCache = true;
            TitleName = string.Empty;
            NoTitle = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            LoadNormalData();
        }

        /// <summary>
        /// 加载在线课堂路径数据
        /// </summary>
        public override void LoadNormalData()
        {
            base.LoadNormalData();
            var url = data.GetData<NormalData>().url;
            task = data.GetData<TaskInfo>();
            var movie = new Movie(this, url, true, null, true);
            // The movie's own Show is passed as the callback, so the movie is shown once Created
            // finishes.
            movie.Created(Movies, movie.Show);
            movie.SetNormalParent(Movies);
            movie.onProgress += (float value) =>
            {
                // Progress is compared against 0.9, so 0.9 and above counts as watched. Clearing
                // onProgress and setting isSendScore before calling SendScore makes the score go
                // out only once, even if more progress events arrive.
                if (value>=0.9f)
                {
                    if (isSendScore== false)
                    {
                        movie.onProgress = null;
                        isSendScore = true;
                        SendScore();
                    }
                }
            };
            if (task!=null)
            {
                //每隔1秒钟计算一次用户用时
                timer = RabbitUtility.LoopTimer(1, (System.Timers.Timer a) => { userTime++; });
            }
           
        }
        public override void Show()
        {
            base.Show();
            ViewWrapper.CloseLoadingState(true);
        }
        protected override void OnShowed()
        {
            base.OnShowed();
        }
        private void SendScore()
        {

            if (task!=null)
            {
                // An ArticleScoreInfo must be in the data whenever a task exists. The score is
                // always 100, and usetime is the second count, for example 95 after 95 ticks.
                var info = data.GetData<ArticleScoreInfo>();
                info.usetime = userTime;
                info.score = 100;


                // Only students submit a score; for any other identity nothing happens. A task
                // past its time shows "任务已结束" and sends nothing.
                if (UserMger.Ins.User.IdentityType == IdentityType.Student)
                {

                    if (!task.IsOverTime())
                    {
                        var route = Controller.Call<Routes>();
                        route.SetUserTaskLoreSourceData(
                            info,
                            (ResultData data) =>
                            {
                                Debug.LogError("SetUserTaskLoreSourceData:" + data.Success());
                                if (data.Success())
                                {
                                    ModalUtility.Nonmodal("视频作答完成！");
                                }
                                else
                                {
                                    ModalUtility.Nonmodal("视频作答数据提交失败！");
                                }

                            }
                            );
                    }
                    else
                    {
                        ModalUtility.Nonmodal("任务已结束");
                    }
                }


                
            }
        }

        public override void Back()
        {
            base.Back();
            // The timer is stopped, disposed and nulled, so a later Back skips this block.
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
            ViewWrapper.CloseLoadingState(false);
            Screen.orientation = ScreenOrientation.Portrait;
            ViewWrapper.Title.gameObject.SetActive(true);
            ViewWrapper.StateBar.gameObject.SetActive(true);
        }

        public void SetOnBacked(UnityAction action)
        {
            // A null action is ignored and any earlier action is kept.
            if (action!=null)
            {
                backedAction = action;
            }
        }
        protected override void OnBacked()
        {
            base.OnBacked();
            if (backedAction!=null)
            {
                backedAction();
            }
        }
    }
}
