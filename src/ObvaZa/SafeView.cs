/*
 * Security settings menu with two entries. The authorization entry always opens the authorized
 * view. The password entry opens the password-change view only when UserMger reports a logged-in
 * user, and otherwise opens the login view.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{
    public class SafeView : ScrollView, IAutomationField
    {
        [ViewField] Button AuthorizedItem;
        [ViewField] Button RePassWordItem;

        public SafeView(string name) : base(name)
        {
            this.TitleName = "安全设置";
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            this.AuthorizedItem.onClick.AddListener(() =>
            {
                Controller.Call<Page>().ToAuthorizedView(this, null);
            });
            this.RePassWordItem.onClick.AddListener(() =>
            {
                // The login state is read at click time, not when the view is built.
                if (UserMger.Ins.isLogin)
                {
                    Controller.Call<Page>().ToRepasswordView(this, null);
                }
                else
                {
                    Controller.Call<Page>().ToLoginView(this, null);
                }
            });
        }
    }
}
