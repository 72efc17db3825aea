/*
 * Wraps a UniWebView component on the same GameObject. It shows the view, wires its page and
 * message events, and forwards page requests to public UnityAction callbacks that owners assign.
 * Awake reuses an existing UniWebView or adds one, and Start shows it and subscribes the
 * page-start, page-finish and should-close handlers. After each page finishes, the page's
 * SetUnityEvent and GetVideoCount scripts run, and the comma-separated video list that comes back
 * is cleaned through GetUrl. MessageReceived matches the message path against several substrings,
 * and Close hides the view and destroys both components.
 */
using UnityEngine;
using UnityEngine.Events;
using BralaDor;
using UnityEngine.UI;

using System.IO.Compression;
using System;


namespace ObvaZa
{
	public class UniWeb_T : MonoBehaviour
	{

		/// <summary>
		/// Assigned as the view's ReferenceRectTransform each time a page starts, so the web view
		/// takes its frame from this RectTransform.
		/// </summary>
		public RectTransform rect;

		UniWebView view;
		string url;
		public UnityAction action;
		public UnityAction PageFinished;
		public UnityAction <UniWebViewMessage> ToAssess;
		public UnityAction<string[]> GetVideoCount;
		public UnityAction<string> VideoEvent;
		public UnityAction<string> BackToNewWeb;
		public UnityAction<string> toLooker;
		public UnityAction<ArticleScoreInfo> TaskMovieEnd;
		public UnityAction<UniWebViewMessage> modelShow;
		public UniWeb_T(string url)
		{
			this.url = url;
		}

		void Awake()
		{

			if (GetComponent<UniWebView>() != null)
			{
				view = GetComponent<UniWebView>();
			}
			else
			{
				CreatWebView();
			}
        }

		void Start()
		{
			// Slides in from the bottom edge over one second, and the action callback runs once
			// that animation completes.
			this.view.Show(true, UniWebViewTransitionEdge.Bottom, 1.0f, () =>
			{
				Debug.LogError("Show");
				if (action != null)
				{
					action();
				}
			});

			this.view.OnPageStarted += (view, str) =>
			{
				Debug.LogError("OnPageStarted");
				// Re-applied on every page start; the view is then shown without animation and the
				// loading indicator stays on until OnPageFinished turns it off.
				view.ReferenceRectTransform = rect;
				view.Show(false, UniWebViewTransitionEdge.None, 0.4f);
				ViewWrapper.LoadingState(true);
			};
			this.view.OnPageFinished += (view, statusCode, url) =>
			{
                ViewWrapper.LoadingState(false);

                view.UpdateFrame();
				// Registers http and https with UniWebView's message system, so navigations to
				// these schemes arrive at MessageReceived as messages.
				view.AddUrlScheme("http");
				view.AddUrlScheme("https");
				Debug.LogError("PageFinished");
				if (PageFinished != null)
				{
					PageFinished();
				}
				view.EvaluateJavaScript("SetUnityEvent()", payload =>
				{
					Debug.LogError("SetUnityEventResultCode : " + payload.resultCode);
					if (payload.resultCode.Equals("0"))
					{
						Debug.LogError("SetVideoEndEvent : Successful");
					}
				});
				view.EvaluateJavaScript("GetVideoCount()",
						 payload =>
						 {
							 Debug.LogError("GetVideoCount : " + payload.resultCode);
							 if (payload.resultCode.Equals("0"))
							 {
								 Debug.LogError("GetVideoCount : " + payload.data);

								 // For data ["a.mp4","b.mp4"] with escaped quotes, the split gives
								 // two items, and GetUrl reduces them to a.mp4 and b.mp4; a comma
								 // inside a URL would also split it.
								 var videoCount = payload.data.Split(',');
								 for (int i = 0; i < videoCount.Length; i++)
								 {
									 videoCount[i] = GetUrl(videoCount[i]);
									 Debug.LogError(i + ".url:" + videoCount[i]);
								 }
								 if (GetVideoCount != null)
								 {
									 GetVideoCount(videoCount);
								 }
							 }
						 });
				// Re-subscribed on every page finish; the previous subscription is removed first so
				// the handler is attached only once.
				view.OnMessageReceived -= MessageReceived;
				view.OnMessageReceived += MessageReceived;
			};
			this.view.OnShouldClose += (view) =>
			{
				Debug.LogError("ShouldClose");
				// Closing is routed to the title bar's back action, and returning true lets the
				// view close.
				ViewWrapper.Title.BackClick();
				return true;
			};
		}

		/// <summary>
		/// Hides the view without animation and destroys this component and the UniWebView
		/// component, leaving the GameObject in place.
		/// </summary>
		public void Close()
		{
            view.CleanCache();
            view.Hide(false, UniWebViewTransitionEdge.None, 0.4f);
            if (view != null)
			{
				Destroy(this);
				Destroy(view);
			}
		}

		/// <summary>
		/// Each check is a separate if, so a path matching several substrings runs every matching
		/// branch in order.
		/// </summary>
		void MessageReceived(UniWebView view, UniWebViewMessage message)
		{
			Debug.LogError("OnMessageReceived:" + message.Path);


			if (message.Path.Contains("videodata=") && TaskMovieEnd != null)
			{
				// Takes the text between the first videodata= and any later videodata= as JSON.
				var tmp_1 = message.Path.Split(new string[] { "videodata=" }, StringSplitOptions.None)[1];
				Debug.LogError("ArticleScoreInfo:" + tmp_1);
				ArticleScoreInfo info = RabbitJson.ConvertJson<ArticleScoreInfo>(tmp_1);
				TaskMovieEnd (info);

			}

			if (message.Path.Contains("/platform/lorelib/article/")&&BackToNewWeb!=null)
			{
				BackToNewWeb(message.Path);
			}

			if (message.Path.Contains("assessgroup"))
			{
				// Steps the view forward before handing the message to ToAssess.
				view.GoForward();
				if (ToAssess != null)
				{
					ToAssess(message);
				}
				Debug.LogError("To assessgroup:" + message);
			}

			if (message.Path.Contains("video="))
			{
				Debug.LogError(message.Path);
				if (VideoEvent != null)
				{
					// VideoEvent receives the path with every video= removed, while the pause uses
					// only the part before the first &; for video=abc.mp4&t=3, VideoEvent gets
					// abc.mp4&t=3 and the page gets pauseVideo("abc.mp4").
					var url = message.Path.Replace("video=", string.Empty);
					VideoEvent(url);

					url = url.Split('&')[0];

					// Backslashes and double quotes are escaped so the URL stays inside the
					// JavaScript string literal.
					var unityJS = string.Format("pauseVideo(\"{0}\")", url.Replace("\\", "\\\\").Replace("\"", "\\\""));
					Debug.LogError("pause request : " + unityJS);
					view.EvaluateJavaScript(unityJS, payload =>
					{
						if (payload.resultCode.Equals("0"))
						{
							Debug.LogError("pauseVideo : " + payload.data);
						}
					});
				}

			}

			if (message.Path.Contains("image="))
			{
				Debug.LogError(message.Path);
				// Takes the third slash-separated segment; a/b/c gives c, and a path with fewer
				// than two slashes throws.
				string imageUrl = message.Path.Split('/')[2];

				TextureModal modal = new TextureModal(imageUrl);
				// The web view is hidden only after the modal is created, and the modal's action
				// shows it again.
				modal.Created(ViewWrapper.curView.rectTransform, () =>
				{
					view.Hide(false, UniWebViewTransitionEdge.None, 0.4f);
					modal.Show();
				});
				modal.SetAction(() =>
				{
					view.Show(false, UniWebViewTransitionEdge.None, 0.4f);
				});
			}

			if (message.Path.Contains("ModelViewer") && toLooker != null)
			{
				toLooker(message.Path);
			}
			if (message.Path.Contains("platform/lorelib/model/") && modelShow != null)
			{
				modelShow(message);
			}


			if (message.Args != null)
			{
				string kind;
				// For the rabbit-hd and rabbit-hdk kinds, the page's openInfoModal is called with
				// a fixed title and message.
				if (message.Args.TryGetValue("kind", out kind) && (kind == "rabbit-hd" || kind == "rabbit-hdk"))
				{
					Debug.LogError(message.Path);
					Debug.LogError("openInfoModal");
					view.EvaluateJavaScript("openInfoModal(\"提示\",\"此类型资源请到PC端作答\")");
				}
			}

		}

		string GetUrl(string str)
		{
			// Removes every backslash and bracket anywhere in the string, then trims double quotes
			// only at the ends.
			return str.Replace("\\", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty).Trim('"');
		}

		void CreatWebView()
		{
			view = gameObject.AddComponent<UniWebView>();
		}
	}
}
