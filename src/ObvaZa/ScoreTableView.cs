/*
 * Share view that builds a striped Table inside the scroll rect's content each time it is shown,
 * and shows the table once its creation callback fires.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{
    /// <summary>
    /// 测试任务总表
    /// </summary>
    public class ScoreTableView : ShareView, IAutomationField
    {
        [ViewField] private RectTransform Nav;

        [ViewField] private RabbitScrollRect TableScroll;

        public ScoreTableView(string name) : base(name)
        {
            this.TitleName = "???";
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
        }

        protected override void OnShowed()
        {
            base.OnShowed();
            // A new table is created on every OnShowed, not once in Initialize.
            Table table = new Table("Table");
            table.style = TableStyle.striped;
            int maxWidth = 25;
            int maxLine = 6;
            table.Created(TableScroll.content, delegate ()
            {
                table.Show();
            });
        }
    }
}
