using EasyAR;
using UnityEngine;
using UnityEngine.Events;

namespace BralaDor
{
    /// <summary>
    /// The AR scan item: shows the AR camera, hands text the camera reads (QR codes) to textback,
    /// and raises callbcak once it is shown.
    /// </summary>
    public class ARScan : ViewItem
    {
        /// <summary>Models placed on a found target follow it and can be turned and dragged.</summary>
        public bool type = true;
        public UnityAction<string> textback;
        public UnityAction callbcak;

        public ARScan(View parentView)
        {
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            foreach (HelloARTarget target in go.GetComponentsInChildren<HelloARTarget>(true))
                target.scan = this;
            foreach (ARCameraBaseBehaviour camera in go.GetComponentsInChildren<ARCameraBaseBehaviour>(true))
                camera.TextMessage += OnTextMessage;
        }

        void OnTextMessage(ARCameraBaseBehaviour camera, string text)
        {
            if (textback != null)
                textback(text);
        }

        public override void Show()
        {
            base.Show();
            if (callbcak != null)
                callbcak();
        }

        /// <summary>Turns reading QR codes through the AR camera on or off.</summary>
        public void OpenQR(bool state)
        {
            foreach (QRCodeScannerBaseBehaviour scanner in ahp.GetComponentsInChildren<QRCodeScannerBaseBehaviour>(true))
                scanner.enabled = state;
        }
    }
}
