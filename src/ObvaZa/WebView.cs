/*
 * Hosts a UniWebView inside the Content area to display either a platform article or a URL from
 * NormalData, and scores task progress on that material. Initialize reads the article and task and
 * animates the progress bar through its first half. Show creates the web view, and its
 * page-finished handlers fill the second half, call the page's SetUnityEvent and collect the
 * page's video URLs. MovieEnded and TaskScore fetch rate percentages and submit scores through
 * SendScore, which shows a prompt only on success. Destroy releases the web view component before
 * the base teardown.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;
using System;
using System.Collections.Generic;

namespace ObvaZa
{
    /// <summary>
    /// WebView界面  播放资源页面
    /// </summary>
    public class WebView : ScrollView, IAutomationField
    {
        /// <summary>
        /// Set from the view data in Initialize and used for the title.
        /// </summary>
        private MatchArticleInfo article;

        /// <summary>
        /// Video URLs reported by the page's GetVideoCount(). It stays null until that call
        /// succeeds, and MovieEnded sends nothing while it is null.
        /// </summary>
        private string[] videos;

        [ViewField]
        private RectTransform Viewport;

        [ViewField]
        private RectTransform Content;

        [ViewField]
        private Slider Progress;

        [ViewField]
        private Image ProgressImg;

        /// <summary>
        /// Distinct videos played to the end; because this is a set, ending the same video twice
        /// counts once.
        /// </summary>
        private HashSet<string> watched = new HashSet<string>();

        private PercentageInfo percentageInfo = new PercentageInfo();

        private TaskInfo task;

        public WebView(string name) : base(name){
            TitleName = string.Empty;
            DontCache = true;
        }

        protected override void Initialize(GameObject go){
            base.Initialize(go);

            article = data.GetData<MatchArticleInfo>();
            task = data.GetData<TaskInfo>();

            if(article != null){
                TitleName = article.Title;
            }else{
                TitleName = string.Empty;
            }

            // Only values up to 0.5 are applied, so this animation fills the first half of the
            // bar; the page-finished handler adds 0.5 to fill the rest.
            RabbitUtility.PlayMove(value => {
                if(value <= 0.5f){
                    Progress.value = value;
                }
            }, null, 9);
        }

        private void TaskScore(){
            if (task == null)
                return;

            Controller.Call<Routes>().GetPercentage(info =>{
                percentageInfo.array = info;
                percentageInfo.Apply(data.GetData<TaskInfo>().TaskType);

                foreach (var item in percentageInfo.rateDic){
                    if (item.Key == 2 || item.Key == 7)
                        continue;

                    // The rate is scaled by 10 and truncated: 0.25 gives 2.5, and 2 is sent. Keys
                    // 2 and 7 are skipped above; MovieEnded scores key 2 per video.
                    float score = (int)(10 * percentageInfo.rateDic[item.Key]);

                    SendScore(UserMger.Ins.User.ID, data.GetData<TaskInfo>().TaskID, data.GetData<SourceInfo>().tid, item.Key, score);
                }
            });
        }


        private void MovieEnded(string video){

            if (task == null){
                Debug.LogError("VideoFinished:" + video);
                return;
            }

            TaskInfo currentTask = data.GetData<TaskInfo>();
            // The video is added before the percentages are fetched, so the count used in the
            // reply already includes it.
            watched.Add(video);

            Controller.Call<Routes>().GetPercentage(info =>{
                percentageInfo.array = info;
                percentageInfo.Apply(data.GetData<TaskInfo>().TaskType);
                // 需要看完当前所有配套视频 除以视频总数  
                float score = (int)(10 * percentageInfo.rateDic[2]);
                if (videos == null)
                    return;
                // Example: a rateDic[2] of 0.35 gives 3 after truncation; with 2 of 4 videos
                // watched the rate is 0.5, so 1.5 is sent.
                float rate = (float)watched.Count / (float)videos.Length;
                score *= rate;
                int uid = UserMger.Ins.User.ID;
                int taskID = currentTask.TaskID;
                int loreID = data.GetData<SourceInfo>().tid;

                // An over-time task still records the watched video but sends no score.
                if (currentTask.IsOverTime())
                    return;

                SendScore(uid, taskID, loreID, 2, score);
            });
        }


        /// <summary>
        /// Submits one score for a user, task, lore point and source type.
        /// </summary>
        private void SendScore(int uid, int taskID, int loreID, int sourcetypeid, float score){
            Controller.Call<Routes>().SendUserTaskLoreSourceScore(uid, taskID, loreID, sourcetypeid, score, rd => {
                // 分数提交成功前提下才可提示
                if(rd.Success())
                    ModalUtility.Nonmodal(string.Format("恭喜完成该部分资源的学习"));
                else if (rd.GetErrorCode() == ServerErrorCode.UpdateFaild){
                }
            });
        }

        UniWebView webview;

        public override void Show(){
            base.Show();

            Debug.LogError("1");

            // An article in the view data takes precedence over NormalData. With neither, an error
            // dialog is shown and no web view is created.
            if(data.GetData<MatchArticleInfo>() != null){
                Debug.LogError("2");
                var url = BralaDor.Config.config.ServerUrl + "platform/lorelib/article/" + data.GetData<MatchArticleInfo>().ArtID;
                if(webview != null){
                    Debug.LogError("3");
                    //销毁前一个webview并重新创建显示  
                    webview.CleanCache();
                    webview.Hide();
                    GameObject.Destroy(webview);
                    CreateWebView(url);
                }else{
                    CreateWebView(url);
                }
            }else if(data.GetData<NormalData>() != null){
                Debug.LogError("4");
                if(webview != null){
                    Debug.LogError("5");
                    //销毁前一个webview并重新创建显示  
                    webview.CleanCache();
                    GameObject.Destroy(webview);
                    CreateWebView(data.GetData<NormalData>().url);
                }else{
                    CreateWebView(data.GetData<NormalData>().url);
                }
            }else{
                Debug.LogError("6");
                ModalUtility.NormalModal("路径错误，打开失败!"); 
            }

            
            ViewWrapper.LoadingState();
        }

        /// <summary>
        /// The UniWebView is added as a component on Content, so replacing it means destroying that
        /// component, not Content's GameObject.
        /// </summary>
        private void CreateWebView(string url){
            Debug.LogError("7");
            webview = Content.gameObject.AddComponent<UniWebView>();
            // The cookie header is set before Load so the page request carries the cookies from
            // BralaDor.Request.
            webview.SetHeaderField("Cookie", BralaDor.Request.GetCookieHeader());
            webview.OnPageFinished += Webview_OnPageFinished;
            webview.OnMessageReceived += Webview_OnMessageReceived;
            webview.OnShouldClose += Webview_OnShouldClose;
            webview.OnPageStarted += Webview_OnPageStarted;

            // This second page-finished handler runs on every load and replaces videos after each
            // successful reply. Example: data ["a.mp4","b.mp4"] splits into ["a.mp4" and "b.mp4"],
            // which GetUrl cleans to a.mp4 and b.mp4.
            webview.OnPageFinished += (view, statusCode, pageUrl) => view.EvaluateJavaScript("GetVideoCount()", payload=>{
                Debug.LogError("GetVideoCount : " + payload.resultCode);
                if (payload.resultCode.Equals("0"))
                {
                    Debug.LogError("GetVideoCount : " + payload.data);

                    string[] result = payload.data.Split(new char[] { ',' });

                    for (int i = 0; i < result.Length; i++)
                    {
                        result[i] = GetUrl(result[i]);
                        Debug.LogError(i + ".url:" + result[i]);
                    }
                    videos = result;
                }
            });

            webview.Load(url, false);
        }

        private void Webview_OnPageStarted(UniWebView webView, string url){
            Debug.LogError("OnPageStarted:" + url);
        }

        private bool Webview_OnShouldClose(UniWebView webView){
            Debug.LogError("OnShouldClose");
            // Closing the page is turned into the title bar's back action; returning true lets the
            // web view close.
            ViewWrapper.Title.BackClick();
            return true;
        }

        private void Webview_OnMessageReceived(UniWebView webView, UniWebViewMessage message){
            Debug.LogError(message.Path);

            // A link to another article replaces the current web view with a new one that loads
            // the raw message as its URL.
            if (message.Path.Contains("/platform/lorelib/article/"))
            {
                //销毁前一个webview并重新创建显示  
                GameObject.Destroy(webview);
                CreateWebView(message.RawMessage);
            }
        }

        private void Webview_OnPageFinished(UniWebView webView, int statusCode, string url){
            RabbitUtility.PlayMove(value =>{
                if (value <= 0.5f){
                    Progress.value = value + 0.5f;
                }
            },null,9);

            Debug.LogError("OnPageFinished_1");

            webview.AddUrlScheme("http");

            Debug.LogError("OnPageFinished_2");

            webview.AddUrlScheme("https");

            Debug.LogError("OnPageFinished_3");

            // Binds the web view's frame to Content and applies it through UpdateFrame.
            webview.ReferenceRectTransform = Content;

            Debug.LogError("OnPageFinished_4");

            webview.UpdateFrame();

            Debug.LogError("OnPageFinished");

            // A result code of "0" is treated as success.
            webview.EvaluateJavaScript("SetUnityEvent()",
                                       (payload) =>
                                       {
                Debug.LogError("SetUnityEventResultCode : " + payload.resultCode);
                if (payload.resultCode.Equals("0"))
                {
                    Debug.LogError("SetVideoEndEvent : Successful");
                }
                                       });
        }

        /// <summary>
        /// Cleans the cache and removes the component before the base teardown; this is skipped
        /// when no web view was created.
        /// </summary>
        public override void Destroy(){
            if (webview != null){
                webview.CleanCache();
                GameObject.Destroy(webview);
            }
            base.Destroy();
        }

        private string GetUrl(string str){
            str = str.Replace("\\", string.Empty);
            str = str.Replace("[", string.Empty);
            str = str.Replace("]", string.Empty);
            str = str.Trim(new char[] { '\"' });
            return str;
        }
    }
}
