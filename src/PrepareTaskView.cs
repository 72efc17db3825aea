/*
 * Preview-task view: Initialize gives NavTags a no-op handler through ForeachChange and sets the
 * Title text to a fixed task-type label.
 */
using UnityEngine.UI;
using BralaDor;
using ObvaZa;
using UnityEngine;
using UnityEngine.Events;

public class PrepareTaskView:ShareView, IAutomationField
{
    [ViewField] NavTags NavTags;
    [ViewField] Text Title;
    [ViewField] RectTransform Content;

    public PrepareTaskView(string name) : base(name)
    {
        TitleName = "预习任务";
    }

    protected override void Initialize(GameObject go)
    {
        base.Initialize(go);

        NavTags.ForeachChange((item)=>{ },true);

        Title.text = "任务类型：预习任务";
    }
}
