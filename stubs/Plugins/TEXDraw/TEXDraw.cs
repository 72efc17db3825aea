// Stand-in for the TEXDraw plug-in (a UI graphic that renders TeX formulas, and TEXLink, which makes
// its \link{...} parts clickable). Nothing is rendered: TEXDraw keeps its text.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>A graphic showing TeX-formatted text.</summary>
public class TEXDraw : MaskableGraphic
{
	[SerializeField] string m_Text = string.Empty;

	public string text
	{
		get { return m_Text; }
		set { m_Text = value; }
	}
}

/// <summary>Makes the links of the TEXDraw on the same object clickable.</summary>
[RequireComponent(typeof(TEXDraw))]
public class TEXLink : MonoBehaviour
{
	[Serializable]
	public class LinkClickEvent : UnityEvent<string> { }

	/// <summary>Raised with the key of the clicked link.</summary>
	public LinkClickEvent onClick = new LinkClickEvent();
}
