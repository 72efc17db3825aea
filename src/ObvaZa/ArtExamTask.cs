/*
 * Page for setting up an art exam task: pick a library, a course, an exam mode, the lores to draw
 * from, and a set of question-type items. Choosing a library fills the course dropdown, and
 * choosing a course loads that course's questions for the current user. Choosing lores narrows
 * those questions, and each change is pushed to the type items through FlushAmount. Next validates
 * the type items, randomizes each one and opens the preview.
 */
using BralaDor;
using RabbitSQLite;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa {
    public class ArtExamTask : ScrollView, IAutomationField {

        [ViewField]
        private Dropdown LibType;

        [ViewField]
        private Dropdown Course;

        [ViewField]
        private Dropdown ExamType;

        [ViewField]
        private Button SelectLores;

        [ViewField]
        private Button Add;

        [ViewField]
        private Button RandomCreate;

        [ViewField]
        private Button Next;

        [ViewField]
        private RectTransform TypeContent;

        [ViewField]
        private Text RandomScoreText;

        /// <summary>
        /// Created once in Initialize; the handlers below write the user's choices into it.
        /// </summary>
        private ArtExamInfo info;

        /// <summary>
        /// All questions of the current course, as last returned for it; loreClick filters from
        /// this.
        /// </summary>
        private ArtExamAssess[] assessArray;
        /// <summary>
        /// The subset currently offered to type items: equal to assessArray after a course loads,
        /// and narrowed after lores are chosen. New items take their counts from it.
        /// </summary>
        private ArtExamAssess[] tempArray;

        private List<ArtTypeItem> typeList = new List<ArtTypeItem>();

        public ArtExamTask(string name) : base(name) {
            DontCache = true;
            TitleName = string.Empty;
        }

        protected override void Initialize(GameObject go) {
            base.Initialize(go);

            info = new ArtExamInfo();
            info.libType = 0;
            info.examType = 0;
            info.loreList = new List<LoreMenuInfo>();
            // Added to data before any navigation, so the lore selector opened with data reads and
            // updates this same object.
            data.AddData(info);

            LibType.onValueChanged.AddListener(onTypeChanged);
            Course.onValueChanged.AddListener(courseChanged);
            ExamType.onValueChanged.AddListener(onExamTypeChanged);

            SelectLores.SetClick(loreClick);
            Add.SetClick(addClick);
            RandomCreate.SetClick(createClick);
            Next.SetClick(nextClick);

            // onTypeChanged(0) fills courseLayer synchronously, and its courseChanged(0) then
            // indexes into it. Both assume the local library has at least one course.
            onTypeChanged(0);
        }

        /// <summary>
        /// Builds info.types from every item and opens the preview. If any item is invalid, the
        /// page stays and info.types is unchanged, though items checked before it have already had
        /// GetRandom run.
        /// </summary>
        private void nextClick(Button obj) {
            List<ArtTypeInfo> types = new List<ArtTypeInfo>();

            foreach (var item in typeList) {
                if (!item.GetItemIsValid()) {
                    ModalUtility.NormalModal("请核对任务信息");
                    return;
                }
                item.Info.GetRandom();
                types.Add(item.Info);
            }
            info.types = types;
            Debug.LogError(types);
            Controller.Call<Page>().ToArtExamPreview(this, data);
        }

        //制作试卷
        private void createClick(Button obj) {
            // Same validation and randomizing as nextClick, but it only stores info.types and
            // stays on this page.
            List<ArtTypeInfo> types = new List<ArtTypeInfo>();

            foreach (var item in typeList) {
                if (!item.GetItemIsValid()) {
                    ModalUtility.NormalModal("请核对任务信息");
                    return;
                }
                item.Info.GetRandom();
                types.Add(item.Info);
            }
            info.types = types;
            Debug.LogError(types);
        }

        /// <summary>
        /// Takes the course at the given index from whichever list matches the library dropdown,
        /// then requests its questions. The answer replaces both arrays, so a lore filter applied
        /// earlier is dropped while info.loreList keeps its entries.
        /// </summary>
        private void courseChanged(int arg0) {
            bool local = true;
            if (LibType.value == 0) {
                info.courseID = info.courseLayer[arg0].id1;
                info.courseName = info.courseLayer[arg0].name1;
            }
            else {
                local = false;
                info.courseID = info.courseMenu[arg0].CourseID;
                info.courseName = info.courseMenu[arg0].Name;
            }

            // local tells the route which source the course ID belongs to; the result arrives in
            // the callback.
            Controller.Call<Routes>().GetAssessInfoByCourse(UserMger.Ins.User.ID, info.courseID, local, (ArtExamAssess[] assess) => {
                assessArray = tempArray = assess;
                FlushTypeItems(assess);
            });
        }

        private void FlushTypeItems(ArtExamAssess[] assess) {
            foreach (var item in typeList) {
                item.FlushAmount(assess);
            }
        }

        private void addClick(Button obj) {
            // Creation is asynchronous; the item joins typeList and gets counts only once its view
            // exists.
            ArtTypeItem item = new ArtTypeItem();
            item.Created(TypeContent, () => {
                typeList.Add(item);
                item.Show();
                // Uses the current filtered array, so a new item matches the lores already chosen.
                item.FlushAmount(tempArray);
                item.action = ScoreChanged;
                item.deleteAction = (backItem) => {
                    typeList.Remove(backItem);
                };
            });
        }

        /// <summary>
        /// Total of score times count over all items; for example, items of 5 points x 4 and 10
        /// points x 2 give 40.
        /// </summary>
        private void ScoreChanged() {
            int total = 0;
            foreach (var item in typeList) {
                total += item.Info.assessScore * item.Info.num;
            }
            RandomScoreText.text = total.ToString();
        }

        /// <summary>
        /// Opens the lore selector and, when it reports back, keeps only questions whose LoreID is
        /// among the chosen lores, grouped in selection order. With lores 3 and 7, questions of
        /// lore 3 come first, then those of lore 7; an empty selection leaves every item with no
        /// questions.
        /// </summary>
        private void loreClick(Button obj) {
            ExamLoreSelect select = Controller.Call<Page>().ToExamLoreSelect(this, data);
            select.action += (List<LoreMenuInfo> datas) => {
                info.loreList = datas;
                List<ArtExamAssess> temp = new List<ArtExamAssess>();
                foreach (var lore in info.loreList) {
                    temp.AddRange(assessArray.Where(x => x.LoreID == lore.ID));
                }
                tempArray = temp.ToArray();
                foreach (var item in typeList) {
                    item.FlushAmount(temp.ToArray());
                }
            };
        }

        private void onExamTypeChanged(int arg0) {
            info.examType = arg0;
        }

        /// <summary>
        /// The local library (0) is read synchronously. Any other value loads the course menu from
        /// the web, and courseID is set inside the callback. In both cases the first course becomes
        /// current without raising Course.onValueChanged, and its questions are loaded.
        /// </summary>
        private void onTypeChanged(int arg0) {
            info.libType = arg0;
            switch (arg0) {
                case 0:
                    Course.options.Clear();
                    info.courseLayer = SourceSqlDataMger.Instance.GetLayer1();
                    foreach (var item in info.courseLayer) {
                        Course.options.Add(new Dropdown.OptionData() { text = item.name1 });
                    }
                    info.courseID = info.courseLayer[0].id1;
                    info.courseName = info.courseLayer[arg0].name1;
                    Course.SetValueWithoutNotify(0);
                    Course.RefreshShownValue();
                    courseChanged(0);
                    break;
                default:
                    // The web list arrives later, and until then the dropdown still shows the
                    // previous options. courses[0] assumes at least one course.
                    Controller.Call<Routes>().GetCourseMenu((courses) => {
                        info.courseMenu = courses;
                        Course.options.Clear();
                        foreach (var item in courses) {
                            Course.options.Add(new Dropdown.OptionData() { text = item.Name });
                        }
                        info.courseID = courses[0].CourseID;
                        info.courseName = courses[0].Name;
                        Course.SetValueWithoutNotify(0);
                        Course.RefreshShownValue();
                        courseChanged(0);
                    });
                    break;
            }
        }

        protected override void OnShowed() {
            base.OnShowed();
        }
    }
}
