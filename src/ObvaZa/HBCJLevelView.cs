/*
 * Course picker screen: two buttons each open HBCJCollapseView with a Layer named after one of the
 * two courses that view recognizes. At initialization the grid's cell size is scaled to the
 * current view width.
 */
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class HBCJLevelView : ScrollView, IAutomationField
    {
        [ViewField]
        private GridLayoutGroup Grid;

        [ViewField]
        private Button Item1;
        [ViewField]
        private Button Item2;

        public HBCJLevelView(string name) : base(name)
        {
            DontCache = true;
            TitleName = "知识目录";
        }

        protected override void Initialize(UnityEngine.GameObject go)
        {
            base.Initialize(go);

            // Ratio of current view width to canvas screen width; e.g. 540 over 1080 gives 0.5 and
            // halves both cell dimensions.
            float width = ViewWrapper.GetCurrentSize().x / ViewWrapper.GetCanvasScreen().x;
            Grid.cellSize *= width;
        }

        protected override void OnShowed()
        {
            base.OnShowed();
            Item1.onClick.AddListener(() =>
            {
                // This name must match a branch of HBCJCollapseView.Show, or that view shows no
                // items.
                var newdata = new Layer()
                {
                    name = "建筑工程技术与安全管理"
                };
                Controller.Call<Page>().ToHBCJCollapseView(this, DataModel.CreateDatas(newdata));
            });
            Item2.onClick.AddListener(() =>
            {
                var newdata = new Layer()
                {
                    name = "建筑工程质量事故分析与处理"
                };
                Controller.Call<Page>().ToHBCJCollapseView(this, DataModel.CreateDatas(newdata));
            });
        }
    }
}
