/*
 * Maintenance page with a fixed title; it sets DontBack, leaves caching on and adds nothing to
 * base initialization.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{
    public class UpdatingView : ScrollView, IAutomationField
    {
        public UpdatingView(string name) : base(name){
            TitleName = "维护中！！！";
            DontBack = true;
            DontCache = false;
        }

        protected override void Initialize(GameObject go){
            base.Initialize(go);
        }
    }
}
