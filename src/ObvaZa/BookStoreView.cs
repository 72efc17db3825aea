/*
 * Shows a store screen with a library panel and a bookshelf panel, switched by the Nav tags.
 * Initialize fills LibraryPanel once with a single BookLibraryPanel. It also registers a tab
 * handler that clears and refills BookShelfPanel each time tab 1 is chosen; tab 0 and other
 * indexes change nothing here.
 */
using EasyAR;
using BralaDor;
using RabbitSQLite;
using RabbitSQLite.Rabbit;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class BookStoreView : ScrollView, IAutomationField
    {
        public BookStoreView(string name):base(name)
        {
            this.TitleName = "书城";
            DontCache = true;
        }

        [ViewField]
        RectTransform LibraryPanel;
        [ViewField]
        RectTransform BookShelfPanel;

        [ViewField]
        NavTags Nav;

        bool _localdata;
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            this.customAction+= (view)=> 
            {
                TitleView title = view as TitleView;
            };
            Nav.ForeachChange(item =>
            {
                switch(item.index)
                {
                    case 0:
                        break;
                    case 1:
                        // Every switch to tab 1 rebuilds the three shelf items under
                        // BookShelfPanel.
                        BookShelfPanel.ClearImmediate();
                        FlushBookShelfPanel(BookShelfPanel);
                        break;
                    default:
                        break;
                }
            },true);
            FlushLibraryPanel(LibraryPanel);
        }

        protected override void OnShowed()
        {
            base.OnShowed();
        }

        bool CheckDataChangeOrNotHave()
        {
            return _localdata;
        }
        //书库
        void FlushLibraryPanel(Transform parent)
        {
            // The loop runs exactly once, creating one BookLibraryPanel under parent and showing
            // it once it has been created.
            for (int i = 0; i < 1; i++)
            {
                BookLibraryPanel view = new BookLibraryPanel(this, null);
                view.Created(parent,
                    view.Show);
            }
        }
        //书架
        void FlushBookShelfPanel(Transform parent)
        {
            // Adds three BookInfoItem entries built with null data. Without the clearing in the
            // tab handler, each visit to tab 1 would add three more.
            for (int i = 0; i < 3; i++)
            {
                BookInfoItem view = new BookInfoItem(null);
                view.Created(parent,
                    view.Show);
            }
        }
    }
}
