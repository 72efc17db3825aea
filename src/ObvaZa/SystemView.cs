/*
 * Settings page: two switches write the static flags NeedPlayInWIFI and PlayLoop, and two buttons
 * open the safety and task-type settings pages.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class SystemView : ScrollView, IAutomationField
    {
        [ViewField] RabbitSwitch Switch1;
        [ViewField] RabbitSwitch Switch2;
        [ViewField] RabbitSwitch Switch3;
        [ViewField] Button SafeItem;
        [ViewField] Button TaskTypeItem;
        /// <summary>
        /// Static, so the values outlive this page and are shared by every instance.
        /// </summary>
        public static bool NeedPlayInWIFI;
        public static bool PlayLoop;
        public SystemView(string name)
            : base(name)
        {
            TitleName = "设置";
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            Switch1.changeColor = RabbitUtility.ThemeColor;
            Switch2.changeColor = RabbitUtility.ThemeColor;
            // A switch value above 0.5 counts as on.
            Switch1.onValueChanged.AddListener(val =>
            {
                NeedPlayInWIFI = val > 0.5f;
            });
            Switch2.onValueChanged.AddListener(val =>
            {
                PlayLoop = val > 0.5f;
            });
            SafeItem.onClick.AddListener(() =>
                {
                    Controller.Call<Page>().ToSafeView(this,null);
                });
            TaskTypeItem.onClick.AddListener(() =>
                {
                    Controller.Call<Page>().ToTaskTypeSysView(this,null);
                });
        }
    }
}
