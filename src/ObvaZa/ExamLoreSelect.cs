/*
 * Lets the user pick lores of the current course from a tree. The course is the top node with its
 * chapters under it, and a checkbox list on the right shows the lores of whichever chapter was
 * last toggled. Ticks are written straight into the ArtExamInfo taken from data, and Next passes
 * its loreList to action and goes back. Local courses load chapters and lores with two chained
 * requests; web courses load one flat menu that InfoToLayer groups by chapter.
 */
using BralaDor;
using RabbitSQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa {
    public class ExamLoreSelect : ScrollView, IAutomationField {
        [ViewField]
        private RectTransform Collapse;

        [ViewField]
        private RabbitScrollRect LeftPanel;

        [ViewField]
        private RabbitScrollRect RightPanel;

        [ViewField]
        private Button Next;

        private Collapse collItem1;
        private GameObject childItem;
        private RectTransform checkItem;
        private RectTransform Items;

        public UnityAction<List<LoreMenuInfo>> action;

        private ArtExamInfo info;

        private List<LoreMenuInfo> menuList = new List<LoreMenuInfo>();

        public ExamLoreSelect(string name) : base(name) {
            DontCache = true;
            TitleName = string.Empty;
        }
        protected override void Initialize(GameObject go) {
            base.Initialize(go);
            info = data.GetData<ArtExamInfo>();

            // The scene holds template objects: a course node, a chapter node under it and a
            // checkbox. They are kept as prototypes for cloning and hidden.
            collItem1 = Collapse.FindChild<Collapse>("Item");
            childItem = collItem1.FindChild<RectTransform>("Items").GetChild(0).gameObject;
            collItem1.gameObject.SetActive(false);

            checkItem = RightPanel.content.FindChild<RectTransform>("CheckBox");
            checkItem.gameObject.SetActive(false);

            Next.onClick.AddListener(nextClick);
        }

        private void nextClick() {
            if (action != null) {
                action(info.loreList);
            }
            ViewWrapper.Title.BackClick();
        }

        protected override void OnShowed() {
            base.OnShowed();
            // Clones the course node template under Collapse; its chapter list is filled once the
            // requests return.
            Collapse coll1 = Collapse.AddChild<Collapse>(collItem1.gameObject);
            coll1.gameObject.SetActive(true);
            coll1.FindChild<Text>("toggle/Text").text = info.courseName;
            Items = coll1.FindChild<RectTransform>("Items");
            Items.GetChild(0).gameObject.SetActive(false);  //container里加载的第一个是预设体展示实体，要关掉

            if (info.libType == 0) {
                // Lores are requested only after chapters arrive, so both sets are in hand when
                // the nodes are built.
                Controller.Call<Routes>().GetChapter(info.courseID, (chapters) => {
                    Controller.Call<Routes>().GetCourseLore(info.courseID, (lores) => {
                        foreach (var item in chapters) {
                            Collapse coll2 = Items.AddChild<Collapse>(childItem);
                            coll2.gameObject.SetActive(true);
                            coll2.FindChild<Text>("toggle/Text").text = item.Name;
                            // Reacts to any change of the chapter toggle, on or off, by replacing
                            // the right panel with that chapter's lores.
                            coll2.FindChild<Toggle>("toggle").onValueChanged.AddListener((state) => {
                                var temp1 = lores.Where(x => x.PID == item.ID);
                                RightPanel.content.ClearImmediate();
                                CreateLoreItem(temp1.ToList());
                            });
                        }
                    });
                });
            }
            else {
                // In this branch libType is never 0, so the local flag passed is false.
                Controller.Call<Routes>().GetLoreMenu(info.courseID, info.libType == 0, (datas) => {
                    var arry = InfoToLayer(datas);
                    foreach (var lore in arry) {
                        Collapse coll2 = Items.AddChild<Collapse>(childItem);
                        coll2.gameObject.SetActive(true);
                        coll2.FindChild<Text>("toggle/Text").text = lore.Name;
                        coll2.FindChild<Toggle>("toggle").onValueChanged.AddListener((state) => {
                            RightPanel.content.ClearImmediate();
                            CreateLoreItem(lore.lst);
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Builds one checkbox per lore, ticked when a lore with the same ID is already in
        /// info.loreList. isOn is set before the listener is attached, so this initial state does
        /// not add or remove entries.
        /// </summary>
        private void CreateLoreItem(List<LoreMenuInfo> temp) {
            foreach (var lore in temp) {
                GameObject o = RightPanel.content.AddChild(checkItem.gameObject);
                o.gameObject.SetActive(true);
                o.FindChild<Text>("Label").text = lore.Name;
                Toggle tog = o.GetComponent<Toggle>();
                tog.isOn = info.loreList.Where(x => x.ID == lore.ID).Count() > 0;
                tog.onValueChanged.AddListener((value) => {
                    // Matching is by ID, so ticking never adds a duplicate and unticking removes
                    // the one matching entry.
                    if (value) {
                        if (info.loreList.Where(x => x.ID == lore.ID).Count() < 1) {
                            info.loreList.Add(lore);
                        }
                    }
                    else {
                        var ls = info.loreList.Where(x => x.ID == lore.ID);
                        if (ls.Count() > 0) {
                            info.loreList.Remove(ls.First());
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Two passes, so that every chapter exists before any lore is attached, whatever the input
        /// order. A lore whose PID matches no chapter makes First throw InvalidOperationException;
        /// items that are neither chapters nor lores are dropped.
        /// </summary>
        private LoreMenuInfo[] InfoToLayer(LoreMenuInfo[] datas) {
            List<LoreMenuInfo> result = new List<LoreMenuInfo>();
            foreach (var item in datas) {
                if (item.IsChapter()) {
                    result.Add(item);
                }
            }

            foreach (var item in datas) {
                if (item.IsLore()) {
                    result.Where(x => x.ID == item.PID).First().lst.Add(item);
                }
            }
            return result.ToArray();
        }
    }
}
