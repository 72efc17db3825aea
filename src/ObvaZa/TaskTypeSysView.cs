/*
 * Shows the task type settings page. On initialization it attaches an empty click handler to the
 * Button on each direct child of DIV, so clicking those buttons does nothing.
 */
using UnityEngine;
using BralaDor;
using ObvaZa;
using Newtonsoft.Json.Linq;
using RabbitSQLite;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class TaskTypeSysView:ScrollView,IAutomationField
    {
        [ViewField]
        RectTransform DIV;
        public TaskTypeSysView(string name) : base(name)
        {
            this.TitleName = "任务类型设置";
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            foreach (Transform item in DIV.transform)
            {
                UnityUtility.SetClick(item.GetComponent<Button>(), btn => { });
            }
        }
    }
}
