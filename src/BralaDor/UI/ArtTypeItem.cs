using System.Collections.Generic;
using System.Linq;
using ObvaZa;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// One group of a random art examination: a question type (Type), how many questions (Num) and
    /// the score of each (Score), over the questions of that type given by FlushAmount (their count
    /// in Amount). Changing the numbers raises action; Delete raises deleteAction and removes it.
    /// </summary>
    public class ArtTypeItem : ViewItem, IAutomationField
    {
        [ViewField]
        private Dropdown Type;
        [ViewField]
        private InputField Num;
        [ViewField]
        private InputField Score;
        [ViewField]
        private Text Amount;
        [ViewField]
        private Button Delete;

        /// <summary>The group as the examination stores it.</summary>
        public ArtTypeInfo Info = new ArtTypeInfo();
        public UnityAction action;
        public UnityAction<ArtTypeItem> deleteAction;

        ArtExamAssess[] assess = new ArtExamAssess[0];
        List<int> types = new List<int>();

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            Type.onValueChanged.AddListener(index => Refresh());
            Num.onValueChanged.AddListener(value => Changed());
            Score.onValueChanged.AddListener(value => Changed());
            Delete.onClick.AddListener(() =>
            {
                if (deleteAction != null)
                    deleteAction(this);
                Destroy();
                if (action != null)
                    action();
            });
        }

        /// <summary>Sets the questions to choose from; the type list and the count follow.</summary>
        public void FlushAmount(ArtExamAssess[] assess)
        {
            this.assess = assess ?? new ArtExamAssess[0];
            int selected = types.Count > Type.value ? types[Type.value] : -1;
            types = this.assess.Select(x => x.Type).Distinct().OrderBy(x => x).ToList();
            Type.options.Clear();
            foreach (int t in types)
                Type.options.Add(new Dropdown.OptionData(t.ToString()));
            int index = types.IndexOf(selected);
            Type.value = index < 0 ? 0 : index;
            Type.RefreshShownValue();
            Refresh();
        }

        void Refresh()
        {
            Info.type = types.Count > Type.value ? types[Type.value] : 0;
            Info.assessArray = assess.Where(x => x.Type == Info.type).ToArray();
            Amount.text = Info.assessArray.Length.ToString();
            Changed();
        }

        void Changed()
        {
            int num, score;
            Info.num = int.TryParse(Num.text, out num) ? num : 0;
            Info.assessScore = int.TryParse(Score.text, out score) ? score : 0;
            if (action != null)
                action();
        }

        /// <summary>True when the group asks for at least one question, no more than there are, at a score above 0.</summary>
        public bool GetItemIsValid()
        {
            return Info.num > 0 && Info.assessArray != null && Info.num <= Info.assessArray.Length && Info.assessScore > 0;
        }
    }
}
