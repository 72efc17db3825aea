/*
 * Payment screen whose Sure button only shows a success modal; the view is marked not to be
 * cached.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class PayView : ScrollView, IAutomationField
    {
        [ViewField] Button Sure;
        public PayView(string name) : base(name)
        {
            DontCache = true;
            TitleName = "安全支付";
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            Sure.onClick.AddListener(() => { ModalUtility.NormalModal("支付成功"); });
        }
    }
}
