/*
 * Builds a small task entry that shows a given title and label and runs a caller-supplied action
 * when its main button is clicked.
 */
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class TaskSmallItem : ViewItem, IAutomationField
    {
        [ViewField]
        private Image Image;
        [ViewField]
        private Text Title;
        [ViewField]
        private Text TaskLabel;
        private bool interactable;
        private string title;
        private string taskLabel;
        private UnityAction action;
        private View parentView;
        public TaskSmallItem(View parentView, string title, string taskLabel, UnityAction action)
        {
            this.title = title;
            this.taskLabel = taskLabel;
            this.action = action;
            this.parentView = parentView;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            // If the parent view's game object is gone, including one Unity has destroyed, the
            // item destroys itself and returns before touching its texts or button.
            if (parentView.gameObject == null)
            {
                Destroy();
                return;
            }

            Title.text = title;
            TaskLabel.text = taskLabel;

            // A null action leaves the main button without a click handler.
            if (action != null)
            {
                MainButton.gameObject.GetComponent<Button>().onClick.AddListener(action);
            }
        }
        public override void Show()
        {
            base.Show();
        }
    }
}
