using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    /// <summary>
    /// Empty title and DontCache, so Back destroys the page instead of caching it.
    /// </summary>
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

        protected override void OnShowed()
        {
            base.OnShowed();
            // The main camera stays off only while this page is shown.
            Camera.main.gameObject.SetActive(false);
        }

        protected override void OnBacked()
        {
            Camera.main.gameObject.SetActive(true);
        }
    }
}
