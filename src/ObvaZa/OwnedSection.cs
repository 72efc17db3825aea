/*
 * Displays one section row. It is created by OwnedChapter, and it creates an OwnedLorePoint for
 * each lore point in its SectionInfo. Initialize finds the toggle and the Items container and
 * hooks the toggle into the parent's ToggleGroup. Show sets the name and page, adds the children,
 * and then selects the marks through MarkCrl. The listener toggles between BlueMarkAdd and
 * GrayMarkSub only while GrayMarkAdd is hidden.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvaZa
{
    public class OwnedSection : ViewItem, IAutomationField
    {
        Toggle toggle;
        RectTransform Items;

        ViewItem parentItem;
        public OwnedSection(ViewItem parentItem, DataModel data)
        {
            this.data = data;
            this.parentItem = parentItem;
        }
        [ViewField]
        Text TitleTxt, PageTxt;

        [ViewField]
        Image BlueMarkAdd, GrayMarkAdd, GrayMarkSub;

        SectionInfo Info;

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            toggle = UnityUtility.FindFree<Toggle>(ahp, "toggle");
            Items = UnityUtility.FindFree<RectTransform>(ahp, "Items");
            toggle.group = ahp.transform.parent.GetComponent<ToggleGroup>();

            // The guard relies on MarkCrl: GrayMarkAdd is visible exactly when the section has no
            // lore points.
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
            Info = data.GetData<SectionInfo>();
            TitleTxt.text = Info.SectionName;
            PageTxt.text = Info.Page.ToString();

            for (int i = 0; i < Info.LorePoints.Count; i++)
            {
                var lorePoint = new OwnedLorePoint(this, DataModel.CreateDatas(Info.LorePoints[i]));
                lorePoint.Created(Items, lorePoint.Show);
            }
            // Placed after the loop so the marks reflect the count just built; for example, 4 lore
            // points show BlueMarkAdd and 0 show GrayMarkAdd.
            MarkCrl(Info.LorePoints.Count);

        }

        void MarkCrl(int LorePointCount)
        {
            if (LorePointCount > 0)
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
