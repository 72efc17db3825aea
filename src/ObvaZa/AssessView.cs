/*
 * Container page that hosts an AssessPanel built from this page's data and adds hooks to back
 * navigation.
 */
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa {
    public class AssessView : ScrollView ,IAutomationField{

        [ViewField]
        private RectTransform Content;

        public UnityAction SecondTypeBack;

        private SourceInfo sourceInfo;

        private UnityAction backedAction;

        public bool backEnable = true;

        public AssessView(string name) : base(name) {
            TitleName = string.Empty;
            DontCache = true;
        }

        protected override void Initialize(GameObject go) {
            base.Initialize(go);
            TaskInfo taskInfo = data.GetData<TaskInfo>();

            AssessPanel viewPanel = new AssessPanel(this, data);
            // The panel loads its data only after its view is created.
            viewPanel.Created(Content, () => {
                viewPanel.Show();
                viewPanel.LoadNormalData();
            });
        }

        /// <summary>
        /// base.Back always runs. When backEnable is false the rest is skipped, including
        /// SecondTypeBack and the title bar back.
        /// </summary>
        public override void Back() {
            base.Back();

            if (!backEnable) {
                return;
            }

            if (SecondTypeBack != null) {
                SecondTypeBack();
            }

            ViewWrapper.Title.BackClick();
        }

        /// <summary>
        /// Null is ignored, so a set action cannot be cleared through this method.
        /// </summary>
        public void SetOnBacked(UnityAction action) {
            if (action != null) {
                backedAction = action;
            }
        }

        /// <summary>
        /// Runs the action from SetOnBacked after the base handling.
        /// </summary>
        protected override void OnBacked() {
            base.OnBacked();
            if (backedAction != null) {
                backedAction();
            }
        }
    }
}
