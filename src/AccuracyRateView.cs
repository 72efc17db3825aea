/*
 * A ShareView subclass with one bound RectTransform field; its constructor sets the page title and
 * initialization runs the base view setup first.
 */
using UnityEngine;
using BralaDor;
using RabbitSQLite;
using UnityEngine.UI;
using ObvaZa;

public class AccuracyRateView : ShareView, IAutomationField
{
    [ViewField]
    RectTransform Content;
    public AccuracyRateView(string name) : base(name)
    {
        TitleName = "各班级任务准确率";
      
    }
    protected override void Initialize(GameObject go)
    {
        base.Initialize(go);
        for (int i = 0; i < 5; i++)
        {
          
        }
    }
}
