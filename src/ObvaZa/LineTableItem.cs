using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    /// <summary>
    /// Draws a bar chart with a single marker slider. The y-axis is the student count rounded up to
    /// a multiple of 5, with a minimum of 5. Each bar in Content is a slider set to its value over
    /// that axis maximum. The x-axis labels are fractions of num followed by the unit text str. The
    /// full constructor sets haveValue, so Initialize draws at once. The short constructor sets
    /// only the titles and waits for SetValue.
    /// </summary>
    public class LineTableItem : ViewItem, IAutomationField
    {
        [ViewField]
        private RectTransform Content;
        [ViewField]
        private RectTransform Down;
        [ViewField]
        private RectTransform Left;
        [ViewField]
        private Slider Slider;
        [ViewField]
        private Text TopLabel;
        [ViewField]
        private Text AllLabel;
        [ViewField]
        private Text ClassLabel;

        private float sliderValue;
        private string title;
        private string allLabel;
        private string classLabel;
        private string str;
        private float[] values;
        private int students;
        private int num;
        bool isTest;
        View parentView;
        bool haveValue;

        /// <summary>
        /// v1 is the marker slider's position. num is the x-axis maximum, and students is the raw
        /// count that sets the y-axis.
        /// </summary>
        public LineTableItem(View parentView, float v1, string title,string allLabel,string classLabel, float[] values, string str, int students, int num = 0, bool isTest = false)
        {
            sliderValue = v1;
            this.title = title;
            this.allLabel = allLabel;
            this.classLabel = classLabel;
            this.str = str;
            this.values = values;
            this.students = students;
            this.num = num;
            this.isTest = isTest;
            this.parentView = parentView;
            this.haveValue = true;
        }
        public LineTableItem(View parentView,string title,string allLabel,string classLabel) {
            this.parentView = parentView;
            this.title = title;
            this.allLabel = allLabel;
            this.classLabel = classLabel;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            TopLabel.text = title;
            AllLabel.text = allLabel;
            ClassLabel.text = classLabel;

            // Without values, only the titles are written here. SetValue draws the chart later.
            if (haveValue)
                LoadNormalData();

        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            // If the parent view has lost its GameObject, the item destroys itself instead of
            // drawing.
            if (parentView.gameObject == null)
            {
                Destroy();
                return;
            }
            if (students <= 5)
            {
                students = 5;
                SetLeft(students);
            }
            else
            {
                // Rounds the student count up to the next multiple of 5; for example, 12 becomes
                // 15. The field itself is overwritten, so later bar heights use the rounded value.
                students = (int)Mathf.Ceil(students / 5f) * 5;
                SetLeft(students);
            }
            Slider.value = sliderValue;
            if (isTest)
            {
                // Every branch writes num times sliderValue to one decimal, with halves rounded
                // away from zero. For example, 0.37 × 50 gives 18.5.
                Slider.FindFree<Text>(string.Empty).text = (System.Math.Round(num * sliderValue, 1,System.MidpointRounding.AwayFromZero)).ToString("f1");
            }
            else
            {
                Slider.FindFree<Text>(string.Empty).text = (System.Math.Round(num * sliderValue, 1, System.MidpointRounding.AwayFromZero)).ToString("f1");
                if (title == "任务用时分布图")
                {
                    Slider.FindFree<Text>(string.Empty).text = (System.Math.Round(sliderValue * num, 1, System.MidpointRounding.AwayFromZero)).ToString("f1");
                }
                if(title== "知识点完成个数统计图")
                {
                    Slider.FindFree<Text>(string.Empty).text = (System.Math.Round(sliderValue * num, 1, System.MidpointRounding.AwayFromZero)).ToString("f1");
                }
               
            }
            // The loop runs once per Slider found under Content and reads Content's children by
            // index. The first children must be those sliders, and values must have at least that
            // many entries.
            for (int i = 0; i < Content.GetComponentsInChildren<Slider>().Length; i++)
            {
                var item = Content.GetChild(i).GetComponent<Slider>();
                // With students 15, a value of 6 fills 6/15 = 0.4 of the bar. The label shows the
                // raw 6.
                item.value = values[i] / students;
                item.FindFree<Text>(string.Empty).text = values[i].ToString();
            }
            for (int i = 0; i < Down.childCount; i++)
            {
                // Tick i reads i × 0.2 × num plus the unit. For num 50, the ticks read 0, 10, 20,
                // 30, 40, 50 for six children.
                Down.GetChild(i).GetComponent<Text>().text = string.Format("{0}{1}",( System.Math.Round(i * 0.2f * num,1, System.MidpointRounding.AwayFromZero)), str);
            }
        }

        /// <summary>
        /// Writes the five y-axis labels u1 to u5 as num × i × 0.2. For 15 that gives 3, 6, 9, 12,
        /// 15.
        /// </summary>
        private void SetLeft(int num)
        {
            string name = string.Empty;
            for (int i = 1; i <= 5; i++)
            {
                name = string.Format("u{0}", i);
                Left.   FindChild<Text>(name).text = (num * i * 0.2d).ToString();
            }

        }

        /// <summary>
        /// Replaces the data and redraws through LoadNormalData. It works with either constructor.
        /// </summary>
        public void SetValue(float v1, float[] values, string str, int students, int num, bool isTest = false)
        {
            this.sliderValue = v1;
            this.str = str;
            this.values = values;
            this.students = students;
            this.num = num;
            this.isTest = isTest;
            LoadNormalData();
        }
    }
}
