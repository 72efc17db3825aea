/*
 * Wraps a web view component that loads a URL. Initialize takes the SuperWebView and UniWebView
 * components and gives the wrapper the parent rect. Show loads the URL and attaches action and
 * pageFinished to the wrapper's events, and ShowWeb and HideWeb toggle the native view.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.Events;

namespace ObvaZa;

public class UniWebItem : ViewItem
{
	public UnityAction action;

	public UnityAction pageFinished;

	private SuperWebView web_T;

	private UniWebView web;

	private string url;

	private RectTransform parent;

	public RectTransform itemRect;

	public UniWebItem(string url, RectTransform parent)
	{
		this.url = url;
		this.parent = parent;
	}

	protected override void Initialize(GameObject go)
	{
		base.Initialize(go);
		web_T = ahp.GetComponent<SuperWebView>();
		web = ahp.GetComponent<UniWebView>();
		itemRect = ahp.transform.GetComponent<RectTransform>();
		// The wrapper gets the parent rect as its layout area.
		web_T.rect = parent;
	}

	public override void Show()
	{
		base.Show();
		web.Load(url);
		if (action != null)
		{
			// This uses +=, so each call to Show adds the handlers again.
			web_T.action += action;
		}
		if (pageFinished != null)
		{
			web_T.PageFinished += pageFinished;
		}
	}

	public void ShowWeb()
	{
		web.Show();
	}

	public void HideWeb()
	{
		web.Hide();
	}

	public void ChangePanelSize(float vh, float vw, float hh, float hw)
	{
	}

	public void UpdateWebSize()
	{
	}

	public void ForceUpdateFrame()
	{
	}
}
