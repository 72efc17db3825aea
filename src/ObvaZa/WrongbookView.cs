/*
 * Lists the courses that hold saved wrong answers for the current user. Initialize loads every
 * AssessInfo file from the user's Wrongbook folder under the persistent data path, newest first.
 * It then loads the LayerTree rows whose id3 matches any saved Tid and builds a tree. Each
 * second-level node becomes a button that gathers the saved answers under it into a WrongLib and
 * opens the wrong-answer view with it.
 */
using UnityEngine;
using BralaDor;
using RabbitSQLite;
using UnityEngine.UI;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace ObvaZa
{
    /// <summary>
    /// Carries the selected answers to WrongAssessView through the view data.
    /// </summary>
    public class WrongLib : SQLObject
    {
        public List<AssessInfo> infos;
    }

    public class WrongbookView : ScrollView, IAutomationField
    {
        [ViewField]
        GameObject CourseItem;

        public WrongbookView(string name) : base(name){
            TitleName = "错题本";
            DontCache = true;
        }

        protected override void Initialize(GameObject go){
            base.Initialize(go);

            string persisdientPath = string.Format(@"{0}/PersonalData/{1}/Wrongbook/", Application.persistentDataPath, UserMger.Ins.User.ID);
            // Creating the folder first keeps GetFiles from failing for a user with no saved
            // answers yet.
            Directory.CreateDirectory(persisdientPath);
            string[] files = Directory.GetFiles(persisdientPath);

            // Files are sorted newest first by creation time, which sets the order of answers
            // within each course.
            files = files.OrderByDescending(x => (new FileInfo(x)).CreationTime).ToArray();

            List<AssessInfo> listInfos = new List<AssessInfo>();
            foreach (var item in files)
            {
                string fileName = Path.GetFileName(item);
                AssessInfo assessInfo = RabbitUtility.LoadObject<AssessInfo>(string.Format("/PersonalData/{0}/Wrongbook/{1}", UserMger.Ins.User.ID, fileName), false);
                listInfos.Add(assessInfo);
            }

            List<int> tids = listInfos.Select(x => x.Tid).ToList();

            // With no saved answers, no button is built and the CourseItem template is left in
            // place.
            if (tids.Count > 0){
                SourceSqlDataMger.Instance.Get<LayerTree>(datas =>{
                    var trees = datas.Where(x => tids.Contains(x.id3)).ToArray();

                    var totals = Layer.SqlDataToTreeData_Three(trees);

                    foreach (var item in totals.lst){
                        foreach (var item1 in item.lst){
                            var obj = UnityUtility.AddChild(scrollRect.content, CourseItem);
                            obj.SetActive(true);
                            obj.FindChild<Text>().text = item1.name;
                        
                            obj.GetComponent<Button>().onClick.AddListener(() => {
                                WrongLib wrongLib = new WrongLib();
                                wrongLib.infos = new List<AssessInfo>();

                                foreach (var item2 in item1.lst){
                                    foreach (var item3 in item2.lst){
                                        // Answers are matched by their Tid against the ids of the
                                        // third-level nodes under the clicked course.
                                        wrongLib.infos.AddRange(listInfos.Where(x => x.Tid == item3.id).ToArray());
                                    }
                                }

                                Controller.Call<Page>().ToWrongAssessView(this, DataModel.CreateDatas(wrongLib));
                            });
                        }
                    }
                    // The template is removed only after all clones have been made.
                    Object.DestroyImmediate(CourseItem);
                });
            }
        }

        protected override void OnEnable(){
            base.OnEnable();
        }

        public override void LoadNormalData(){
            base.LoadNormalData();
        }
    }
}
