/*
 * Builds one vertical chart row with a title, three summary labels, a five-tick left axis and one
 * two-value column for each DoubleSliderItemInfo. The label-only constructor sets article, so
 * LoadNormalData leaves the chart empty until SetValue supplies data. Initialize fills the labels
 * and then calls LoadNormalData, which runs Normal for fully built rows. Normal uses
 * VerticalTableDoubleType to choose the axis scale, the column type and the summary slider's value
 * and text. It then spaces the columns according to how many there are.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;
using System.Collections.Generic;
using System;
using UnityEngine.Events;

namespace ObvaZa
{
    public class VerticalTableDoubleItem : BralaDor.ViewItem, IAutomationField
    {
        [ViewField]
        private Text TopLabel;
        [ViewField]
        private Text EqualLabel;
        [ViewField]
        private Text HighestLabel;
        [ViewField]
        private Text ClassEqualLabel;
        [ViewField]
        private Text unit;
        [ViewField]
        private RectTransform Content;
        [ViewField]
        private RectTransform Left;
        [ViewField]
        private RectTransform RabbitScrollRect;
        [ViewField]
        private Slider Slider;
        string title;
        string text1;
        string text2;
        string text3;
        string text4;
        /// <summary>
        /// slidervalue is applied to the summary slider first. Every type except Normal then
        /// overwrites it. In the LorePoint type this happens on most paths.
        /// </summary>
        float slidervalue;
        /// <summary>
        /// f1 is the axis top in the Test, Normal and Mask types. LorePoint instead derives its own
        /// axis top from f1.
        /// </summary>
        float f1;
        List<DoubleSliderItemInfo> dsiis;
        VerticalTableDoubleType type;
        ScrollRect parentScroll;
        View parentView;
        /// <summary>
        /// When this is true, LoadNormalData skips Normal, so only the labels are shown.
        /// </summary>
        bool article;
        /// <summary>
        /// Stores everything Normal needs. Nothing is drawn until Initialize runs.
        /// </summary>
        public VerticalTableDoubleItem(View parentView, string title, string text1, string text2, string text3, float slidervalue, List<DoubleSliderItemInfo> dsiis, string text4, float f1, VerticalTableDoubleType type,ScrollRect parentScroll)
        {
            this.title = title;
            this.text1 = text1;
            this.text2 = text2;
            this.text3 = text3;
            this.slidervalue = slidervalue;
            this.dsiis = dsiis;
            this.text4 = text4;
            this.f1 = f1;
            this.type = type;
            this.parentScroll = parentScroll;
            this.parentView = parentView;
        }


        /// <summary>
        /// Label-only row. The chart fields stay at their defaults until SetValue fills them.
        /// </summary>
        public VerticalTableDoubleItem(View parentView, string title, string text1, string text2, string text3,ScrollRect parentScroll)
        {
            this.title = title;
            this.text1 = text1;
            this.text2 = text2;
            this.text3 = text3;
            this.parentScroll = parentScroll;
            this.parentView = parentView;
            this.article = true;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // Unity's overloaded null check is also true for a destroyed object. If the parent
            // view is already gone, the item removes itself before any label is touched.
            if (parentView.gameObject == null)
            {
                this.Destroy();
                return;
            }
            this.DontCache = true;
            this.TopLabel.text = title;
            this.EqualLabel.text = text1;
            this.HighestLabel.text = text2;
            this.ClassEqualLabel.text = text3;
            LoadNormalData();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            if (!this.article)
            {
                Normal();
            }
        }

        /// <summary>
        /// Each call creates a new column under Content for every entry in dsiis. The averages
        /// below divide by dsiis.Count, so an empty list makes them 0/0.
        /// </summary>
        void Normal()
        {
            Slider.value = slidervalue;
            unit.text = string.Format("(单位:{0})", text4);
            // Gives the inner RabbitScrollRect the enclosing ScrollRect from the constructor.
            RabbitScrollRect.GetComponent<RabbitScrollRect>().parentScroll = parentScroll;

            switch (type)
            {
                // Test sums each value as a fraction of f1 to get the average fill. For example,
                // with f1 = 100 and equal values 80 and 60, val1 = 1.4 and the slider is set to
                // 0.7.
                case VerticalTableDoubleType.Test:
                    float val1 = 0;
                    foreach (var info in dsiis)
                    {
                        val1 += (info.equalValue / f1);
                        var slider1 = new VerticalDoubelSliderItem(info.heighestValue, info.equalValue, info.classname, f1,VerticalDoubelSliderType.Test);
                        slider1.Created(this.Content, slider1.Show);
                        // Ticks are f1 scaled by 20% steps and formatted with no decimals. With f1
                        // = 100 they read 20, 40, 60, 80 and 100.
                        Left.FindFree<Text>("20").text = (f1 * 0.2).ToString("F0");
                        Left.FindFree<Text>("40").text = (f1 * 0.4).ToString("F0");
                        Left.FindFree<Text>("60").text = (f1 * 0.6).ToString("F0");
                        Left.FindFree<Text>("80").text = (f1 * 0.8).ToString("F0");
                        Left.FindFree<Text>("100").text = (f1).ToString();
                    }
                    Slider.value = val1 / dsiis.Count;
                    // Turns the fraction back into axis units rounded to one decimal. In the
                    // example above, 0.7 × 100 shows "70".
                    Slider.FindFree<Text>().text = Math.Round(Slider.value * f1, 1, MidpointRounding.AwayFromZero).ToString();
                    break;
                // Normal keeps the constructor's slider value and shows the plain average of the
                // equal values.
                case VerticalTableDoubleType.Normal:
                    float val2 = 0;
                    foreach (var info in dsiis)
                    {
                        var slider2 = new VerticalDoubelSliderItem(info.heighestValue, info.equalValue, info.classname, f1, VerticalDoubelSliderType.Normal);
                        slider2.Created(this.Content, slider2.Show);
                        val2 += info.equalValue;
                    }
                    // Below 5, only the top tick is labelled. With f1 = 3, the intermediate steps
                    // would be too small to show.
                    if (f1 < 5)
                    {
                        Left.FindFree<Text>("20").text = "";
                        Left.FindFree<Text>("40").text = "";
                        Left.FindFree<Text>("60").text = "";
                        Left.FindFree<Text>("80").text = "";
                        Left.FindFree<Text>("100").text = (f1).ToString();
                    }
                    else
                    {
                        // Ticks are rounded with Mathf.Round. For f1 = 50 they read 10, 20, 30, 40
                        // and 50.
                        Left.FindFree<Text>("20").text = Mathf.Round(f1 * 0.2f).ToString();
                        Left.FindFree<Text>("40").text = Mathf.Round(f1 * 0.4f).ToString();
                        Left.FindFree<Text>("60").text = Mathf.Round(f1 * 0.6f).ToString();
                        Left.FindFree<Text>("80").text = Mathf.Round(f1 * 0.8f).ToString();
                        Left.FindFree<Text>("100").text = (f1).ToString();
                    }
                    Slider.FindFree<Text>().text = Math.Round(val2 / dsiis.Count, 1, MidpointRounding.AwayFromZero).ToString();
                    break;
                // Mask averages the values as fractions of f1 and shows that average as a
                // percentage. An average fraction of 0.456 displays as 45.6.
                case VerticalTableDoubleType.Mask:
                    float val3 = 0;
                    foreach (var info in dsiis)
                    {
                        val3 += (info.equalValue / f1);
                        var slider3 = new VerticalDoubelSliderItem(info.heighestValue, info.equalValue, info.classname, f1, VerticalDoubelSliderType.Mask);
                        slider3.Created(this.Content, slider3.Show);
                    }
                    Slider.value = val3 / dsiis.Count;
                    Slider.FindFree<Text>().text = Math.Round(Slider.value * 100, 1, MidpointRounding.AwayFromZero).ToString();
                    break;
                // LorePoint picks its axis from f1. Up to 5 it uses a fixed 0–5 scale. Above 5 it
                // rounds f1 up to a multiple of ten.
                case VerticalTableDoubleType.LorePoint:
                    // For example, f1 = 23 gives Ceil(2.3) × 10 = 30, so the ticks read 6, 12, 18,
                    // 24 and 30.
                    float dec = Mathf.Ceil(f1 / 10) * 10;
                    float lorepoint = 0;
                    if (f1 <= 5)
                    {
                        foreach (var info in dsiis)
                        {
                            var slider4 = new VerticalDoubelSliderItem(info.heighestValue, info.equalValue, info.classname, 5, VerticalDoubelSliderType.Normal);
                            slider4.Created(this.Content, slider4.Show);
                            lorepoint += info.equalValue;
                        }
                        Left.FindFree<Text>("20").text = "";
                        Left.FindFree<Text>("40").text = "";
                        Left.FindFree<Text>("60").text = "";
                        Left.FindFree<Text>("80").text = "";
                        Left.FindFree<Text>("100").text = "5";
                        // The average of the equal values divided by the axis top of 5 gives the
                        // fill fraction.
                        Slider.value = (lorepoint / dsiis.Count) / 5;
                    }
                    else
                    {
                        foreach (var info in dsiis)
                        {
                            var slider5 = new VerticalDoubelSliderItem(info.heighestValue, info.equalValue, info.classname, dec, VerticalDoubelSliderType.Normal);
                            slider5.Created(this.Content,slider5.Show);
                            lorepoint += info.equalValue;
                        }
                        Left.FindFree<Text>("20").text = (dec * 0.2f).ToString();
                        Left.FindFree<Text>("40").text = (dec * 0.4f).ToString();
                        Left.FindFree<Text>("60").text = (dec * 0.6f).ToString();
                        Left.FindFree<Text>("80").text = (dec * 0.8f).ToString();
                        Left.FindFree<Text>("100").text = (dec).ToString();
                        if (dec > 5)
                        {
                            Slider.value = (lorepoint / dsiis.Count) / dec;
                        }
                    }

                    // Whichever axis is used, the text is the raw average of the equal values
                    // rounded to one decimal.
                    Slider.FindFree<Text>().text = Math.Round(lorepoint / dsiis.Count, 1, MidpointRounding.AwayFromZero).ToString();
                    break;
            }
            // A single column gets a fixed left padding of 200. Four or more columns keep the
            // prefab's layout values.
            if (dsiis.Count == 1)
            {
                Content.GetComponent<HorizontalLayoutGroup>().padding.left = 200;
            }
            if (dsiis.Count < 4 && dsiis.Count != 1)
            {
                // Fewer columns get wider margins and gaps. Two columns get padding 100 and
                // spacing 120. Three get padding 70 and spacing 80. An empty list also enters this
                // branch and gets padding 160 and spacing 200.
                Content.GetComponent<HorizontalLayoutGroup>().padding.left = (int)((4 - dsiis.Count) * 30 + 40);
                Content.GetComponent<HorizontalLayoutGroup>().spacing = ((4 - dsiis.Count) * 40) + 40;
            }
        }

        /// <summary>
        /// Replaces the chart data and calls Normal directly, ignoring article. Nothing here clears
        /// columns created by an earlier call.
        /// </summary>
        public void SetValue(float slidervalue, List<DoubleSliderItemInfo> dsiis, string text4, float f1, VerticalTableDoubleType type)
        {
            this.slidervalue = slidervalue;
            this.dsiis = dsiis;
            this.text4 = text4;
            this.f1 = f1;
            this.type = type;
            Normal();
        }
    }
}
