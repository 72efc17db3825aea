/*
 * Turns a toggle inside a section into navigation: on each value change it stores into the shared
 * data model a LayerInfo built from the section's toggle label and its own toggle label, plus a
 * SourceInfo marked as a normal lore with tid 0. It then opens the source view through the Page
 * controller.
 */
using BralaDor;
using RabbitSQLite;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


namespace ObvaZa
{
    public class LorePoint : ViewItem,IAutomationField
    {
        public Toggle toggle;
        ViewItem parentItem;
        public LorePoint(ViewItem parentItem, DataModel data)
        {
            this.parentItem = parentItem;
            this.data = data;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            toggle = UnityUtility.FindFree<Toggle>(this.gameObject, "toggle");
            // The listener runs on every change, when the toggle turns off as well as on.
            toggle.onValueChanged.AddListener((bool state)=> 
            {
                // parentItem must be a Section; otherwise the as-cast yields null and reading
                // p.toggle throws.
                Section p = parentItem as Section;
				LayerInfo layer = new LayerInfo ();
				layer.Name = UnityUtility.FindChild<Text> (p.toggle,"Text").text;
				layer.SmallName = UnityUtility.FindChild<Text> (toggle, "Text").text;
				SourceInfo source = new SourceInfo ();
				source.tid = 0;
				source.select = SelectSourceType.NormalLore;
				this.data.AddData (new SQLObject[] {layer, source});

                Controller.Call<Page>().ToSourceView(this, data);
            });

        }

        public override void Show()
        {
            base.Show();

        }
    }
}
