/*
 * Shows a class's pending join applications as a striped table, with one row per applicant holding
 * accept and reject buttons. A header checkbox and two bulk buttons act on the checked rows.
 * totalTR maps each row to its application. Apply sends the decision through PassApply and removes
 * the row from the map and the scene on success, or when the server reports an insert failure. The
 * view data must contain ClassInfo and UserApplyInfo.
 */
using UnityEngine.UI;
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using System.Collections.Generic;
namespace ObvaZa
{
    /// <summary>
    /// 申请列表
    /// </summary>
    public class ApplyListView : ScrollView, IAutomationField
    {
        [ViewField]
        Button SelectOK;
        [ViewField]
        Button SelectNO;
        UserApplyInfo applyInfo;
        [ViewField]
        Toggle CheckBox;
        /// <summary>
        /// Row-to-application map, filled when the table is created and pruned as decisions
        /// succeed, so bulk actions only reach rows still shown.
        /// </summary>
        Dictionary<RectTransform, UserApplyInfo> totalTR;
        public ApplyListView(string name) : base(name)
        {
            DontCache = true;
           
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            totalTR = new Dictionary<RectTransform, UserApplyInfo>();
            ClassInfo classinfo = data.GetData<ClassInfo>();
            UserApplyInfo applyInfo = data.GetData<UserApplyInfo>();
            this.TitleName = classinfo.ClassName + "-申请列表";
          
            Table table = new Table("ApplyTable");
            //style  striped边框｜弹性
            table.style = TableStyle.striped;
            // Rows are built inside the creation callback, so totalTR stays empty, and the bulk
            // buttons do nothing, until it runs.
            table.Created(scrollRect.content, () =>
              {
                  table.Show();
                  table.CreateHtr();
                  foreach (var item in applyInfo.array)
                  {
                      // Row layout: column 0 holds the Check toggle, columns 1 to 5 hold name,
                      // sex, student number, school and major, and column 6 holds the accept
                      // (Button0) and reject (Button1) buttons.
                      RectTransform rt = table.CreateBtr();

                      rt.GetChild(1).FindChild<Text>(string.Empty).text = item.RealName;
                      rt.GetChild(2).FindChild<Text>(string.Empty).text = item.GetSex();
                      rt.GetChild(3).FindChild<Text>(string.Empty).text = item.SNO;
                      rt.GetChild(4).FindChild<Text>(string.Empty).text = item.SchoolName;
                      rt.GetChild(5).FindChild<Text>(string.Empty).text = item.MajorName;
                      rt.GetChild(6).FindChild<Button>("Button0").onClick.AddListener(() =>
                      {
                          // Each listener captures its own row and applicant from this iteration.
                          Apply(rt, item, true);
                      });
                      rt.GetChild(6).FindChild<Button>("Button1").onClick.AddListener(() =>
                      {
                          Apply(rt, item, false);
                      });
                      totalTR.Add(rt, item);
                  }
                  Debug.Log(applyInfo.array);
                 // The header checkbox copies its state to every Check toggle in column 0.
                 CheckBox.onValueChanged.AddListener((state) =>
                  {
                      table.GetCol(0).ForEach((RectTransform d) =>
                      {
                          d.FindChild<Toggle>("Check").isOn = state;
                      });

                  });
              });
            SelectOK.onClick.AddListener(() => {
               
                ApplySelect(true);
             
            });
            SelectNO.onClick.AddListener(() => { 
                
                ApplySelect(false);
              
            });
        }
        void ApplySelect( bool state)
        {
            // Applies the chosen decision to each row whose column-0 toggle is on.
            foreach (var child in totalTR)
            {
                if (child.Key.GetChild(0).FindFree<Toggle>("Check").isOn)
                {
                    Apply(child.Key, child.Value, state);
                }
            }
        }
        void CreateTabelText(RectTransform rt, int index, string value)
        {
            Transform b = rt.GetChild(index);
            Text t = b.AddChild<Text>("ViewItem/NormalItem/Table/Text");
            t.text = value;
        }
        void Apply(RectTransform rt, UserApplyInfo info, bool state)
        {
            // The server expects 0 for accept and 1 for reject; for example, state true sends 0.
            int index = state ? 0 : 1;
            UnityEngine.Events.UnityAction<ResultData> callfunc = (ResultData rd) =>
            {
                if (rd.Success())
                {                    
                    totalTR.Remove(rt);
                    rt.Destroy();
                }
                else if (rd.GetErrorCode() == ServerErrorCode.InsertFaild)
                {
                    ModalUtility.Nonmodal(string.Format("{0} 已经加入了班级",info.RealName));                  
                    totalTR.Remove(rt);
                    UnityEngine.Object.DestroyImmediate(rt.gameObject);
                }
            };
            //状态，0或者非0
            Controller.Call<Routes>().PassApply(info.ID, index, callfunc);
        }
    }
}
