/*
 * Lists the current user's messages, newest first. Initialize takes the first child of the scroll
 * content as a hidden row template. OnEnable reloads the list each time and clears the
 * pending-message flag for the Mine panel in UserSqlDataMger, refreshing the main view's
 * notification and saving that state. LoadNormalData fetches the messages, fills one row per
 * message, marks each as read and caches the sorted array under a per-user path.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;
using System.Linq;

namespace ObvaZa
{
    public class MessageView : ScrollView, IAutomationField
    {
        GameObject MsgItem;

        public MessageView(string name) : base(name)
        {
            TitleName = "我的消息";
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            MsgItem = this.aik.content.GetChild(0).gameObject;
            MsgItem.SetActive(false);

        }

        protected override void OnEnable()
        {
            base.OnEnable();
            LoadNormalData();
            // The flag is removed and the notification refreshed only when a pending message is
            // recorded for the Mine panel.
            bool have = UserSqlDataMger.Instance.FindMsg<MessageInfo>(PanelType.Mine);
            if (have)
            {
                UserSqlDataMger.Instance.RemoveMsg<MessageInfo>(PanelType.Mine);
                ViewWrapper.Find<MainView>().FlushNotify();
                UserSqlDataMger.Instance.SaveState();
            }
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            Call<Routes>().GetMessage(UserMger.Ins.User.ID, datas =>
            {
                // The list is cleared before the null check, so a null response leaves an empty
                // list with nothing cached.
                aik.content.ClearImmediate(false);
                if (datas != null)
                {
                    //按时间倒序排序
                    datas = datas.OrderByDescending(x => x.CreateTime).ToArray();

                    foreach (var data in datas)
                    {
                        // Each message is marked read before caching, so the saved copy has IsRead
                        // set to 1 for all entries.
                        data.IsRead = 1;
                        GameObject go = aik.content.AddChild(MsgItem);

                        go.FindChild<Text>("title").text = data.Title;
                        go.FindChild<Text>("content").text = data.Message;
                        go.FindFree<Text>("time").text = data.CreateTime;

                        go.SetActive(true);
                    }

                    //缓存信息
                    RabbitUtility.SaveObject(string.Format("/PersonalData/{0}/mineMessages", UserMger.Ins.User.ID), datas, false);
                }
            });
        }
    }
}
