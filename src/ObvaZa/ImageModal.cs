using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    /// <summary>
    /// A confirm dialog with sure and cancel buttons, holding an image name along with the body
    /// text. Sure only runs sureAction, so closing the dialog on confirm is up to that callback.
    /// Cancel disables itself, closes the modal through ModalUtility, and then runs cancelAction.
    /// </summary>
    public class ImageModal : Modal, IAutomationField
    {
        [ViewField]
        private Button cancel;
        protected string imageName;
        public UnityEngine.Events.UnityAction sureAction;
        public UnityEngine.Events.UnityAction cancelAction;

        public  ImageModal(string imageName,string body):base(body)
        {
            this.imageName = imageName;
            this.body = body;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            anim = go.GetComponent<Animator>();
            // The sure button is re-enabled each time the modal is initialised.
            sure.interactable = true;
            sure.onClick.AddListener(() =>
            {
                if (sureAction != null)
                {
                    sureAction();
                }
            });
            cancel.onClick.AddListener(() =>
            {
                // Disabling the button first stops a second click from closing again while the
                // close is in progress.
                cancel.interactable = false;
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
