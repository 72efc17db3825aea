/*
 * Hosts a scanner that opens in AR mode, with the main camera turned off while it runs, and can be
 * swapped for a QR scanner that turns the camera back on. The active scanner is held in curItem
 * and destroyed before the next one is created. Its text results are forwarded to the callback
 * field when one is set. Leaving the view tears down the AR scanner and restores the camera.
 */
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class QRView : ShareView,IAutomationField
    {
        [ViewField] Text Label;
        [ViewField] NavTags NavTags;
        [ViewField] RectTransform ViewPanel;
        /// <summary>
        /// Set from Camera.main in Initialize. Being static, it is shared by every QRView instance.
        /// </summary>
        public static Camera mianCamera;
        public UnityAction<string> callback;
        QRCodeDecode QRController;

        bool IsARScan = false;

        ViewItem curItem;
        ARScan ar;

        public QRView(string name) : base(name)
        {
            this.TitleName = "扫二维码";
            this.NoTitle = true;
            this.DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            mianCamera = Camera.main;
        }


        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnShowed()
        {
            base.OnShowed();
            this.OpenAR();
            // The tabs call OpenQR(true) and OpenQR(false) on the AR scanner, not this view's
            // OpenQR; OpenAR has already assigned ar just above.
            this.NavTags.ForeachChange(item =>
            {
                switch (item.index)
                {
                    case 0:  
                        if(this.ar!=null)
                        this.ar.OpenQR(true);
                        break;
                    case 1:
                        if (this.ar != null)
                            this.ar.OpenQR(false);
                        break;
                }
            },true);
        }

        public void OpenAR()
        {
            mianCamera.gameObject.SetActive(false);
            if (this.curItem != null)
            {
                this.curItem.Destroy();
            }

            this.ar = new ARScan(this);
            this.ar.Created(this.ViewPanel,()=>
            {
                this.ar.Show();
                // callback is checked only when the scanner finishes creating, so a callback
                // assigned after that point is never hooked to textback.
                if (callback != null)
                {
                    this.ar.textback += (string value)=>
                    {
                        this.callback(value);
                    };
                }
            });
            this.ar.callbcak += () =>
            {
                this.ar.GetComponent<Image>().enabled = false;
            };
            this.curItem = this.ar;
            IsARScan = true;
        }
        public void OpenQR(NavTagsItem item)
        {
            mianCamera.gameObject.SetActive(true);
            // Expects a scanner to be active already, since curItem is destroyed without a null
            // check.
            this.curItem.Destroy();
            QRScan value = new QRScan(this);
            value.Created(this.ViewPanel, () =>
            {
                value.Show();
                if (callback != null)
                {
                    value.callback += (string value1) =>
                    {
                        this.callback(value1);
                    };
                }
            });
            this.curItem = value;
            IsARScan = false;
        }

        public override void Back()
        {
            base.Back();
            // Only AR mode needs this teardown, because it is the mode that turned the main camera
            // off.
            if (this.IsARScan)
            {
                this.curItem.Destroy();
                mianCamera.gameObject.SetActive(true);
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            // Also removes a scene object named Clones when one exists.
            if (GameObject.Find("Clones"))
            {
                GameObject.DestroyImmediate(GameObject.Find("Clones").gameObject);
            }
        }

    }
}
