/*
 * Displays one lore point row and sits between OwnedSection above and OwnedBigPoint below. Show
 * fills the title and page from the LorePointInfo in its data, creates one OwnedBigPoint under
 * Items per entry, and then calls MarkCrl with that count. The toggle listener added in Initialize
 * uses GrayMarkAdd's visibility as its guard: it swaps BlueMarkAdd and GrayMarkSub only for rows
 * that have children.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvaZa
{
    public class OwnedLorePoint : ViewItem, IAutomationField
    {
        Toggle toggle;

        ViewItem parentItem;
        RectTransform Items;

        public OwnedLorePoint(ViewItem parentItem, DataModel data)
        {
            this.data = data;
            this.parentItem = parentItem;
        }
        [ViewField]
        Text TitleTxt, PageTxt;

        [ViewField]
        Image BlueMarkAdd, GrayMarkAdd, GrayMarkSub;

        LorePointInfo Info;

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            toggle = UnityUtility.FindFree<Toggle>(ahp, "toggle");
            Items = UnityUtility.FindFree<RectTransform>(ahp, "Items");
            toggle.group = ahp.transform.parent.GetComponent<ToggleGroup>();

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
            Info = data.GetData<LorePointInfo>();
            TitleTxt.text = Info.LorePointName;
            PageTxt.text = Info.Page.ToString();
            // Each big point gets its own DataModel wrapper and is placed under Items, with its
            // Show passed as the callback for Created.
            for (int i = 0; i < Info.BigPoints.Count; i++)
            {
                var bigPoint = new OwnedBigPoint(this, DataModel.CreateDatas(Info.BigPoints[i]));
                bigPoint.Created(Items, bigPoint.Show);
            }

            MarkCrl(Info.BigPoints.Count);
        }

        /// <summary>
        /// For example, 2 big points give BlueMarkAdd on and both gray marks off; 0 gives
        /// GrayMarkAdd on, so the row shows no expand swap.
        /// </summary>
        void MarkCrl(int BigPointCount)
        {
            if (BigPointCount > 0)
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
