using System.Linq;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    /// <summary>
    /// The signed-in user. Login goes to the server through Routes; the user is saved locally so the
    /// next start signs in again (AutoLoad), until a logout that clears it.
    /// </summary>
    public class UserMger
    {
        const string UserPath = "CacheData/User";
        const string LookCountPath = "CacheData/LookCount";

        private static UserMger ins;

        public static UserMger Ins
        {
            get
            {
                if (ins == null)
                    ins = new UserMger();
                return ins;
            }
        }

        /// <summary>
        /// The signed-in user; an empty UserInfo (ID 0) while signed out.
        /// </summary>
        public UserInfo User = new UserInfo();
        public bool isLogin;
        /// <summary>
        /// True while a login request is out.
        /// </summary>
        public bool doing;
        /// <summary>
        /// Called once with the result when the running login ends, then cleared.
        /// </summary>
        public UnityAction<bool> onFinish;
        /// <summary>
        /// Called once when the next logout is done, then cleared.
        /// </summary>
        public UnityAction onLogout;
        /// <summary>
        /// Lore points open to every user.
        /// </summary>
        public int[] FreeLores = new int[0];
        /// <summary>
        /// Source type weights of the task types, loaded after login.
        /// </summary>
        public PercentageInfo[] percentage;
        /// <summary>
        /// Sources previewed while signed out; kept across runs by SaveLookCount.
        /// </summary>
        public int LookCount;

        Sprite[] icos;
        Sprite defaultIco;

        private UserMger()
        {
            LookCount = RabbitUtility.LoadObject<int>(LookCountPath, false);
        }

        /// <summary>
        /// Signs in with the account and the MD5 of the password. On success the user is kept and
        /// saved, the school data is loaded for the user's school, and onFinish gets true.
        /// </summary>
        public void Login(string identifier, string credential)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                ModalUtility.NormalModal("请输入账号！");
                Finish(false);
                return;
            }
            doing = true;
            Controller.Call<Routes>().WebLogin(identifier, credential, (ResultData result) =>
            {
                if (!result.Success())
                {
                    ModalUtility.NormalModal("登录失败，账号或密码错误！");
                    Finish(false);
                    return;
                }
                User = RabbitJson.ConvertJson<UserInfo>(result.json);
                User.Credential = credential;
                isLogin = true;
                SaveUser();
                Controller.Call<Routes>().GetPercentage(datas => percentage = datas);
                SourceSqlDataMger.Instance.LoadSchoolData(null);
                // A sign-in that ends after the screen went back (QQ, WeChat, a new account) redraws the main tab.
                MainView main = ViewWrapper.Find<MainView>();
                if (main != null && main.GetCurrentPanel() is MainPanel panel)
                    panel.FlushData();
                // While doing is still true, the home panel clears its banner indicators and waits
                // for this login's end to rebuild its banners (the school's own among them).
                if (main != null)
                    main.FlushPanel();
                Finish(true);
            });
        }

        /// <summary>
        /// Signs in with a user's Identifier and Credential, e.g. one just registered.
        /// </summary>
        public void Login(UserInfo user)
        {
            Login(user.Identifier, user.Credential);
        }

        /// <summary>
        /// Forgets the user and the session; with clear the saved user goes too, so the next start
        /// does not sign in again. Then onLogout runs.
        /// </summary>
        public void Logout(bool clear)
        {
            User = new UserInfo();
            isLogin = false;
            percentage = null;
            Request.Cookie = null;
            if (clear)
                ClearUser();
            UnityAction handler = onLogout;
            onLogout = null;
            if (handler != null)
                handler();
        }

        /// <summary>
        /// Signs in again as the saved user; false when none is saved.
        /// </summary>
        public bool AutoLoad()
        {
            UserInfo saved = RabbitUtility.LoadObject<UserInfo>(UserPath, false);
            if (saved == null || string.IsNullOrEmpty(saved.Identifier))
                return false;
            Login(saved.Identifier, saved.Credential);
            return true;
        }

        public void SaveUser()
        {
            RabbitUtility.SaveObject(UserPath, User, false);
        }

        /// <summary>
        /// Overwrites the saved user with an empty one, so AutoLoad finds none.
        /// </summary>
        public void ClearUser()
        {
            RabbitUtility.SaveObject(UserPath, new UserInfo(), false);
        }

        public void SaveLookCount()
        {
            RabbitUtility.SaveObject(LookCountPath, LookCount, false);
        }

        /// <summary>
        /// Loads the default heads: HeadIco/0..3 by UserInfo.GetIcoIndex, HeadIco/default when
        /// signed out.
        /// </summary>
        public void InitIco()
        {
            icos = Enumerable.Range(0, 4).Select(i => Resources.Load<Sprite>("HeadIco/" + i)).ToArray();
            defaultIco = Resources.Load<Sprite>("HeadIco/default");
        }

        /// <summary>
        /// The head shown while signed out.
        /// </summary>
        public Sprite GetIco()
        {
            return defaultIco;
        }

        /// <summary>
        /// The user's uploaded head, or the default head of the user's identity and sex.
        /// </summary>
        public void LoadUserHeadIco(UserInfo user, Image image)
        {
            if (!string.IsNullOrEmpty(user.Headpath))
            {
                Controller.Call<PublicController>().GetImage(user.Headpath, image);
                return;
            }
            int index = user.GetIcoIndex();
            image.sprite = index >= 0 && icos != null ? icos[index] : GetIco();
        }

        public void LoadClassHeadIco(ClassInfo classInfo, Image image)
        {
            if (!string.IsNullOrEmpty(classInfo.Headpath))
                Controller.Call<PublicController>().GetImage(classInfo.Headpath, image);
        }

        void Finish(bool state)
        {
            doing = false;
            UnityAction<bool> handler = onFinish;
            onFinish = null;
            if (handler != null)
                handler(state);
        }
    }
}
