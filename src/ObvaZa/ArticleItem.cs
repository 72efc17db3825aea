using BralaDor;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    /// <summary>
    /// One article of a lore point in the right panel of CopySelectLorePoint: its title and the
    /// check toggle that picks it.
    /// </summary>
    public class ArticleItem : ViewItem, IAutomationField
    {
        [ViewField]
        private Text Title;
        [ViewField]
        private Toggle Check;

        private ArticleMenuInfo info;

        public ArticleItem(ArticleMenuInfo info)
        {
            this.info = info;
        }

        protected override void Initialize(UnityEngine.GameObject go)
        {
            base.Initialize(go);
            Title.text = info.Title;
        }

        public void SetGroup(ToggleGroup group)
        {
            Check.group = group;
        }

        public void SetToggleEvent(UnityAction<bool> action)
        {
            Check.onValueChanged.AddListener(action);
        }

        public void Selected()
        {
            Check.isOn = true;
        }
    }
}
