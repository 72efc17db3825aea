/*
 * Lists the articles attached to one lore point, each as a row with a selection toggle and a
 * button to open it. The level and lore point names come from the local LayerTree table by
 * matching id3 to loreid. For each article returned by Routes, the ArticleItem template is copied.
 * The row's Right button opens the article in a web view, and its Left toggle joins a shared
 * ToggleGroup. selectedArticleID holds the chosen article's ArtID, or 0 after a deselect.
 */
using BralaDor;
using static BralaDor.Config;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace ObvaZa
{
    public class LoreArticleItem : ViewItem, IAutomationField
    {
        [ViewField]
        private Text LevelName;
        [ViewField]
        private Text LorePointName;
        [ViewField]
        private GameObject ArticleItem;
        int loreid;
        public int selectedArticleID;
        public UnityEngine.Events.UnityAction show;
        bool classType;
        bool interactable;
        public LoreArticleItem(int loreid,bool classType = false) {
            this.loreid = loreid;
            this.classType = classType;
        }

        protected override void Initialize(GameObject go) {
            base.Initialize(go);

            SourceSqlDataMger.Instance.Get<LayerTree>(layertree => {
                // Takes the first layer whose id3 equals loreid. name2 becomes the level label and
                // name3 the lore point label.
                var layer = layertree.Where(x => x.id3 == loreid).First();
                LevelName.text = layer.name2;
                LorePointName.text = layer.name3;
            });

            ToggleGroup group = ahp.GetComponent<ToggleGroup>();

            // In class mode, an article assessment query for this lore point sets interactable
            // according to whether any results came back.
            if (classType) {
                Controller.Call<Routes>().GetArticleAssess(loreid, 0, (datas)=> {
                    if (datas != null && datas.Length > 0) {
                        interactable = true;
                    }
                    else
                        interactable = false;
                });
            }

            Controller.Call<Routes>().GetLoreaAticle(loreid, (datas) => {
                foreach (var item in datas) {
                    // Each row is a copy of the ArticleItem template added under this item. Rows
                    // become visible only after they are filled.
                    GameObject Item = rectTransform.AddChild(ArticleItem);
                    Item.FindFree<Text>("ArticleName").text = item.Title;
                    Item.FindFree<Text>("Author").text = "作者：" + item.RealName;
                    Item.FindChild<Button>("Right").onClick.AddListener(() => {
                        MatchArticleInfo minfo = new MatchArticleInfo();
                        minfo.ArtID = item.ArtID;
                        Controller.Call<Page>().ToShowWebView(this, DataModel.CreateDatas(minfo));
                    });

                    Toggle tg = Item.FindChild<Toggle>("Left");
                    tg.group = group;
                    // Because the toggles share the group, switching from one row to another
                    // reports the old row off and the new row on.
                    tg.onValueChanged.AddListener((state) => {
                        if (state) {
                            selectedArticleID = item.ArtID;
                        }
                        else {
                            selectedArticleID = 0;
                        }
                    });
                    Item.SetActive(true);

                    // The name labels are shown only inside the loop, so they stay as the template
                    // left them when there are no articles.
                    LevelName.gameObject.SetActive(true);
                    LorePointName.gameObject.SetActive(true);
                }
            });
        }

        public override void Show() {
            base.Show();
            // The optional show callback runs after the base Show.
            if (show != null) {
                show();
            }
        }
    }
}
