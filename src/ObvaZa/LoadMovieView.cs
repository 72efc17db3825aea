/*
 * Shows the download queue for knowledge points passed in a Layer, one row per point, and tracks
 * their progress. Show adds rows for new points and registers them with PublicController. When no
 * loader is running, it also starts DownLoadMultiLore, whose progress callback updates rows and
 * drops finished ones. Because the view is cached, the items dictionary persists across showings;
 * it maps lore ids to rows and blocks duplicates.
 */
namespace ObvaZa
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using UnityEngine;
    using UnityEngine.UI;
    using BralaDor;
    using RabbitSQLite;
    using UnityEngine.Events;

    public class LoadMovieView : ScrollView, IAutomationField
    {
        public LoadMovieView(string name) : base(name)
        {
            DontCache = false;
            TitleName = "下载";
        }
        [ViewField]
        private Button Load;
        [ViewField]
        private Button StartLoading;
        [ViewField]
        private RectTransform Content;
        [ViewField]
        private RectTransform Bottom;
        private GameObject LoreItem;
        Layer layer;



        Dictionary<int, LoreItem> items = new Dictionary<int, LoreItem>();

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            LoreItem = Content.GetChild(0).gameObject;
        }

        public override void Show()
        {
            base.Show();
            // Cached: a reopened view gets its new layer in data before Show.
            layer = data.GetData<Layer>();

            ViewWrapper.LoadingState(false);

            // When a loader is already running, only new rows are added and DownLoadMultiLore is
            // not called again.
            if (PublicController.LoaderUsing)
            {
                CreateItems(layer);
                return;
            }

            // An empty list only shows a notice; execution continues and still starts the download
            // call.
            if (layer.lst.Count == 0)
            {
                ModalUtility.NormalModal("当前没有正在缓存的知识点！");
            }

            CreateItems(layer);

            Controller.Call<PublicController>().DownLoadMultiLore((layer, process) =>
            {
                // Here layer is the single point being reported, not the field. The indexer
                // expects its id to have been added to items by CreateItems.
                items[layer.id].LoadingProcess(process);

                // At full progress the point leaves both the load list and the dictionary, so the
                // same id can be queued again later.
                if (process >= 1f)
                {
                    Controller.Call<PublicController>().ListRemoveLoad(layer);
                    items.Remove(layer.id);
                }
            });
        }

        void CreateItems(Layer layer)
        {
            // Names of ids already present are joined with trailing commas, so A and B give
            // "A,B,". They are reported together in one notice after the loop.
            string fail = string.Empty;
            foreach (var item in layer.lst)
            {
                if (!items.ContainsKey(item.id))
                {
                    GameObject obj = Content.AddChild(LoreItem);
                    LoreItem lore = new LoreItem(obj, DataModel.CreateDatas(item));
                    lore.Created(Content, lore.Show);
                    obj.SetActive(true);
                    items.Add(item.id, lore);
                    Controller.Call<PublicController>().ListAddLoad(item);
                }
                else
                {
                    fail += (item.name + ",");
                }
            }

            if (!string.IsNullOrEmpty(fail))
            {
                ModalUtility.NormalModal(string.Format("知识点:{0}正在下载或已下载完成请勿重复勾选!", fail));
            }
        }

        protected override void OnBacked()
        {
            base.OnBacked();
        }
    }
}
