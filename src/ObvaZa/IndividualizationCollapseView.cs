/*
 * Builds a two-level list for the level info read from the view's data: chapters, each with its
 * knowledge points. Initialize stores the info and two templates, then starts loading: the first
 * child of Content is the chapter template, and the first child of its Items container is the node
 * template. Each chapter from GetIndividualizationChapter gets a chapter clone. CreateChildItems
 * then requests that chapter's points and fills the clone's Items container with node clones. Both
 * requests answer through callbacks, so rows appear as data arrives.
 */
namespace ObvaZa
{
    using UnityEngine;
    using UnityEngine.UI;
    using BralaDor;
    using RabbitSQLite;
    using UnityEngine.Events;

    public class IndividualizationCollapseView : ScrollView, IAutomationField
    {
        public IndividualizationCollapseView(string name) : base(name)
        {
            DontCache = true;
            TitleName = "知识目录";
        }

        [ViewField]
        private RectTransform Content;
        [ViewField]
        private RectTransform ParentItem;

        IndiviLevelInfo info;


        GameObject typeItem;
        GameObject nodeItem;



        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            info = data.GetData<IndiviLevelInfo>();

            // Both templates must be captured before LoadNormalData runs, since both callbacks
            // clone them.
            typeItem = Content.GetChild(0).gameObject;
            nodeItem = typeItem.FindChild<RectTransform>("Items").GetChild(0).gameObject;

            LoadNormalData();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            Controller.Call<Routes>().GetIndividualizationChapter(info.ID, (datas) =>
            {
                // An empty chapter list still adds one bare chapter clone, with no SourceTypeItem
                // and no lore request, as a placeholder row.
                if (datas.Length == 0)
                {
                    GameObject obj = RabbitUtility.AddChild(Content, typeItem);
                    obj.SetActive(true);
                }
                else
                {
                    // Inside the callback, data is the chapter record, which hides the view's data
                    // field.
                    foreach (var data in datas)
                    {
                        GameObject obj = RabbitUtility.AddChild(Content, typeItem);
                        obj.SetActive(true);

                        Layer c = new Layer();
                        c.name = data.ChapterName;

                        var item = new SourceTypeItem(obj, DataModel.CreateDatas(c));
                        item.Created(Content, item.Show);

                        Transform items = obj.FindChild<RectTransform>("Items");
                        // The clone carries copies of the node template; emptying them leaves only
                        // the nodes CreateChildItems adds, while nodeItem still refers to the
                        // original template.
                        items.ClearImmediate(true);
                        CreateChildItems(data.Zid, item, items);
                    }
                }
            });
        }

        /// <summary>
        /// Called once per chapter; each call issues its own lore request keyed by the chapter's
        /// Zid, and every node created holds the chapter's item.
        /// </summary>
        private void CreateChildItems(int zid, ViewItem item, Transform parent)
        {
            Controller.Call<Routes>().GetIndividualizationLore(zid, (datas) =>
            {
                if (datas.Length == 0)
                {
                    GameObject obj = parent.AddChild(nodeItem);
                    obj.SetActive(true);
                }
                else
                {
                    foreach (var data in datas)
                    {
                        GameObject obj = parent.AddChild(nodeItem);
                        obj.SetActive(true);

                        Layer c = new Layer();
                        c.id = data.LoreID;
                        c.name = data.name;
                        // Each node layer carries the current user's Sid along with the lore id
                        // and name.
                        c.sid = UserMger.Ins.User.Sid;
                        var node = new SourceNodeItem(obj, item, DataModel.CreateDatas(c));
                        node.Created(parent, node.Show);
                    }
                }
            });
        }


        public override void Show()
        {
            base.Show();
        }
    }

}
