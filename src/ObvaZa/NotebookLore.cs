/*
 * Lists the second-level entries of the Layer tree in the view's data as buttons, cloned from the
 * LoreItem template. Each button builds a LayerInfo and a SourceInfo and opens the source view
 * through Page.ToSourceView. The template is destroyed after cloning.
 */
using UnityEngine;
using BralaDor;
using RabbitSQLite;
using UnityEngine.UI;

namespace ObvaZa
{
    /// <summary>
    /// 笔记本二级菜单
    /// </summary>
    public class NotebookLore : ScrollView, IAutomationField
    {
        [ViewField]
        private GameObject LoreItem;
        public NotebookLore(string name) : base(name)
        {
            TitleName = "笔记本";
            DontCache = true;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            var layerData = data.GetData<Layer>();
            // Only grandchildren of the root become buttons; first-level names are used only as
            // LayerInfo.Name. For example, two children with three entries each give six buttons.
            foreach (Layer layerItem1 in layerData.lst)
            {
                foreach (Layer layerItem2 in layerItem1.lst)
                {
                    GameObject go1 = UnityUtility.AddChild(scroll.content, LoreItem);
                    go1.SetActive(true);
                    go1.FindChild<Text>(string.Empty).text = layerItem2.name;
                    // Each foreach iteration has its own loop variables in C# 5 and later, so
                    // every button keeps its own pair of layers.
                    go1.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        LayerInfo layerInfo = new LayerInfo();
                        layerInfo.Name = layerItem1.name;
                        layerInfo.SmallName =layerItem2.name;
                        SourceInfo sourceinfo = new SourceInfo();
                        sourceinfo.tid = layerItem2.id;
                        sourceinfo.sid = layerItem2.sid;
                        // The id and sid of the clicked entry, together with NormalLore, tell the
                        // source view what to load.
                        sourceinfo.select = SelectSourceType.NormalLore;
                        Controller.Call<Page>().ToSourceView(this, DataModel.CreateDatas(layerInfo, sourceinfo));
                    });
                }
            }
            // The template is removed after cloning so it does not remain in the list. It is
            // destroyed even when no buttons were made.
            Object.DestroyImmediate(LoreItem);
        }

      

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
        }
    }
}
