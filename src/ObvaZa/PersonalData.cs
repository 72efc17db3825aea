/*
 * Read-only profile screen. Each time it is enabled while a user is logged in, it copies the
 * current UserMger user's name, job, school, major, sex and number into its text fields and loads
 * the head icon. btn opens the edit-info view with no data.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class PersonalData : ScrollView, IAutomationField
    {
        [ViewField] Button btn;
        [ViewField] Button Ico;
        /// <summary>
        /// All of these text fields are looked up under the same Info path in the view tree.
        /// </summary>
        [ViewTreeField("ViewPanel/Viewport/Content/Info")] Text name_Text;
        [ViewTreeField("ViewPanel/Viewport/Content/Info")] Text major_Text;
        [ViewTreeField("ViewPanel/Viewport/Content/Info")] Text school_Text;
        [ViewTreeField("ViewPanel/Viewport/Content/Info")] Text job_Text;
        [ViewTreeField("ViewPanel/Viewport/Content/Info")] Text sex_Text;
        [ViewTreeField("ViewPanel/Viewport/Content/Info")] Text sno_Text;
        [ViewTreeField("ViewPanel/Viewport/Content/Info")] Text sno_Label;
        [ViewField] Image headIco;


        public PersonalData(string name) : base(name)
        {
            TitleName = "个人资料";
            NoTitle = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            RabbitScrollRect rect = aik.GetComponent<RabbitScrollRect>();
            rect.CanTopClamped = true;
            btn.onClick.AddListener(() => { Controller.Call<Page>().ToEditInfoView(this, null); });
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // When no user is logged in, the fields keep whatever they held before.
            if (UserMger.Ins.isLogin)
            {
                SetUserInfo();
            }
            else
            {
                return;
            }
        }


        void SetUserInfo()
        {
            // The label reads student number for students and staff number for any other identity
            // type.
            sno_Label.text = UserMger.Ins.User.IdentityType == IdentityType.Student ? "学 号" : "工 号";

            UserMger.Ins.LoadUserHeadIco(UserMger.Ins.User, headIco);
            name_Text.text = UserMger.Ins.User.RealName;
            job_Text.text = UserMger.Ins.User.GetJob();
            school_Text.text = UserMger.Ins.User.SchoolName;
            major_Text.text = UserMger.Ins.User.MajorName;
            sex_Text.text = UserMger.Ins.User.GetSex();
            sno_Text.text = UserMger.Ins.User.SNO;
        }
    }
}
