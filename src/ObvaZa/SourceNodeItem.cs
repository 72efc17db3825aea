/*
 * Wraps one leaf node of a source layer list, and its label shows the layer name. Turning its main
 * toggle on adds three things to the shared data model: the parent category's title, this node's
 * title, and a query built from the layer's sid and id. It then opens the source view. A separate
 * selection toggle reports changes through the public action. The parent must be a SourceTypeItem
 * whose toggle is already found, because its label is read when the toggle fires.
 */
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class SourceNodeItem : ViewItem, IAutomationField
    {
        public Image Pay;
        public Image Buy;
        public Image Free;

        public Toggle toggle;
        [ViewField]
        Toggle SelectToggle;
        ViewItem parentItem;

        bool isBuy;

        public UnityAction<bool, Layer> action;
        Layer layer;
        public SourceNodeItem(GameObject Item, ViewItem parentItem, DataModel data)
        {
            ahp = Item;
            this.parentItem = parentItem;
            this.data = data;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            toggle = this.ahp.FindFree<Toggle>("toggle");
            Buy = this.ahp.FindFree<Image>("Buy");

            layer = data.GetData<Layer>();
            isBuy = layer.sid > 0;

            toggle.onValueChanged.AddListener(state =>
            {
                var _parenItem = parentItem as SourceTypeItem;
                var li = new LayerInfo();
                li.Name = _parenItem.toggle.FindChild<Text>("Text").text;
                li.SmallName = toggle.FindChild<Text>("Text").text;

                var si = new SourceInfo();
                si.sid = layer.sid;
                si.tid = layer.id;
                si.select = SelectSourceType.NormalLore;

                data.AddData(li, si);

                Controller.Call<Page>().ToSourceView(this, data);
            });

            toggle.FindChild<Text>(string.Empty).text = layer.name;

            // SelectToggle may be absent from the prefab; when it is, action is never invoked, and
            // Selected and CanLoad cannot be called because they use it directly.
            if (SelectToggle != null)
            {

                SelectToggle.onValueChanged.AddListener(state =>
                {
                    if (action != null)
                    {
                        action(state, layer);
                    }
                });
            }
        }

        /// <summary>
        /// Setting isOn raises onValueChanged only when the toggle was off, so a node that is
        /// already on does not open the source view again.
        /// </summary>
        public void Click()
        {
            toggle.isOn = true;
        }

        public override void Show()
        {
        }

        public void Selected(bool state)
        {
            SelectToggle.isOn = state;
        }

        /// <summary>
        /// In load mode the selection box appears and the navigating toggle is disabled; passing
        /// false hides the box and enables navigation again.
        /// </summary>
        public void CanLoad(bool state)
        {
            SelectToggle.gameObject.SetActive(state);
            toggle.interactable = !state;
        }
    }
}
