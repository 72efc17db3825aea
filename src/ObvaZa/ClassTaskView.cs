/*
 * Shows a class's summary and a grid of task types, each labelled with how many of the class's
 * tasks have that type. Initialize fills the header from the ClassInfo in the shared data and
 * takes the atlas bundle that holds the type icons before it starts loading. Loading chains three
 * requests (students of the class, all task types, the class's tasks), each sent from the previous
 * callback, so the grid is built only after all three return. Clicking a type stores it in the
 * shared TaskInfoList and opens the details page with that same data.
 */
using BralaDor;
using RabbitSQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class ClassTaskView : ShareView, IAutomationField
    {
        [ViewField] Text Class;
        [ViewField] Text Major;
        [ViewField] Text CreatTime;
        [ViewField] Text num;
        [ViewField] RectTransform Content;
        [ViewField] RectTransform Grid;
        [ViewField] Button Button;
        [ViewField] Text GridText;
        AssetBundle ab;
        Dictionary<int, HashSet<int>> SourceTypeInTask;
        Dictionary<int, HashSet<int>> taskLores = new Dictionary<int, HashSet<int>>();
        Dictionary<int, HashSet<int>> LorePointParent = new Dictionary<int, HashSet<int>>();
        Dictionary<int, HashSet<int>> TypeLink = new Dictionary<int, HashSet<int>>();
        TaskType[] tasktypedatas;
        ClassInfo classInfo;

        public ClassTaskView(string name) : base(name)
        {
            DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            classInfo = data.GetData<ClassInfo>();
            Class.text = classInfo.ClassName;
            Major.text = classInfo.College;
            CreatTime.text = classInfo.GetCreateDate();
            ab = ViewWrapper.atlasABPool["ClassTaskView.atlas"];
            TitleName = classInfo.ClassName;
            LoadNormalData();
        }
        public override void LoadNormalData()
        {
            base.LoadNormalData();
            DoTest();
        }
        void DoTest()
        {
            Debug.LogError("DoTest:" + DateTime.Now);
            Debug.LogError("start:" + DateTime.Now);
            Controller.Call<Routes>().GetUserInfoByClass(classInfo.Cid, (datas) =>
             {
                 // num.text is used as a format template with the student count filling {0}. For
                 // example, a template "{0}" and 25 returned users gives "25". Once the text is
                 // replaced the placeholder is gone, so a second call would leave the text
                 // unchanged.
                 string str = num.text;
                 num.text = string.Format(str, datas.Length.ToString());
                 Controller.Call<Routes>().GetTaskType((types) =>
                 {
                     Controller.Call<Routes>().GetClassTaskInfo(classInfo.Cid, (tasks) =>
                     {
                         // The placeholder text is removed only when the tasks have arrived, so it
                         // stays visible while the requests are pending.
                         UnityEngine.Object.Destroy(GridText.gameObject);

                         foreach (var type in types)
                         {
                             Sprite sprite = ab.LoadAsset<Sprite>(type.id.ToString());
                             // The icon asset is looked up by the type id as its name. The count
                             // in brackets is the number of tasks whose TaskType equals this
                             // type's id. With 3 such tasks the label ends in "[3]", and a type
                             // with no tasks shows "[0]".
                             string label = string.Format("{0} :       {1}   任务书:[{2}]", type.name, string.Empty, tasks.Where(x => x.TaskType == type.id).Count());
                             ClassTaskSmallItem classTaskSmallItem = new ClassTaskSmallItem(label, sprite, () =>
                             {
                                 // The selection travels inside the shared data object rather than
                                 // as an argument, so the details page gets the type name and id
                                 // through the data passed next.
                                 var taskInfoList = data.GetData<TaskInfoList>();
                                 taskInfoList.tasktype = type.name;
                                 taskInfoList.typeid = type.id;
                                 Controller.Call<Page>().ToClassTaskDetailsView(this, data);

                             });
                             classTaskSmallItem.Created(Grid, classTaskSmallItem.Show);
                         }
                         Debug.LogError("end:" + DateTime.Now);
                     });
                 });
             });
        }
        public override void Show()
        {
            base.Show();
        }
        public override void Back()
        {
            base.Back();
            ViewWrapper.LoadingState(false);
        }
    }
}
