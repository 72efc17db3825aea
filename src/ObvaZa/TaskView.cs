/*
 * Lets the user choose a task type and a data source, then opens the next setup page. Initialize
 * creates an empty TaskInfo, disables Next and wires its click handler, then calls LoadNormalData.
 * When the task types arrive, the dropdown is filled and Next is enabled, so the click handler can
 * index task safely. On click, the handler fills the creator fields and the source and type IDs,
 * then either shows a "not available" modal or navigates on. It goes to copy-course selection,
 * examination setup, or, after a percentage request, course selection.
 */
using System.Collections.Generic;
using BralaDor;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;
using DlgMessage = BralaDor.ConfirmModal;
using RabbitSQLite;
using UnityEngine.UI;
using UnityEngine;
using Newtonsoft.Json;

namespace ObvaZa
{
    public class TaskView : ScrollView , IAutomationField
    {
        [ViewField]
        private Button Next;

        [ViewField]
        Dropdown taskType; 
          
        [ViewField]
        Dropdown sourceType;

        [ViewField]
        Text contentText;

        private TaskInfo taskInfo;
        private NormalData normalData;
        private Dictionary<int,List<SourceTypeTag>> sourceTypeTag;
        private TaskType[] task;
        public TaskView(string name) : base(name)
        {
            this.TitleName = "任务";
            this.IsGroup = ViewGroup.Task;
            this.DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            sourceTypeTag = new Dictionary<int, List<SourceTypeTag>>();
            this.normalData = this.data.GetData<NormalData>();
            taskInfo = new TaskInfo();

            // Stays disabled until the task types arrive, because the click handler indexes task
            // by the dropdown selection.
            this.Next.interactable = false;
            this.Next.onClick.AddListener(delegate {
                taskInfo.Tid = UserMger.Ins.User.ID;
                taskInfo.TeacherName = UserMger.Ins.User.RealName;
                // Dropdown indexes are 0-based and source IDs start at 1, so the second option
                // gives 2.
                taskInfo.DataSourceID = sourceType.value + 1;
                taskInfo.TaskType = task[taskType.value].id;
                // Source 2 with any type other than 8 goes to copy-course selection, except type
                // 6, which is blocked. Every other combination falls through to the else branch.
                if (taskInfo.DataSourceID == 2 && taskInfo.TaskType != 8)
                {
                    if (taskInfo.TaskType == 6)
                    {
                        ModalUtility.NormalModal("此类型任务暂未开放，敬请期待！");
                        return;
                    }
                    Controller.Call<Page>().ToCopySelectCourse(this,
                        DataModel.CreateDatas(new SQLObject[] { taskInfo }));
                }
                else
                {
                    if (taskInfo.TaskType == 8)
                    {
                        ModalUtility.NormalModal("暂未开发，敬请期待！");
                        return;
                    }
                    // Source 1 with type 6 opens examination setup instead of course selection.
                    if (taskInfo.DataSourceID == 1 && taskInfo.TaskType == 6)
                    {
                        var view = Controller.Call<Page>().ToSetExaminationView(this,
                            DataModel.CreateDatas(new SQLObject[] { taskInfo }));
                        view.callback += () => { Debug.LogError("SetExaminationCallBack"); };
                        return;
                    }

                    // Course selection opens only after the percentage request calls back, and
                    // only taskInfo is passed to the next page.
                    Controller.Call<Routes>().GetPercentage(p =>
                    {
                        PercentageInfo percentage = new PercentageInfo();
                        percentage.array = p;
                        Controller.Call<Page>().ToSelectCourse(this,
                            DataModel.CreateDatas(new SQLObject[] { taskInfo }));
                    });
                }
            });
            LoadNormalData();  
        }
         
        private void SetTaskDropdown(TaskType[] task)
        {
            this.task = task;
            foreach (var item in task)
            { 
                Dropdown.OptionData opt = new Dropdown.OptionData(item.name);
                this.taskType.options.Add(opt);
            }
            // Set before the listener is added, so this initial selection does not fill
            // contentText.
            taskType.value = normalData.index;
            taskType.onValueChanged.AddListener(delegate(int index)
            {
                // The color tag is Unity rich text and shows the type name tinted ahead of its
                // content.
                string nameStrColor = string.Format("<color=#4374E8>{0} : </color>", task[index].name);
                this.contentText.text = string.Format("{0}\n{1}", nameStrColor, task[index].content);
            });
            // Updates the caption to match the value assigned above.
            taskType.RefreshShownValue();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            // Each call appends another set of options and adds another value listener to the same
            // dropdown.
            Controller.Call<Routes>().GetTaskType((TaskType[] datas) =>
            {
                SetTaskDropdown(datas);
                this.Next.interactable = true;
            });
        }
    }
}
