/*
 * A scroll view for an article body with a fixed title, never cached, adding no setup beyond its
 * base.
 */
using BralaDor;
using UnityEngine;

namespace ObvaZa {
    public class MajorMainBodyView : ScrollView, IAutomationField {
        public MajorMainBodyView(string name) : base(name) {
            TitleName = "文章正文";
            DontCache = true;
        }

        protected override void Initialize(GameObject go) {
            base.Initialize(go);
        }
    }
}
