/*
 * A text-entry dialog with a caption. On sure, callback receives the typed text and then
 * sureAction runs; neither closes the modal by itself. On cancel, ModalUtility closes the modal
 * before cancelAction runs.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class InputModal : Modal, IAutomationField
    {
        [ViewField]
        private Button cancel;
        [ViewField]
        private Text Label;
        [ViewField]
        private InputField InputField;

        private string label;
        public UnityEngine.Events.UnityAction<string> callback;
        public UnityEngine.Events.UnityAction sureAction;
        public UnityEngine.Events.UnityAction cancelAction;
        /// <summary>
        /// The base body is empty because the caption is shown through Label instead.
        /// </summary>
        public InputModal(string label):base(string.Empty) {
            this.label = label;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            anim = go.GetComponent<Animator>();
            Label.text = label;
            sure.onClick.AddListener(() =>
            {
                if (callback != null)
                {
                    callback(InputField.text);
                }
                if (sureAction != null)
                {
                    sureAction();
                }
            });
            cancel.onClick.AddListener(() =>
            {
                ModalUtility.CloseModal();
                if (cancelAction != null)
                {
                    cancelAction();
                }
            });
        }

        private void SetImage()
        {
 
        }
    }
}
