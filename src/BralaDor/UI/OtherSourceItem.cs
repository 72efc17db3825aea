using UnityEngine;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>Row of one document of an "other" source: its name, size and date; a tap opens its download.</summary>
    public class OtherSourceItem : ViewItem, IAutomationField
    {
        [ViewField]
        private Text Name;
        [ViewField]
        private Text Size;
        [ViewField]
        private Text Time;

        public OtherSourceItem(DataModel data)
        {
            this.data = data;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            ObvaZa.OtherInfo info = data.GetData<ObvaZa.OtherInfo>();
            Name.text = info.names;
            Size.text = info.sizes;
            Time.text = info.createtime;
            // A tap opens the file's download view with this row's OtherInfo.
            ahp.GetComponent<Button>().onClick.AddListener(() => Controller.Call<ObvaZa.Page>().ToLoadSourceView(null, data));
        }
    }
}
