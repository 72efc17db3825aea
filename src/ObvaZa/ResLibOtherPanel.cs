/*
 * Lists "other" resource files in a recycled scroll view and pages forward on pull-down. Records
 * with a null `entensions` field are dropped before they enter LstData, so the row count and the
 * bound data stay in step. Search results replace the list and turn off paging. An empty search
 * resets to page 1 and reloads.
 */
using UnityEngine;
using BralaDor;
using System.Collections.Generic;
using RabbitSQLite;
using System.Linq;
using System;

namespace ObvaZa
{
    public class ResLibOtherPanel : ResLibSourceView, IAutomationField
    {
        [ViewField]
        protected RabbitScrollRect OtherPanel;
        [ViewField]
        RectTransform Content;

        /// <summary>
        /// Holds only records with non-null `entensions`. Row indexes in BindRow refer to this
        /// filtered list.
        /// </summary>
        protected List<OtherInfo> LstData;

        int page = 1;
        string searchName = string.Empty;

        public ResLibOtherPanel(GameObject Item)
        {
            this.ahp = Item;
            LstData = new List<OtherInfo>();
        }

        public override void SearchSource(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                LstData.Clear();
                page = 1;
                // Pull-to-load is turned back on for the unfiltered list.
                this.OtherPanel.downFlushData = true;
                LoadNormalData();
                return;
            }

            Controller.Call<Routes>().GetOtherInfoBySearch(name, delegate(OtherInfo[] infos)
            {
                // Pull-to-load is turned off while search results are shown.
                OtherPanel.downFlushData = false;
                LstData.Clear();
                InitInfinity(infos);
            });
        }

        public override void LoadNormalData()
        {
            // The base loading runs before this panel requests its own page.
            base.LoadNormalData();

            if (string.IsNullOrEmpty(searchName))
                searchName = "null";
            Controller.Call<Routes>().GetOtherInfoByPage(page, searchName, delegate(OtherInfo[] datas) { InitInfinity(datas); });
          
        }

        void InitInfinity(OtherInfo[] datas)
        {
            // Example: a page of 10 records with 2 null extensions adds 8 entries, and the view is
            // sized to 8 more rows.
            LstData.AddRange(datas.Where(x => x.entensions != null));
            OnDataChange();
            this.OtherPanel.infinity.SetAmount(LstData.Count);
            this.OtherPanel.infinity.Init();
            // Detaching before attaching prevents duplicate binding when the list is
            // re-initialised.
            this.OtherPanel.infinity.updateChildrenCallback -= BindRow;
            this.OtherPanel.infinity.updateChildrenCallback += BindRow;

            if (onDataLoaded != null)
                onDataLoaded();
        }

        private void BindRow(int index, Transform trans)
        {
            if (LstData.Count >= index + 1)
            {
                ImageInfo imageInfo = ImageInfo.OtherToImage(LstData[index]);
                new ImageInfoItem(trans.gameObject, DataModel.CreateDatas(imageInfo, LstData[index]));

            }
        }

        void FlushInfinity(OtherInfo[] datas)
        {
            // Scroll-loaded pages are appended with the same entensions filter as the first load.
            LstData.AddRange(datas.Where(x => x.entensions != null));
            OnDataChange();
            this.OtherPanel.infinity.SetAmount(LstData.Count);
            // Ends the pull-to-load state so another page can be requested.
            this.OtherPanel.EndLoadData();
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            this.OtherPanel.downFlushData = true;
            this.OtherPanel.onFlushData += delegate()
            {
                // The page is incremented before the request and stays incremented even if the
                // reply is empty.
                page++;
                OtherInfo[] datas = null;

                Controller.Call<Routes>().GetOtherInfoByPage(page, searchName, delegate(OtherInfo[] others) 
                {
                    datas = others;
                    FlushInfinity(others);
                });
            };

            LoadNormalData();

        }

    }
}
