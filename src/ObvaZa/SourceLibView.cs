/*
 * Resource library page with a search box and a tab bar. Each tab's panel is created on first
 * selection, kept in navView by tab index and refreshed with OnDataChange on later selections.
 * viewPanel holds the panel selected last, and the search button sends its text to that panel. Tab
 * 0's panel is created only while initart is true, which page data with index 0 or any earlier
 * panel creation sets.
 */
using UnityEngine;
using BralaDor;
using RabbitSQLite;
using System.Linq;
using UnityEngine.UI;
using System.Collections.Generic;

namespace ObvaZa
{
    public class SourceLibView : ScrollView, IAutomationField
    {
        /// <summary>
        /// 搜索栏
        /// </summary>
        [ViewField]
        SearchInputField SourceSearch;

        [ViewField]
        Button SourceSearchBtn;
        /// <summary>导航菜单</summary>
        [ViewField]
        NavTags NavTags;

        /// <summary>
        /// Tab selected on open, taken from NormalData.index; it stays 0 when the page data has
        /// none.
        /// </summary>
        int navIndex;

        [ViewField]
        NavTags Filter;

        [ViewField]                                                                      
        RabbitScrollRect LabelPanel;

        [ViewField]
        RabbitScrollRect MoviePanel;

        Dictionary<int, ResLibSourceView> navView;

        ResLibSourceView viewPanel;

        public SourceLibView(string name) : base(name)
        {
            TitleName = "资源库";
            navView = new Dictionary<int, ResLibSourceView>();
            
            DontCache = true;
        }


        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            // Searches within whichever panel was selected last.
            SourceSearchBtn.GetComponent<Button>().onClick.AddListener(() =>
            {
                viewPanel.SearchSource(SourceSearch.GetText());
            });

            ahp.SetActive(true);
            NormalData nData = data.GetData<NormalData>();
            bool initart = false;
            if (nData != null)
            {
                navIndex = nData.index;
                if (navIndex == 0)
                {
                    initart = true;
                }
            }

            // Tab indexes 0 to 3 map to the article, label, movie and other panels. Opening on tab
            // 2 creates that panel and sets initart, so a later click on tab 0 creates the article
            // panel.
            NavTags.ForeachChange(item =>
            {
                if (navView.ContainsKey(item.index))
                {
                    viewPanel = navView[item.index];
                    viewPanel.OnDataChange();
                }
                else
                {
                    if (item.index == 0)
                    {
                        if (!initart)
                            return;
                        viewPanel = new ResLibArticlePanel(item.Panel.gameObject);                   
                        viewPanel.onDataLoaded += () => { RabbitUtility.WaitFrame(ViewWrapper.WaitShow); };
                    }
                    if (item.index == 1)
                    {
                        
                        viewPanel = new ResLibLabelPanel(item.Panel.gameObject);
                        viewPanel.onDataLoaded += () => { RabbitUtility.WaitFrame(ViewWrapper.WaitShow); };
                    }

              
                    if (item.index == 2)
                    {
                        
                        viewPanel = new ResLibMoviePanel(item.Panel.gameObject);
                        // The movie panel refreshes itself when its data arrives; the article and
                        // label panels instead ask the wrapper to show after a frame.
                        viewPanel.onDataLoaded += () => { viewPanel.OnDataChange(); };
                    }

                    if (item.index == 3)
                    {
                        
                        viewPanel = new ResLibOtherPanel(item.Panel.gameObject);
                        viewPanel.onDataLoaded += () => { };
                    }
                    viewPanel.Create();
                    navView.Add(item.index, viewPanel);
                    initart = true;
                }
               
            });
            NavTags.items[navIndex].Select();

            if (ViewPanel != null)
            {
                viewPanel.OnDataChange();
            }

           
        }
        /// <summary>
        /// Only source types at positions 0, 1 and 6 name tabs, with position 6 naming tab 2; other
        /// positions are ignored.
        /// </summary>
        void InitNav(SourceType[] datas)
        {
            for (int i = 0; i < datas.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        NavTags.items[i].SetText(datas[i].Name);
                        break;
                    case 1:

                        NavTags.items[i].SetText(datas[i].Name);
                        break;
                    case 6:
                        NavTags.items[2].SetText(datas[i].Name);
                        break;
                    default:
                        break;
                }

            }

        }

        protected override void OnShowed()
        {
            base.OnShowed();

        }
    }
}
