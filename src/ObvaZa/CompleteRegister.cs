/*
 * On "start learning", logs in the user held in the shared data, returns to the main view, deletes
 * the login view and, once this view is backed out of, clears the whole Register view group.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;
using RabbitSQLite;

namespace ObvaZa
{
    public class CompleteRegister : ShareView, IAutomationField
    {
        [ViewField] Button startlearn;

        public CompleteRegister(string name) : base(name)
        {
            TitleName = "注册";
            IsGroup = ViewGroup.Register;
            DontCache = true;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            startlearn.onClick.AddListener(() =>
            {
                var user = data.GetData<UserInfo>();
                UserMger.Ins.Login(user);
                Controller.Call<Page>().BackToMainView(this, null);
                ViewWrapper.Delete<LoginView>();
                // The handler is added inside the click, so the Register group is cleared only
                // after a completed registration leads to a back navigation.
                onBacked += a =>
                  {
                      ViewWrapper.ClearCurrentGroup(ViewGroup.Register);
                  };
            });
        }
    }
}
