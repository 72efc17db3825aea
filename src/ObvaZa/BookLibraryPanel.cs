/*
 * Shows a modal panel with a fixed title and refills its body with three new BookSmallInfoItem
 * entries each time the owning view is shown.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace ObvaZa
{
    public class BookLibraryPanel : ViewPanel
    {
        [ViewField]
        new RectTransform ModalBody;

        [ViewTreeField]
        Text ModalTitle_Text;

        protected ShareView ParentView;

        [ViewTreeField("ModalTitle")]
        Button Change;

        [ViewTreeField("ModalFooter")]
        Button More;
        public BookLibraryPanel(ShareView parentView, DataModel data)
        {
            ParentView = parentView;
            this.data = data;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            ModalTitle_Text.text = "测试名称";
            // Data loads on every show of the parent view, not here, so the body is rebuilt each
            // time.
            ParentView.onShowed += (a) =>
            {
                InitializeData();
            };
        }

        protected override void InitializeData()
        {
            // Clearing first keeps repeated shows at three items instead of adding more.
            UnityUtility.Clear(ModalBody);
            for (int i = 0; i < 3; i++)
            {
                BookSmallInfoItem item = new BookSmallInfoItem();
                item.Created(ModalBody, item.Show);
            }
        }
    }
}
