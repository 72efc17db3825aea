/*
 * Lists movies in a recycled scroll view that pages forward when the user pulls past its end.
 * Initialize hooks the pull event to request page + 1 and loads the first page. The first load and
 * any search result go through InitInfinity, which appends to LstData, resizes the view and
 * rebinds rows. Later pages go through FlushInfinity. A non-empty search replaces the list and
 * turns paging off, and an empty one restores page 1.
 */
using UnityEngine;
using BralaDor;
using System.Collections.Generic;
using RabbitSQLite;
using UnityEngine.UI;
using System;

namespace ObvaZa
{
    public class ResLibMoviePanel : ResLibSourceView,IAutomationField
    {
        [ViewField]
        protected RabbitScrollRect MoviePanel;

        /// <summary>
        /// Holds the loaded movies. A row's index maps straight into this list.
        /// </summary>
        protected List<MovieInfo> LstData;

        int page = 1;
        string searchName = string.Empty;

        public ResLibMoviePanel(GameObject Item)
        {
            this.ahp = Item;
            LstData = new List<MovieInfo>();
        }

        public override void SearchSource(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                LstData.Clear();
                page = 1;
                // Clearing the list and returning to page 1 restores the unfiltered, pageable
                // view.
                this.MoviePanel.downFlushData = true;
                LoadNormalData();
                return;
            }

            Controller.Call<Routes>().GetMoviesInfo(name, delegate(MovieInfo[] infos)
            {
                // Search results are a single batch, so pulling no longer asks for more pages.
                MoviePanel.downFlushData = false;
                LstData.Clear();
                InitInfinity(infos);
            });
        }

        public override void LoadNormalData()
        {
            if (string.IsNullOrEmpty(searchName))
                searchName = "null";

            Controller.Call<Routes>().GetMovieInfoByPage(page, searchName, delegate(MovieInfo[] movies) { InitInfinity(movies); });
        }

        void InitInfinity(MovieInfo[] datas)
        {
            LstData.AddRange(datas);
            OnDataChange();
            this.MoviePanel.infinity.SetAmount(LstData.Count);
            this.MoviePanel.infinity.Init();
            // The -= / += pair keeps BindRow attached exactly once, however many times
            // InitInfinity runs.
            this.MoviePanel.infinity.updateChildrenCallback -= BindRow;
            this.MoviePanel.infinity.updateChildrenCallback += BindRow;

            if (onDataLoaded != null)
                onDataLoaded();
        }

        private void BindRow(int index, Transform trans)
        {
            // This guard skips any row whose index is at or past the list size.
            if (LstData.Count >= index + 1)
            {
                ImageInfo imageInfo = ImageInfo.MovieToImage(LstData[index]);
                new ImageInfoItem(trans.gameObject, DataModel.CreateDatas(imageInfo, LstData[index]));

            }
        }

        void FlushInfinity(MovieInfo[] datas)
        {
            LstData.AddRange(datas);
            OnDataChange();
            this.MoviePanel.infinity.SetAmount(LstData.Count);
            // Ends the pull-to-load state after the new rows have been added.
            this.MoviePanel.EndLoadData();
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            this.MoviePanel.downFlushData = true;
            this.MoviePanel.onFlushData += delegate()
            {
                // The page counter goes up before the reply arrives, and it is not rolled back if
                // the page comes back empty.
                page++;
                MovieInfo[] datas = null;

                Controller.Call<Routes>().GetMovieInfoByPage(page, searchName, delegate(MovieInfo[] movies) 
                {
                    datas = movies;
                    FlushInfinity(movies);
                });
            };
            LoadNormalData();
        }
    }
}
