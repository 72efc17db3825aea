/*
 * Displays one chapter as an expandable row and is the only level here built without a parent
 * item. Show reads the ChapterInfo from its data, writes the name and page, creates an
 * OwnedSection row under Items for each section, and then picks the marks from the section count.
 * The toggle listener set up in Initialize swaps BlueMarkAdd and GrayMarkSub, but only after
 * MarkCrl has hidden GrayMarkAdd.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvaZa
{
    public class OwnedChapter : ViewItem, IAutomationField
    {
        Toggle toggle;
        RectTransform Items;

        public OwnedChapter(DataModel data)
        {
            this.data = data;
        }
        [ViewField]
        Text TitleTxt, PageTxt;

        [ViewField]
        Image BlueMarkAdd, GrayMarkAdd, GrayMarkSub;

        ChapterInfo Info;

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            toggle = UnityUtility.FindFree<Toggle>(ahp, "toggle");
            Items = UnityUtility.FindFree<RectTransform>(ahp, "Items");
            // The group comes from the component on the row's parent transform, so sibling rows
            // share it and only one stays checked; if the parent has none, the toggle is left
            // ungrouped.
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
            Info = data.GetData<ChapterInfo>();
            TitleTxt.text = Info.ChapterName;
            PageTxt.text = Info.Page.ToString();
            for (int i = 0; i < Info.Sections.Count; i++)
            {
                var section = new OwnedSection(this, DataModel.CreateDatas(Info.Sections[i]));
                section.Created(Items, section.Show);
            }

            // This runs after the child loop; a chapter with zero sections shows only GrayMarkAdd,
            // and its toggle then changes no marks.
            MarkCrl(Info.Sections.Count);

        }

        void MarkCrl(int SectionCount)
        {
            if (SectionCount > 0)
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
