/*
 * Test page whose School button fetches the school list, turns it into search-select data keyed by
 * school ID, and opens a search-select page; the chosen name is written back onto the button's
 * label.
 */
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class TestView : ScrollView, IAutomationField
    {
        [ViewField]
        private Button School;

        public TestView(string name) : base(name){
            TitleName = "测试页面";
            DontCache = true;
            NoTitle = true;
        }

        protected override void Initialize(GameObject go){
            base.Initialize(go);

            School.SetClick(schoolClick);
        }

        /// <summary>
        /// Set while a school request is in flight so repeated clicks are ignored; it is cleared
        /// when the reply arrives.
        /// </summary>
        private bool getData;

        private void schoolClick(Button arg0){
            if (getData) return;

            getData = true;

            Controller.Call<Routes>().GetSchool(x => {
                getData = false;

                SearchData info = new SearchData();
                LayerInfo title = new LayerInfo();

                title.Name = "选择学校";

                foreach (var item in x){
                    // Each school ID becomes a string key, with the school name as the shown
                    // value.
                    info.NormalData.Add(item.ID.ToString(), item.Name);
                }

                var searchSelect = Controller.Call<Page>().ToSearchSelect(this, DataModel.CreateDatas(title, info));
                searchSelect.callBack += (id, name) => { School.FindChild<Text>(string.Empty).text = name; };
            });
        }

        public override void Show(){
            base.Show();
        }
    }
}
