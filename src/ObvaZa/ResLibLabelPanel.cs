/*
 * Lists labels in a recycled scroll view and loads more pages as the user pulls past the bottom.
 * LoadNormalData fetches the current page, and InitInfinity appends it, resizes the scroll view
 * and binds rows. Pulling down requests the next page, which FlushInfinity appends. SearchSource
 * either swaps the list for search results, with pull-to-load turned off, or resets to page 1 when
 * the search text is empty. After each change the label names are published to onSourceUpdate.
 */
using UnityEngine;
using BralaDor;
using System.Collections.Generic;
using RabbitSQLite;
using UnityEngine.UI;
using System;

namespace ObvaZa
{
    public class ResLibLabelPanel : ResLibSourceView,IAutomationField
    {
        [ViewField]
        protected RabbitScrollRect LabelPanel;

        /// <summary>
        /// Holds every loaded label in display order. BindRow uses a row's index to pick its entry
        /// here.
        /// </summary>
        protected List<LabelInfo> LstData;

        int page = 1;
        string searchName = string.Empty;

        public ResLibLabelPanel(GameObject Item)
        {
            this.ahp = Item;
            LstData = new List<LabelInfo>();
        }

        public override void SearchSource(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                LstData.Clear();
                page = 1;
                // Pull-to-load is turned back on because a search turns it off.
                this.LabelPanel.downFlushData = true;
                LoadNormalData();
                return;
            }

            Controller.Call<Routes>().GetLabelsInfo(name, delegate(LabelInfo[] infos)
            {
                // Search results replace the list in one go, so pull-to-load is turned off.
                LabelPanel.downFlushData = false;
                LstData.Clear();
                InitInfinity(infos);
            });
        }

        public override void LoadNormalData()
        {
            if (string.IsNullOrEmpty(searchName))
                searchName = "null";

            Controller.Call<Routes>().GetLabelInfoByPage(page, searchName, delegate(LabelInfo[] datas) { InitInfinity(datas); });
        }

        public override void OnDataChange()
        {
            List<string> titles = new List<string>();
            foreach (LabelInfo info in LstData)
            {
                titles.Add(info.name);
            }
            if (onSourceUpdate != null)
                onSourceUpdate(titles.ToArray());
        }

        void InitInfinity(LabelInfo[] datas)
        {
            LstData.AddRange(datas);

            OnDataChange();

            this.LabelPanel.infinity.SetAmount(LstData.Count);
            this.LabelPanel.infinity.Init();
            // Removing the handler before adding it keeps repeated InitInfinity calls from binding
            // each row more than once.
            this.LabelPanel.infinity.updateChildrenCallback -= BindRow;
            this.LabelPanel.infinity.updateChildrenCallback += BindRow;

            if (onDataLoaded != null)
                onDataLoaded();
        }

        private void BindRow(int index, Transform trans)
        {
            // Rows beyond the loaded data are left unbound.
            if (LstData.Count >=index+1 )
            {
                ImageInfo imageInfo = ImageInfo.LabelToImage(LstData[index]);
                 new ImageInfoItem(trans.gameObject, DataModel.CreateDatas(imageInfo, LstData[index]));
            }
        }

        void FlushInfinity(LabelInfo[] datas)
        {
            LstData.AddRange(datas);
            OnDataChange();
            this.LabelPanel.infinity.SetAmount(LstData.Count);
            // Ends the pull-to-load state so the next pull can request another page.
            this.LabelPanel.EndLoadData();
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            this.LabelPanel.downFlushData = true;
            this.LabelPanel.onFlushData += delegate()
            {
                // The page number goes up before the request, whether or not it returns any
                // labels.
                page++;
                LabelInfo[] datas = null;

                Controller.Call<Routes>().GetLabelInfoByPage(page, searchName, delegate(LabelInfo[] labels) 
                {
                    datas = labels;
                    FlushInfinity(labels);
                });
            };

            LoadNormalData();
        }
    }

}
