/*
 * Contact screen holding two button fields, AuthorizedItem and RePassWordItem; no behaviour is
 * attached here beyond the title and base initialization.
 */
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class HelpService : ScrollView, IAutomationField
    {
        [ViewField]
        private Button AuthorizedItem;
        [ViewField]
        private Button RePassWordItem;

        public HelpService(string name) : base(name)
        {
            // DontCache is not set here, unlike the other views, so the base default applies.
            TitleName = "联系客服";
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
        }
    }
}
