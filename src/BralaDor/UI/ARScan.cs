using EasyAR;
using ObvaZa;
using UnityEngine;
using UnityEngine.Events;

namespace BralaDor
{
    /// <summary>
    /// The AR scan item: shows the AR camera, hands text the camera reads (QR codes) to textback,
    /// and raises callbcak once it is shown. In QR mode the codes are read by a QRScan inside it.
    /// </summary>
    public class ARScan : ViewItem
    {
        /// <summary>Models placed on a found target follow it and can be turned and dragged.</summary>
        public bool type = true;
        public UnityAction<string> textback;
        public UnityAction callbcak;

        readonly View parentView;
        bool qrMode;
        QRScan qr;

        public ARScan(View parentView)
        {
            this.parentView = parentView;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            ApplyQR();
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

        /// <summary>
        /// Turns reading QR codes on or off; before the item is built the mode waits for it. On,
        /// a QRScan reads the camera's frames; its URLs go to textback when a caller wants them.
        /// </summary>
        public void OpenQR(bool state)
        {
            qrMode = state;
            if (ahp != null)
                ApplyQR();
        }

        void ApplyQR()
        {
            foreach (QRCodeScannerBaseBehaviour scanner in ahp.GetComponentsInChildren<QRCodeScannerBaseBehaviour>(true))
                scanner.enabled = qrMode;
            if (qrMode && qr == null)
            {
                QRScan scan = new QRScan(parentView);
                qr = scan;
                scan.Created(ahp.transform, () =>
                {
                    scan.Show();
                    if (textback != null)
                        scan.callback += text => textback(text);
                });
            }
            else if (!qrMode && qr != null)
            {
                qr.Destroy();
                qr = null;
            }
        }

        public override void Destroy()
        {
            if (qr != null)
                qr.Destroy();
            qr = null;
            base.Destroy();
        }
    }
}
