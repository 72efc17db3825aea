/*
 * Rebuilds a three-level collapsible outline under the Collapse container each time the view is
 * shown: three chapters, each with three sections, each with three lore points, for 27 leaf items.
 * Each level is created inside its parent's Created callback, so children go into the parent's
 * Items container only after the parent has been created.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;
using UnityEngine.Events;
using RabbitSQLite;

namespace ObvaZa
{
    public class TeachingMaterialView : ShareView, IAutomationField
    {
        [ViewField]
        private Button RegCode;

        [ViewField]
        private Image BookImage;

        [ViewField]
        private RectTransform Collapse;

        public TeachingMaterialView(string name) : base(name){
            TitleName = "教材";
        }

        protected override void Initialize(GameObject go){
            base.Initialize(go);
        }

        protected override void OnShowed(){
            base.OnShowed();

            // Clearing first keeps a repeated showing from stacking a second outline on top of the
            // first.
            UnityUtility.Clear(Collapse, true);

            for (int i = 0; i < 3; i++){
                Chapter item = new Chapter(null);

                item.Created(Collapse, () => {
                    item.Show();

                    for (int j = 0; j < 3; j++){
                        Section item1 = new Section(item, DataModel.CreateDatas());

                        item1.Created(item.Items, () => {
                            item1.Show();

                            for (int k = 0; k < 3; k++){
                                LorePoint item2 = new LorePoint(item1, DataModel.CreateDatas());

                                item2.Created(item1.Items, item2.Show);
                            }
                        });
                    }
                });
            }
        }
    }
}
