/*
 * Defines three SQLObject entity types for personalized levels, chapters and sections, plus an
 * uncached catalog view. On Initialize the view reads an asset bundle from its NormalData and
 * requests the level list from Routes. It clones LevelItem under Grid once per returned level,
 * gives the clone an icon and a name, and wires it to open the collapse view for that level.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;
using RabbitSQLite;

namespace ObvaZa
{
    /// <summary>
    /// 个性化层级数据库实体
    /// </summary>
    public class IndiviLevelInfo : SQLObject
    {
        /// <summary>
        /// 编号
        /// </summary>
        public int ID;

        /// <summary>
        /// 层级名
        /// </summary>
        public string CourseName;

        /// <summary>
        /// 用户ID
        /// </summary>
        public int Uid;

        /// <summary>
        /// 层级创建时间
        /// </summary>
        public string CreateTime;

        /// <summary>
        /// 源Id
        /// </summary>
        public int Sid;
    }

    /// <summary>
    /// 个性化章数据库实体
    /// </summary>
    public class IndiviChapterInfo : SQLObject
    {
        /// <summary>
        /// 章编号
        /// </summary>
        public int Zid;

        /// <summary>
        /// 章名
        /// </summary>
        public string ChapterName;

        /// <summary>
        /// 用户ID
        /// </summary>
        public int Uid;

        /// <summary>
        /// 章子创建时间
        /// </summary>
        public string CreateTime;
    }

    /// <summary>
    /// 个性化节数据库实体
    /// </summary>
    public class IndiviLoreInfo : SQLObject
    {
        /// <summary>
        /// 节编号
        /// </summary>
        public int LoreID;

        /// <summary>
        /// 所属章编号
        /// </summary>
        public int Zid;

        /// <summary>
        /// 节名
        /// </summary>
        public string name;

        /// <summary>
        /// 用户ID
        /// </summary>
        public int Uid;

        /// <summary>
        /// 节创建时间
        /// </summary>
        public string CreateTime;
    }

    /// <summary>
    /// 视图界面
    /// </summary>
    public class SchoolIndividualizationView : ScrollView, IAutomationField
    {
        [ViewField] RectTransform Grid;  // 入口
        [ViewField] GameObject LevelItem;// 知识框
        AssetBundle ab;

        public SchoolIndividualizationView(string name) : base(name)
        {
            this.DontCache = true;  //此界面不缓存
            this.TitleName = "知识目录";
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // Nothing here clears Grid, so each call appends another full set of level items.
            this.LoadNormalData();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            NormalData data1 = this.data.GetData<NormalData>();
            // The bundle must be stored before the request, because the callback loads every icon
            // from it.
            this.ab = data1.icos;
            Controller.Call<Routes>().GetIndividualizationCourses(delegate (IndiviLevelInfo[] data)
            {
                // With a null or empty list the view only shows a notice and builds no items.
                if (data == null || data.Length == 0)
                {
                    ModalUtility.NormalModal("当前目录未完善，敬请期待！");
                    return;
                }
                foreach (IndiviLevelInfo item in data)
                {
                    GameObject gameObject = UnityUtility.AddChild(Grid.transform, LevelItem);
                    // The sprite is looked up by the level ID as text; for example, ID 12 loads
                    // the asset "12".
                    Sprite sprite = ab.LoadAsset<Sprite>(item.ID.ToString());
                    if (sprite)
                    {
                        UnityUtility.FindChild<Image>(gameObject, string.Empty).sprite = sprite;
                    }
                    else
                    {
                        // Fallback picks a random icon name between "1" and the list length. For
                        // example, with 4 levels and Random.value 0.6 the index is 2.4; it stays
                        // 2.4 after clamping to [1, 4] and is truncated to "2". A value below 1 is
                        // lifted to 1.
                        float index = data.Length * UnityEngine.Random.value;
                        index = Mathf.Clamp(index, 1.0f, data.Length);
                        Debug.Log(index);
                        UnityUtility.FindChild<Image>(gameObject, string.Empty).sprite = ab.LoadAsset<Sprite>(((int)index).ToString());
                    }
                    UnityUtility.FindChild<Text>(gameObject, string.Empty).text = item.CourseName;
                    gameObject.SetActive(true);
                    // The foreach variable is captured fresh on each iteration, so each button
                    // passes its own level to the next view.
                    gameObject.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        Controller.Call<Page>().ToIndividualizationCollapseView(this, DataModel.CreateDatas(item));
                    });
                }
            });
        }
        public override void Show()
        {
            base.Show();
        }
    }
}
