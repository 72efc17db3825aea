/*
 * Wraps one category row in a source list. Its toggle joins the parent's ToggleGroup and shows the
 * layer name. On change it swaps its normal color and fires action once. Its optional select-all
 * toggle passes its state to every SourceNodeItem in nodes.
 */
using System.Collections.Generic;
using BralaDor;
using ObvaZa;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SourceTypeItem : ViewItem, IAutomationField
{
    [ViewField]
    Toggle SelectToggle;
    public int id;
    public Toggle toggle;
    public RectTransform Items;
    public UnityAction action;
    public UnityAction<bool> select;
    bool isChanged;
    public List<SourceNodeItem> nodes = new List<SourceNodeItem>();
    public SourceTypeItem(GameObject Item, DataModel data)
    {
        ahp = Item;
        this.data = data;
    }
    protected override void Initialize(GameObject go)
    {
        base.Initialize(go);//notice,very important

        toggle = ahp.FindFree<Toggle>("toggle");
        Items = ahp.FindFree<RectTransform>("Items");
        // Sharing the parent's ToggleGroup lets at most one category toggle be on at a time.
        toggle.group = ahp.transform.parent.GetComponent<ToggleGroup>();

        var Layer = data.GetData<Layer>();

        toggle.FindChild<Text>(string.Empty).text = Layer.name;

        toggle.onValueChanged.AddListener(OnValueChanged);

        if (SelectToggle != null)
        {

            SelectToggle.onValueChanged.AddListener(state =>
            {
                foreach (var item in nodes)
                {
                    item.Selected(state);
                }
            });
        }
    }
    /// <summary>
    /// Unlike SourceNodeItem.CanLoad, this leaves the main toggle interactable, and it requires
    /// SelectToggle to exist.
    /// </summary>
    public void CanLoad(bool state)
    {
        SelectToggle.gameObject.SetActive(state);
    }
    private void OnValueChanged(bool state)
    {
        var color = toggle.colors;
        // When on, the normal color takes the highlighted color, so the chosen row stays marked;
        // when off, it returns to white.
        color.normalColor = state ? toggle.colors.highlightedColor : Color.white;
        toggle.colors = color;

        // isChanged is never reset, so action runs only on the first change, whether on or off.
        if (!isChanged)
        {
            isChanged = true;
            if (action != null)
                action();
        }
    }
    public override void Show()
    {

    }
}
