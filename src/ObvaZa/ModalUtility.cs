using System.Collections;
using System.Collections.Generic;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;

namespace ObvaZa
{
    /// <summary>
    /// Opens the app's modal dialogs over the whole UI and closes them, last opened first.
    /// </summary>
    public static class ModalUtility
    {
        private static readonly BetterList<Modal> modals = new BetterList<Modal>();

        /// <summary>
        /// Message with a confirm button that closes it.
        /// </summary>
        public static void NormalModal(string body)
        {
            Open(new Modal(body));
        }

        /// <summary>
        /// Message that closes itself after two seconds, built from the "Nonmodal" prefab.
        /// </summary>
        public static void Nonmodal(string body)
        {
            Modal modal = new Modal(body);
            modal.Name = "Nonmodal";
            modal.Created(ViewWrapper.RabbitUI, () =>
            {
                modal.Show();
                RabbitUtility.RunTime.StartCoroutine(CloseLater(modal, 2f));
            });
        }

        /// <summary>
        /// Confirm dialog: sure runs on confirm, which also closes it; cancel closes it, then runs
        /// cancel.
        /// </summary>
        public static void ImageModal(string body, string imageName = null, UnityAction sure = null, UnityAction cancel = null)
        {
            ImageModal modal = new ImageModal(imageName, body);
            modal.sureAction = sure;
            modal.cancelAction = cancel;
            Open(modal);
        }

        /// <summary>
        /// Text input labelled label; callback gets the text on confirm.
        /// </summary>
        public static void InputModal(string label, UnityAction<string> callback)
        {
            InputModal modal = new InputModal(label);
            modal.callback = callback;
            Open(modal);
        }

        /// <summary>
        /// Drop-down of datas labelled label; callback gets the chosen index as text on confirm.
        /// </summary>
        public static void SelectModal(string label, List<string> datas, UnityAction<string> callback)
        {
            SelectModal modal = new SelectModal(label, datas);
            modal.callback = callback;
            Open(modal);
        }

        /// <summary>
        /// Hides the last opened modal and destroys it once hidden.
        /// </summary>
        public static void CloseModal()
        {
            Close(modals.Pop());
        }

        private static void Open(Modal modal)
        {
            modals.Add(modal);
            modal.Created(ViewWrapper.RabbitUI, modal.Show);
        }

        private static void Close(Modal modal)
        {
            if (modal == null)
            {
                return;
            }
            modal.onHide += (view) => view.Destroy();
            modal.Hide();
        }

        private static IEnumerator CloseLater(Modal modal, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Close(modal);
        }
    }
}
