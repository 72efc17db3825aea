/*
 * Scroll view that only sets a fixed title and turns off caching; Initialize adds nothing beyond
 * the base.
 */
using BralaDor;
using UnityEngine;

namespace ObvaZa {
	public class LookAssessView: ScrollView,IAutomationField
	{
		public LookAssessView(string name):base(name)
		{
			TitleName = "梁钢筋绑扎施工工艺";
            DontCache = true;
		}
		protected override void Initialize(GameObject go)
		{
			base.Initialize(go);
		}
    }
}
