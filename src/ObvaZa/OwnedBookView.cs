/*
 * Displays an owned e-book: name, author, chapter count, and one OwnedChapter per chapter under
 * Collapse, beside a sliding example-sentence panel. Initialize records the current view size and
 * a rate of 5/6, narrows ContentPanel, and binds the toggle and buttons. The static
 * WordPanelAction lets other code push a SmallPointInfo whose WordPanel text is then shown.
 * ShowToggle slides the word panel in while scaling the contents panel to zero, or the reverse.
 */
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.UI;
namespace ObvaZa
{
    /// <summary>
    /// 已拥有电子书界面
    /// </summary>
    public class OwnedBookView : ShareView, IAutomationField
    {
        [ViewTreeField("ViewPanel/Viewport/Content")]
        private RectTransform Main;
        /// <summary>
        /// 例句界面
        /// </summary>
        [ViewTreeField("ViewPanel/Viewport/Content/Main")]
        private RectTransform WordPanel;
        /// <summary>
        /// 目录和书签界面
        /// </summary>
        [ViewTreeField("ViewPanel/Viewport/Content/Main")]
        private RectTransform ContentPanel;
        [ViewTreeField("ViewPanel/Viewport/Content/Main/ContentPanel/Viewport/Content/BookMsg")]
        private Image BookIco;
        [ViewTreeField("ViewPanel/Viewport/Content/Main/ContentPanel/Viewport/Content/BookMsg")]
        private Text BookNameTxt;
        [ViewTreeField("ViewPanel/Viewport/Content/Main/ContentPanel/Viewport/Content/BookMsg")]
        private Text AuthorTxt;
        [ViewTreeField("ViewPanel/Viewport/Content/Main/ContentPanel/Viewport/Content/BookMsg")]
        private Text ChapterTxt;
        [ViewTreeField("ViewPanel/Viewport/Content/Main/ContentPanel/Viewport/Content")]
        private RectTransform Collapse;
        [ViewTreeField("ViewPanel/Viewport/Content/Main/WordPanel/Viewport/Content")]
        private Button OnlineClassBtn;
        [ViewTreeField("ViewPanel/Viewport/Content/Main/WordPanel/Viewport/Content")]
        private Button DownloadBtn;
        [ViewTreeField("ViewPanel/Viewport/Content/Main/WordPanel/Viewport/Content")]
        private Button ExercisesBtn;
        [ViewTreeField("ViewPanel/Viewport/Content/Main/WordPanel/Viewport/Content")]
        private Text WordText;
        [ViewTreeField("ViewPanel/Viewport/Content/Main/ContentPanel/Viewport")]
        private NavTags NavTags;
        [ViewTreeField("ViewPanel/Viewport/Content/Main/WordPanel")]
        private Toggle ShowToggle;
        private Vector2 MainSize;
        private float rate;
        /// <summary>
        /// Static, so it always points at UpdateWordPanel of the most recently initialized
        /// instance.
        /// </summary>
        public static UnityEngine.Events.UnityAction<DataModel> WordPanelAction;
        public OwnedBookView(string name) : base(name)
        {
            TitleName = "教材";
            DontCache = true;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            WordPanelAction = UpdateWordPanel;
            MainSize = ViewWrapper.GetCurrentSize();
            // Five sixths of the view width is the distance the word panel slides.
            rate = 5f / 6f;
            BindListener();
            // Switching tabs only logs the tab's label for indexes 0 to 2; other indexes do
            // nothing.
            NavTags.ForeachChange((NavTagsItem item) =>
            {
                switch (item.index)
                {
                    case 0:
                        UnityEngine.Debug.Log("目录");
                        break;
                    case 1:
                        UnityEngine.Debug.Log("书签");
                        break;
                    case 2:
                        UnityEngine.Debug.Log("笔记");
                        break;
                    default:
                        break;
                }
            }, true);
        }
        public override void Show()
        {
            base.Show();
            OwnedBookInfo info = data.GetData<OwnedBookInfo>();
            BookNameTxt.text = info.Name;
            AuthorTxt.text = info.Author;
            // The chapter count is formatted into the label, so 12 gives "共12章".
            ChapterTxt.text = string.Format("共{0}章", info.ChapterCount);
            // Every call to Show adds a new OwnedChapter row for each chapter in the book.
            for (int i = 0; i < info.Chapters.Count; i++)
            {
                OwnedChapter chapter = new OwnedChapter(DataModel.CreateDatas(info.Chapters[i]));
                chapter.Created(Collapse, chapter.Show);
            }
        }
        private void BindListener()
        {
            // The right edge is pulled in by a sixth of the width: for a width of 1080,
            // offsetMax.x is -1080 × (1 - 5/6) = -180.
            ContentPanel.offsetMax = new Vector2(-MainSize.x * (1 - rate), 0);
            ShowToggle.onValueChanged.AddListener((bool click) =>
            {
                if (click)
                {
                    WordPanelShow();
                    // Scaling to zero hides the contents panel without deactivating it, and scale
                    // one brings it back.
                    ContentPanel.localScale = Vector3.zero;
                }
                else
                {
                    WordPanelHide();
                    ContentPanel.localScale = Vector3.one;
                }
            });
            OnlineClassBtn.onClick.AddListener(() =>
            {
                Debug.LogError("在线课堂");
            });
            DownloadBtn.onClick.AddListener(() =>
            {
                Debug.LogError("资料下载");
            });
            ExercisesBtn.onClick.AddListener(() =>
            {
                Debug.LogError("课堂练习");
            });
        }
        private void WordPanelHide()
        {
            RabbitUtility.PlayLerp((float value) =>
            {
                float x;
                // x is width × rate × value, so with a width of 1080 the panel sits at x = 0 when
                // value is 0 and at x = 900 when value is 1.
                x = MainSize.x * rate * value;
                WordPanel.anchoredPosition = new Vector2(x, 0);
            }, null, 9f);
        }
        private void WordPanelShow()
        {
            RabbitUtility.PlayLerp((float value) =>
            {
                float x;
                // This mirrors WordPanelHide with 1 - value: a width of 1080 puts the panel at 900
                // when value is 0 and at 0 when value is 1.
                x = MainSize.x * rate * (1-value);
                WordPanel.anchoredPosition = new Vector2(x, 0);
            }, null, 9f);
        }
        private void UpdateWordPanel(DataModel data)
        {
            // The passed data must hold a SmallPointInfo, whose WordPanel string becomes the
            // displayed text.
            var msg = data.GetData<SmallPointInfo>();
            WordText.text = msg.WordPanel;
        }
    }
}
