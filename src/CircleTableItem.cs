/*
 * Test item that, after base binding, writes sample rich text into main and fills SideImage to
 * 0.66 and InImage to 0.33.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;

public class CircleTableItem : ViewItem, IAutomationField
{
    [ViewField]
    Text main;
    [ViewField]
    Image SideImage, InImage;

    public CircleTableItem()
    {

    }
    protected override void Initialize(GameObject go)
    {
        base.Initialize(go);
        main.text = "这是一个测试CircleTableItem的<color=red>对象</color>";
        SideImage.fillAmount = 0.66f;
        InImage.fillAmount = 0.33f;
    }
}
