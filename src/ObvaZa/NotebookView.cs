/*
 * Builds the favorites list from files saved under persistentDataPath/PersonalData/<user
 * ID>/Notebook/. Each file is loaded as a SourceInfo, and their tid values filter the LayerTree
 * rows from SourceSqlDataMger. The matching rows are turned into a three-level Layer tree. Each
 * second-level node becomes a button that opens NotebookLore with that node.
 */
using BralaDor;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace ObvaZa
{
    /// <summary>
    /// 笔记本页面
    /// </summary>
    public class NotebookView : ScrollView, IAutomationField
    {
        [ViewField]
        private GameObject CourseItem;

        public NotebookView(string name) : base(name)
        {
            TitleName = "我的收藏";
            DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            string DataPath = string.Format(Application.persistentDataPath + "/PersonalData/{0}/Notebook/", UserMger.Ins.User.ID);
            // Creating the folder first keeps GetFiles from throwing the first time a user opens
            // the screen. CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(DataPath);
            string[] filePaths = Directory.GetFiles(DataPath);
            // Files are sorted newest first by creation time.
            filePaths = filePaths.OrderByDescending(x => new FileInfo(x).CreationTime).ToArray();


            List<SourceInfo> sourceList = new List<SourceInfo>();
            // With no files, a modal is shown and the method returns early, leaving the CourseItem
            // template in place.
            if (filePaths.Length == 0)
            {
                ModalUtility.NormalModal("您当前还没有收藏的知识点");
                return;
            }

            foreach (string filepath in filePaths)
            {
                string fileName = Path.GetFileName(filepath);
                // The load path repeats the same user folder but without the persistentDataPath
                // prefix, and passes false as the second argument.
                SourceInfo item = RabbitUtility.LoadObject<SourceInfo>(string.Format("/PersonalData/{0}/Notebook/{1}",
                UserMger.Ins.User.ID, fileName), false);
                sourceList.Add(item);
            }
            List<int> lst = sourceList.Select(x => x.tid).ToList();
            // Each file adds one entry, so the list is non-empty whenever files were found.
            if (lst.Count > 0)
            {
                SourceSqlDataMger.Instance.Get<LayerTree>((LayerTree[] datas) =>
                {
                    // Rows are kept when their id3 matches a saved tid, so a saved tid of 12 keeps
                    // every row whose id3 is 12.
                    var layerDatas = datas.Where(x => lst.Contains(x.id3)).ToArray();
                    Layer layer = Layer.SqlDataToTreeData_Three(layerDatas);

                    foreach (Layer item1 in layer.lst)
                    {
                        foreach (Layer item in item1.lst)
                        {
                            GameObject go1 = UnityUtility.AddChild(scroll.content, CourseItem);
                            go1.SetActive(true);
                            go1.FindChild<Text>(string.Empty).text = item.name;
                            Debug.LogError(item.id + "_" + item.name);
                            go1.GetComponent<Button>().onClick.AddListener(() =>
                            {
                                // Each iteration captures its own node, so every button opens the
                                // node it was made for.
                                Controller.Call<Page>().ToNotebookLore(this, DataModel.CreateDatas(item));
                            });
                        }
                    }
                    // The template is destroyed inside the callback, after all clones are made.
                    Object.DestroyImmediate(CourseItem);
                });
            }
        }

      


        protected override void OnEnable()
        {
            base.OnEnable();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
        }
    }
}
