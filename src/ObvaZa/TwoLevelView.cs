/*
 * Shows one course's second-level entries as a grid of image buttons. Initialize scales the grid
 * cells to the screen and reads the course tree node and an asset bundle from the view data. It
 * then loads all LayerTree rows, keeps those sharing the course's id0 and builds a tree from them.
 * Each child of the tree's first root becomes a cell that opens the source collapse page for that
 * entry.
 */
using UnityEngine;
using BralaDor;
using UnityEngine.UI;
using System.Linq;
using System;
using RabbitSQLite;
using UnityEngine.Events;

namespace ObvaZa
{
    public class TwoLevelView : ScrollView, IAutomationField
    {
        [ViewField]
        private GridLayoutGroup Grid;
        [ViewField]
        Text CourseLabel;

        private GameObject Item;

        NormalData normal;


        public TwoLevelView(string name) : base(name){
            DontCache = true;
            NoTitle = true;
        }

        protected override void Initialize(GameObject go){
            base.Initialize(go);

            // Example: a current width of 1080 over a canvas width of 720 gives 1.5, turning
            // 200x100 cells into 300x150.
            var scale = ViewWrapper.GetCurrentSize().x / ViewWrapper.GetCanvasScreen().x;

            Grid.cellSize *= scale;

            // The first grid child is kept hidden and used as the template for every cell.
            Item = Grid.transform.GetChild(0).gameObject;
            Item.SetActive(false);

            normal = data.GetData<NormalData>();
            LayerTree total = data.GetData<LayerTree>();

            TitleName = total.name0;
            CourseLabel.text = TitleName;

            SourceSqlDataMger.Instance.Get<LayerTree>(tree=> {
                var trees = tree.Where(x => x.id0 == total.id0).ToArray();
                var totals = Layer.SqlDataToTreeData_Three(trees);

                if (totals.lst.Count > 0){
                    var sps = normal.ab.LoadAllAssets<Sprite>();
                    foreach (Layer item in totals.lst[0].lst){
                        var obj = UnityUtility.AddChild(Grid.transform, Item);

                        var sprite = SelectSprite(item);
                        if (sprite != null){
                            obj.FindChild<Image>(string.Empty).sprite = sprite;
                        }else{
                            // With no name-based sprite, a numbered one is picked. With 5 sprites,
                            // Random.value 0.1 gives 0.5, which is clamped to 1 and loads "1";
                            // 0.99 gives 4.95, which is truncated to "4".
                            var index = sps.Length * UnityEngine.Random.value;
                            index = Mathf.Clamp(index, 1f, (float)sps.Length);
                            Debug.Log(index);
                            obj.FindChild<Image>(string.Empty).sprite = normal.ab.LoadAsset<Sprite>(((int)index).ToString());
                        }
                        obj.FindChild<Text>(string.Empty).text = item.name;
                        obj.SetActive(true);

                        obj.GetComponent<Button>().onClick.AddListener(() => {
                            Controller.Call<Page>().ToSourceCollapse(this, DataModel.CreateDatas(item));
                        });
                    }
                }else{
                    ModalUtility.NormalModal("此部分课程暂时没有权限查看。");
                }
            });
        }

        Sprite SelectSprite(Layer layer){
            // The first character of the entry name is used as the sprite asset name, so the name
            // must not be empty.
            var firstKey = layer.name.Substring(0, 1);
            return normal.ab.LoadAsset<Sprite>(firstKey);
        }

        protected override void OnShowed(){
            base.OnShowed();
        }
    }
}
