// Stand-in for the UniWebView plug-in (a native web view over the Unity scene). Nothing is fetched
// or drawn: the view keeps its URL, history and shown state, raises OnPageStarted and
// OnPageFinished (status 200) on the frames after Load, completes EvaluateJavaScript with an empty
// result, and passes on what a caller sends as the page: SendPageMessage("uniwebview://path?k=v")
// reaches OnMessageReceived, parsed as UniWebView parses it.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The side a web view slides in from or out to.</summary>
public enum UniWebViewTransitionEdge
{
	None = 0,
	Top,
	Left,
	Bottom,
	Right
}

/// <summary>The result of a JavaScript evaluation.</summary>
public class UniWebViewNativeResultPayload
{
	public string identifier;
	/// <summary>"0" is success.</summary>
	public string resultCode;
	public string data;
}

/// <summary>A message the page sent by navigating to a URL of a message scheme: "scheme://path?key=value&amp;...".</summary>
public struct UniWebViewMessage
{
	public string RawMessage { get; private set; }
	public string Scheme { get; private set; }
	public string Path { get; private set; }
	public Dictionary<string, string> Args { get; private set; }

	public UniWebViewMessage(string rawMessage) : this()
	{
		RawMessage = rawMessage;
		string[] schemeSplit = rawMessage.Split(new string[] { "://" }, StringSplitOptions.None);
		if (schemeSplit.Length < 2)
		{
			Debug.LogError("Bad url scheme. Can not be parsed to UniWebViewMessage: " + rawMessage);
			return;
		}
		Scheme = schemeSplit[0];
		string pathAndArgs = string.Join(string.Empty, schemeSplit, 1, schemeSplit.Length - 1);
		string[] split = pathAndArgs.Split('?');
		Path = Uri.UnescapeDataString(split[0]).TrimEnd('/');
		Args = new Dictionary<string, string>();
		if (split.Length > 1)
		{
			foreach (string pair in split[1].Split('&'))
			{
				string[] elems = pair.Split('=');
				if (elems.Length > 1)
				{
					string key = Uri.UnescapeDataString(elems[0]);
					string value = Uri.UnescapeDataString(elems[1]);
					Args[key] = Args.ContainsKey(key) ? Args[key] + "," + value : value;
				}
			}
		}
	}
}

/// <summary>A web view component.</summary>
public class UniWebView : MonoBehaviour
{
	public delegate void PageStartedDelegate(UniWebView webView, string url);
	public delegate void PageFinishedDelegate(UniWebView webView, int statusCode, string url);
	public delegate void MessageReceivedDelegate(UniWebView webView, UniWebViewMessage message);
	public delegate bool ShouldCloseDelegate(UniWebView webView);

	public event PageStartedDelegate OnPageStarted;
	public event PageFinishedDelegate OnPageFinished;
	public event MessageReceivedDelegate OnMessageReceived;
	/// <summary>There is no back button: never raised.</summary>
	public event ShouldCloseDelegate OnShouldClose { add { } remove { } }

	/// <summary>The rect the view is laid over.</summary>
	public RectTransform ReferenceRectTransform { get; set; }

	/// <summary>Stand-in: the URL of the page shown, or null before the first Load.</summary>
	public string Url { get { return index < 0 ? null : history[index]; } }

	/// <summary>Stand-in: whether the view is shown.</summary>
	public bool Shown { get; private set; }

	readonly List<string> history = new List<string>();
	int index = -1;
	readonly HashSet<string> schemes = new HashSet<string> { "uniwebview" };
	readonly Queue<Action> nextFrame = new Queue<Action>();
	int loads;

	public void Load(string url, bool skipEncoding = false, string readAccessURL = null)
	{
		history.RemoveRange(index + 1, history.Count - index - 1);
		history.Add(url);
		index = history.Count - 1;
		LoadPage(url);
	}

	public void GoForward()
	{
		if (index < history.Count - 1)
		{
			index++;
			LoadPage(history[index]);
		}
	}

	/// <summary>Stops loading: page events not raised yet are dropped.</summary>
	public void Stop()
	{
		loads++;
	}

	public bool Show(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f, Action completionHandler = null)
	{
		Shown = true;
		if (completionHandler != null)
		{
			nextFrame.Enqueue(completionHandler);
		}
		return true;
	}

	public bool Hide(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f, Action completionHandler = null)
	{
		Shown = false;
		if (completionHandler != null)
		{
			nextFrame.Enqueue(completionHandler);
		}
		return true;
	}

	/// <summary>Navigations to URLs of this scheme become messages.</summary>
	public void AddUrlScheme(string scheme)
	{
		schemes.Add(scheme);
	}

	/// <summary>There is no script engine: the evaluation completes on the next frame with success and empty data.</summary>
	public void EvaluateJavaScript(string jsString, Action<UniWebViewNativeResultPayload> completionHandler = null)
	{
		if (completionHandler != null)
		{
			nextFrame.Enqueue(() => completionHandler(new UniWebViewNativeResultPayload { identifier = Guid.NewGuid().ToString(), resultCode = "0", data = string.Empty }));
		}
	}

	/// <summary>Nothing is fetched, so headers have no receiver.</summary>
	public void SetHeaderField(string key, string value) { }

	public void SetSpinnerText(string text) { }

	public void SetShowSpinnerWhileLoading(bool flag) { }

	/// <summary>Nothing is drawn, so the frame needs no update.</summary>
	public void UpdateFrame() { }

	/// <summary>Nothing is cached.</summary>
	public void CleanCache() { }

	/// <summary>Nothing is fetched, so cookies have no receiver.</summary>
	public static void SetCookie(string url, string cookie, bool skipEncoding = false) { }

	public static void ClearCookies() { }

	public static void ClearHttpAuthUsernamePassword(string host, string realm) { }

	/// <summary>Stand-in for the page navigating to <paramref name="url"/>: a URL of a message scheme
	/// ("uniwebview" and those added) reaches OnMessageReceived; any other is loaded as a page.</summary>
	public void SendPageMessage(string url)
	{
		UniWebViewMessage message = new UniWebViewMessage(url);
		if (message.Scheme != null && schemes.Contains(message.Scheme))
		{
			if (OnMessageReceived != null)
			{
				OnMessageReceived(this, message);
			}
		}
		else
		{
			Load(url);
		}
	}

	/// <summary>Raises the page events on the next two frames, unless a later Load or Stop supersedes this one.</summary>
	void LoadPage(string url)
	{
		int load = ++loads;
		nextFrame.Enqueue(() =>
		{
			if (load != loads)
			{
				return;
			}
			if (OnPageStarted != null)
			{
				OnPageStarted(this, url);
			}
			nextFrame.Enqueue(() =>
			{
				if (load == loads && OnPageFinished != null)
				{
					OnPageFinished(this, 200, url);
				}
			});
		});
	}

	void Update()
	{
		for (int count = nextFrame.Count; count > 0; count--)
		{
			nextFrame.Dequeue()();
		}
	}
}
