/*
 * Fills one task-list row from the TaskInfo in the supplied DataModel: task name, icon sprite,
 * teacher, and either start and end times or a no-time marker. The constructor sets data and
 * gameObject before calling Create, because Initialize reads data.
 */
using UnityEngine;
using BralaDor;
using UnityEngine.UI;

namespace ObvaZa
{
    public class NewTaskItem : ViewItem, IAutomationField
    {
        [ViewField]
        private Text Task;
        [ViewField]
        private Text Teacher;
        [ViewField]
        private Text StartTime;
        [ViewField]
        private Text EndTime;
        [ViewField]
        private Text NoTime;
        [ViewField]
        private Button Ico;

        public NewTaskItem(GameObject obj,DataModel data)
        {
            this.data = data;
            this.gameObject = obj;
            this.Create(null);
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            var task = data.GetData<TaskInfo>();
            Task.text = task.TaskName;
            Ico.image.sprite = task.sprite;
            Teacher.text = task.TeacherName;
            // These rows are toggled through their parent objects. With no time set, NoTime's
            // parent is shown, the start and end parents are hidden, and the time texts are left
            // unset.
            if (task.IsHaveTime())
            {
                StartTime.text = task.StartTime;
                EndTime.text = task.EndTime;
            }
            else
            {
                NoTime.transform.parent.gameObject.SetActive(true);
                StartTime.transform.parent.gameObject.SetActive(false);
                EndTime.transform.parent.gameObject.SetActive(false);
            }
        }

        public override void Show()
        {
            base.Show();
            // Show also activates the row's own GameObject explicitly.
            gameObject.SetActive(true);
        }
    }
}
