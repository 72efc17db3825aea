/*
 * An AR screen built on the scroll view: while it is shown the main camera's object is
 * deactivated, and going back reactivates it.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class ARView : ScrollView , IAutomationField
    {
        public ARView(string name) : base(name)
        {
            TitleName = string.Empty;
            DontCache = true;
        }


        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

        }

        private GameObject mainCameraObject;

        protected override void OnShowed()
        {
            base.OnShowed();
            // The object is stored because Camera.main only finds enabled cameras, so it could not
            // be looked up again once deactivated.
            mainCameraObject = Camera.main.gameObject;
            mainCameraObject.SetActive(false);
        }

        protected override void OnBacked()
        {
            if (mainCameraObject != null)
                mainCameraObject.SetActive(true);
        }
    }
}
