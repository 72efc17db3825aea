/*
 * Displays one big point as an expandable row. Show reads the BigPointInfo held in its data, fills
 * the title and page text, builds one OwnedSmallPoint row per small point under the Items
 * container, and then sets the add/remove marks from that child count. Initialize runs the toggle
 * wiring; its listener reads the GrayMarkAdd state that MarkCrl sets in Show, so the mark swap
 * depends on Show having run.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvaZa
{
    public class OwnedBigPoint : ViewItem, IAutomationField
    {
        Toggle toggle;

        ViewItem parentItem;
        RectTransform Items;

        public OwnedBigPoint(ViewItem parentItem, DataModel data)
        {
            this.data = data;
            this.parentItem = parentItem;
        }
        [ViewField]
        Text TitleTxt, PageTxt;
        [ViewField]
        Image BlueMarkAdd, GrayMarkAdd, GrayMarkSub;

        BigPointInfo Info;

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            toggle = UnityUtility.FindFree<Toggle>(ahp, "toggle");
            Items = UnityUtility.FindFree<RectTransform>(ahp, "Items");
            toggle.group = ahp.transform.parent.GetComponent<ToggleGroup>();

            // When GrayMarkAdd is active (no small points), toggling leaves the marks alone;
            // otherwise turning on hides BlueMarkAdd and shows GrayMarkSub, and turning off
            // reverses that.
            toggle.onValueChanged.AddListener(click =>
            {
                if (!GrayMarkAdd.gameObject.activeSelf)
                {
                    BlueMarkAdd.gameObject.SetActive(click ? false : true);
                    GrayMarkSub.gameObject.SetActive(click ? true : false);
                }
            });
        }

        public override void Show()
        {
            base.Show();
            Info = data.GetData<BigPointInfo>();
            TitleTxt.text = Info.BigPointName;
            PageTxt.text = Info.Page.ToString();
            for (int i = 0; i < Info.SmallPoints.Count; i++)
            {
                var smallPoint = new OwnedSmallPoint(this, DataModel.CreateDatas(Info.SmallPoints[i]));
                smallPoint.Created(Items, smallPoint.Show);
            }

            MarkCrl(Info.SmallPoints.Count);

        }

        /// <summary>
        /// With a count of 3, BlueMarkAdd alone is visible; with 0, GrayMarkAdd alone is visible,
        /// which turns off the listener's swap.
        /// </summary>
        void MarkCrl(int SmallPointCount)
        {
            if (SmallPointCount > 0)
            {
                BlueMarkAdd.gameObject.SetActive(true);
                GrayMarkAdd.gameObject.SetActive(false);
                GrayMarkSub.gameObject.SetActive(false);
            }
            else
            {
                BlueMarkAdd.gameObject.SetActive(false);
                GrayMarkAdd.gameObject.SetActive(true);
                GrayMarkSub.gameObject.SetActive(false);
            }
        }
    }
}
