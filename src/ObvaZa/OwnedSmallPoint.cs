/*
 * Displays a leaf small point row with no child items or marks. Initialize reads the
 * SmallPointInfo that Show later uses for its title and page, so Show needs Initialize to run
 * first. The first change of the toggle sends the info to OwnedBookView.WordPanelAction.
 */
using BralaDor;
using UnityEngine.UI;
using UnityEngine;

namespace ObvaZa
{
    public class OwnedSmallPoint : ViewItem, IAutomationField
    {
        Toggle toggle;

        ViewItem parentItem;

        public OwnedSmallPoint(ViewItem parentItem, DataModel data)
        {
            this.data = data;
            this.parentItem = parentItem;
        }
        [ViewField]
        Text TitleTxt, PageTxt;

        SmallPointInfo Info;
        bool isUpdate;

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            toggle = UnityUtility.FindFree<Toggle>(ahp, "toggle");
            toggle.group = ahp.transform.parent.GetComponent<ToggleGroup>();
            // The data is read here rather than in Show, so that the listener and Show share the
            // same Info instance.
            Info = data.GetData<SmallPointInfo>();
            //去除word面板的内容
            Info.WordPanel = string.Format("我是第{0}个知识点", Random.Range(10, 100));//测试
            #region Toggle状态切换
            toggle.onValueChanged.AddListener(state =>
            {
                // isUpdate makes the panel action fire only on the first value change, whether on
                // or off; later changes do nothing.
                if (!isUpdate)
                {
                    OwnedBookView.WordPanelAction(DataModel.CreateDatas(Info));
                    isUpdate=true;
                }
            });
            #endregion
        }

        public override void Show()
        {
            base.Show();
            TitleTxt.text = Info.SmallPointName;
            PageTxt.text = Info.Page.ToString();
        }
    }
}
