/*
 * SearchData carries a dictionary that maps ids to display strings. SearchSelect reads a LayerInfo
 * for its title and a SearchData for its list, and feeds the display strings to the search field.
 * When an item is picked, it finds the matching id, passes the id and text to callBack and
 * navigates back.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BralaDor;
using RabbitSQLite;

namespace ObvaZa
{
    public class SearchData : SQLObject
    {
        public Dictionary<string, string> NormalData = new Dictionary<string, string>();
    }

    public class SearchSelect : ShareView, IAutomationField
    {
        [ViewField] SearchInputField SourceSearch;
        [ViewField] Button SourceSearchBtn;

        public SearchSelect(string name) : base(name)
        {
            this.DontCache = true;
            this.TitleName = string.Empty;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            var layer = data.GetData<LayerInfo>();
            TitleName = layer.Name;
            normalData = data.GetData<SearchData>();
            // Only the values are given to the search field, so the id has to be recovered by
            // reverse lookup on selection.
            SourceSearch.datas = normalData.NormalData.Values.ToList();
            SourceSearch.onItemSelect.AddListener((value) =>
            {
                string id = string.Empty;
                // Reverse lookup returns the first key whose value matches; for example, with
                // {"7":"Math"} picking "Math" yields "7". When no key matches, the id stays empty.
                foreach (var item in normalData.NormalData)
                {
                    if (item.Value == value)
                    {
                        id = item.Key;
                        break;
                    }
                }
                // The caller sets callBack before selection; when it is null the selection still
                // navigates back.
                callBack?.Invoke(id, value);
                ViewWrapper.Title.BackClick();
            });
            SourceSearchBtn.GetComponent<Button>().onClick.AddListener(() =>
            {

            });
        }

        protected override void OnShowed()
        {
            base.OnShowed();
        }

        public UnityEngine.Events.UnityAction<string, string> callBack;
        SearchData normalData;
    }
}
