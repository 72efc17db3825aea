/*
 * Drives the main screen's bottom bar: a scan button and a row of navigation tabs. The first time
 * a tab is picked, its panel is built from the tab object's name and cached by tab index in
 * dicPanel. The parent MainView is then told to switch to it, and later picks reuse the cached
 * panel. Tabs 1 and 2 need a logged-in user; otherwise the selection falls back and the login view
 * opens. The Flush methods reach every cached panel, and FlushNotify also sets each tab's message
 * badge.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using BralaDor;
using System;
using UnityEngine.Events;

namespace ObvaZa
{
    public class MainView_Bottom : ViewItem, IAutomationField
    {
        [ViewField]
        private Button Scan;
        [ViewField]
        private NavTags navTabs;
        private MainView parentView;

        private Dictionary<int, ViewPanel> dicPanel;
        public ViewPanel currentPanel;
        /// <summary>
        /// Index of the last picked tab that needs no login; it starts at 0 and is where the bar
        /// returns when a guarded tab is refused.
        /// </summary>
        private int lastIndex;

        public MainView_Bottom(View parentView, GameObject Item)
        {
            this.parentView = parentView as MainView;
            ahp = Item;
            dicPanel = new Dictionary<int, ViewPanel>();

            Initialize(Item);
        }

        public override void Create(Transform parent)
        {
        }

        /// <summary>
        /// Only panels already created are refreshed; tabs never opened have no entry and are
        /// skipped.
        /// </summary>
        public void FlushPanel()
        {
            foreach (var item in dicPanel.Values)
            {
                MainPanel main_panel = item as MainPanel;
                main_panel.FlushData();
            }
        }

        public void FlushLorePanel()
        {
            foreach (var item in dicPanel.Values)
            {
                MainPanel main_panel = item as MainPanel;
                main_panel.FlushPanel();
            }
        }

        public void FlushNotify()
        {
            //通知我的
            foreach (var item in dicPanel.Values)
            {
                MainPanel main_panel = item as MainPanel;
                // Panels that are not a MainPanel come out of the as-cast as null and are skipped
                // here.
                if (main_panel != null)
                {
                    main_panel.SetSelfMSG();
                }
            }

            //设置导航角标
            foreach (var item in UserSqlDataMger.Instance.msgPool)
            {
                // The pool's key doubles as the tab index, and the badge shows while that key's
                // list holds any entry.
                SetMsg((int)item.Key, item.Value.Count > 0);
            }
        }

        private void SetMsg(int index, bool state)
        {
            Image img = navTabs.items[index].FindChild<Image>("MSG");
            img.gameObject.SetActive(state);
        }

        protected override void Initialize(GameObject go)
        {
            // Runs before the handlers below, since Scan and navTabs carry [ViewField] and are not
            // assigned anywhere else in this class.
            RabbitUtility.AutomationField(this);

            Scan.onClick.AddListener(() =>
            {
                Controller.Call<Page>().ShowScan(parentView, null);
            });

            // 获取选项卡信息
            navTabs.ForeachChange((item) =>
            {
                int index = item.index;

                if (index == 1 || index == 2)
                {
                    // Example: on tab 0 a logged-out user taps tab 2; tab 0 is reselected and the
                    // login view opens, and when it returns, tab 2 is selected only if login
                    // succeeded. Clearing onBack makes that hook fire once.
                    if (!UserMger.Ins.isLogin)
                    {
                        navTabs.items[lastIndex].Select();
                        LoginView loginView = Controller.Call<Page>().ToLoginView(parentView, null);
                        loginView.onBack += (ShareView share) =>
                        {
                            if (UserMger.Ins.isLogin)
                            {
                                navTabs.items[index].Select();
                            }
                            share.onBack = null;
                        };
                        ModalUtility.NormalModal("请先登录.");
                        return;
                    }
                }
                else
                {
                    // Guarded tabs never update lastIndex, so a refusal falls back to a tab that
                    // needs no login.
                    lastIndex = index;
                }

                string panelname = item.gameObject.name;
                string titlename = item.GetText();
                // 清除标题
                var title_view = ViewWrapper.Title;
                title_view.ClearCustom(true);

                if (dicPanel.ContainsKey(index))
                {
                    currentPanel = dicPanel[index];

                    dicPanel[index].SetTitle();

                    parentView.ChangePanel(panelname, titlename);

                }
                else
                {
                    // The class name comes from the tab object's name, e.g. a tab named "Home"
                    // builds ObvaZa.HomePanel.
                    string path = "ObvaZa." + panelname + "Panel";
                    ViewPanel panel = ViewWrapper.Instance(path, parentView, null) as ViewPanel;
                    // 根据面板创建视图 回调
                    parentView.CreatePanel(panel, () =>
                    {
                        // 绑定关系
                        item.Panel = panel.rectTransform;
                        // 显示界面
                        panel.Show();
                        panel.SetTitle();
                        // 切换显示面板
                        parentView.ChangePanel(panelname, titlename);
                    });

                    // The panel is stored and made current at once, before CreatePanel's callback
                    // shows it, so picking the same tab again meanwhile takes the cached branch
                    // instead of building a second panel.
                    dicPanel.Add(index, panel);

                    // 当前面板
                    currentPanel = panel;
                }

            }, true);

            // Both checks lift the bar 40 units; one matches the device name, the other the model
            // string.
            if (SystemInfo.deviceName.ToLower() == "iphonex")
            {
                this.rectTransform.anchoredPosition = new Vector2(0, 40f);
            }

            if (SystemInfo.deviceModel.ToLower().Contains("iphone10"))
            {
                this.rectTransform.anchoredPosition = new Vector2(0, 40f);
            }
        }
    }
}
