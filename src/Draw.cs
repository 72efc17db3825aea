/*
 * Holds a TEXDraw markup string and its parent view. The constructor only stores them, and
 * Initialize writes the string into the TEXDraw component of the created object.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Draw : ViewItem
{
    private string content;
    private View parent;
    public Draw(string content, View parent)
    {
        this.content = content;
        this.parent = parent;
    }

    protected override void Initialize(GameObject go)
    {
        base.Initialize(go);
        this.rectTransform.GetComponent<TEXDraw>().text = content;
    }

    public override void Show()
    {
        base.Show();
        RabbitScrollRect rect = this.parent.rectTransform.GetComponent<RabbitScrollRect>();
        TEXLink draw = this.rectTransform.GetComponent<TEXLink>();
    }

}
