/*
 * Builds one vertical chart row of single-value columns, one for each SliderItemInfo, with a
 * title, two summary labels, a left axis and an animated summary slider. The label-only
 * constructor sets article, so LoadNormalData skips the chart, while SetValue loads the data and
 * draws it. Normal draws the columns according to VerticalTableType and passes the summary
 * slider's target fraction and text to SetSliderValue. For time tables it scales everything to an
 * axis in seconds, minutes or hours chosen from maxUseTime, and SetLeft labels that axis. Finally,
 * the column count selects fixed padding and spacing.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;
using System.Collections.Generic;
using System;
using UnityEngine.Events;

namespace ObvaZa
{
    public class VerticalTableItem : BralaDor.ViewItem, IAutomationField
    {
        [ViewField]
        private Text TopLabel;
        [ViewField]
        private Text AllLabel;
        [ViewField]
        private Text ClassLabel;
        [ViewField]
        private RectTransform Content;
        [ViewField]
        private RectTransform Left;
        [ViewField]
        private RectTransform RabbitScrollRect;
        [ViewField]
        private Slider Slider;
        string title;
        string allLabel;
        string classLabel;
        float slidervalue;
        float[] infos;
        List<SliderItemInfo> sii;
        bool isPercent;
        VerticalTableType type;
        /// <summary>
        /// Largest time on the axis in seconds, as the s/m/h ranges below assume. Only the time
        /// table type reads it.
        /// </summary>
        int maxUseTime;
        ScrollRect parentScroll;
        View parentView;
        bool article;
        /// <summary>
        /// Stores the data for Normal. Drawing waits for Initialize.
        /// </summary>
        public VerticalTableItem(View parentView, string title, string allLabel, string classLabel, float slidervalue, List<SliderItemInfo> sii, VerticalTableType type, int maxUseTime, ScrollRect parentScroll)
        {
            this.title = title;
            this.allLabel = allLabel;
            this.classLabel = classLabel;
            this.slidervalue = slidervalue;
            this.sii = sii;
            this.type = type;
            this.maxUseTime = maxUseTime;
            this.parentScroll = parentScroll;
            this.parentView = parentView;
        }
        /// <summary>
        /// Label-only row. Until SetValue is called, sii stays null and no columns are built.
        /// </summary>
        public VerticalTableItem(View parentView, string title, string allLabel, string classLabel,ScrollRect parentScroll)
        {
            this.title = title;
            this.allLabel = allLabel;
            this.classLabel = classLabel;
            this.article = true;
            this.parentScroll = parentScroll;
            this.parentView = parentView;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // Unity's null check is also true for a destroyed object, so the item removes itself
            // instead of filling labels on a dead parent.
            if (parentView.gameObject == null)
            {
                this.Destroy();
                return;
            }
            this.DontCache = true;
            RabbitScrollRect.GetComponent<RabbitScrollRect>().parentScroll = parentScroll;
            TopLabel.text = title;
            AllLabel.text = allLabel;
            ClassLabel.text = classLabel;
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

        void Normal()
        {
            switch (type)
            {
                case VerticalTableType.Test:
                    float val1 = 0;
                    foreach (var info in sii)
                    {
                        var slider1 = new VerticalSliderItem(info.value, info.name, true, VerticalSliderType.Normal, 0);
                        slider1.Created(this.Content, slider1.Show);
                        val1 += info.value;
                    }
                    // Test shows the slider value itself as a whole-number percentage. For
                    // example, 0.734 displays as 73.
                    SetSliderValue(slidervalue, Math.Round(slidervalue * 100));
                    break;
                case VerticalTableType.Normal:
                    float val2 = 0;
                    foreach (var info in sii)
                    {
                        var slider2 = new VerticalSliderItem(info.value,info.name,true, VerticalSliderType.Normal,0);
                        slider2.Created(this.Content, slider2.Show);
                        val2 += info.value;
                    }
                    // The text is the average item value × 100, passed through
                    // SSController.GetValue.
                    SetSliderValue(slidervalue, SSController.GetValue(val2 / sii.Count * 100));
                    break;
                case VerticalTableType.TimeTalbe:
                    float val3 = 0;
                    // Under 300 seconds the axis is in seconds, rounded up to whole minutes with a
                    // minimum of 60. For example, maxUseTime = 130 gives Ceil(2.17) = 3, so the
                    // axis is 180 s.
                    if (maxUseTime < 300)
                    {
                        float dec = Mathf.Max(1, Mathf.Ceil((float)maxUseTime / 60)) * 60;
                        foreach (var info in sii)
                        {
                            var slider3 = new VerticalSliderItem(info.value / dec, info.name, isPercent, VerticalSliderType.Time,dec);
                            slider3.Created(this.Content, slider3.Show);
                            val3 += info.value;
                        }
                        // In the seconds branch the text comes from the average item value rather
                        // than from slidervalue.
                        SetSliderValue(slidervalue / dec, SSController.GetValue(val3 / sii.Count));
                        SetLeft((int)dec, "s");
                    }
                    else if (maxUseTime <= 18000)
                    {
                        // Up to 18000 seconds the axis is in minutes, rounded up to a multiple of
                        // 5. For example, 1000 s gives Ceil(3.33) × 5 = 20 m, which is 1200 s for
                        // the fractions.
                        int dec = (int)Mathf.Ceil((float)maxUseTime / 300) * 5;
                        // Here slidervalue is scaled to the minute axis while the text converts
                        // seconds to minutes.
                        SetSliderValue(slidervalue / (dec * 60), SSController.GetValue(slidervalue / 60));
                        SetLeft(dec, "m");
                        foreach (var info in sii)
                        {
                            var slider3 = new VerticalSliderItem(info.value / (dec * 60), info.name, isPercent, VerticalSliderType.Time,dec);
                            slider3.Created(this.Content, slider3.Show);
                            val3 += info.value;
                        }
                    }
                    else
                    {
                        // Longer times use whole hours. For example, 20000 s rounds up to 6 h,
                        // which is 21600 s.
                        int dec = (int)Mathf.Ceil((float)maxUseTime / 3600);
                        SetSliderValue((slidervalue / (dec * 3600)), SSController.GetValue(slidervalue / 3600));
                        SetLeft(dec, "h");
                        foreach (var info in sii)
                        {
                            var slider3 = new VerticalSliderItem(info.value / (dec * 3600), info.name, isPercent, VerticalSliderType.Time,dec);
                            slider3.Created(this.Content, slider3.Show);
                            val3 += info.value;
                        }
                    }
                    break;
            }
            // Fewer columns get wider gaps. A count of 0 or more than 4 falls to the default of
            // 60.
            switch (sii.Count)
            {
                case 1:
                    Content.GetComponent<HorizontalLayoutGroup>().padding.left = 220;
                    break;
                case 2:
                    Content.GetComponent<HorizontalLayoutGroup>().padding.left = 160;
                    Content.GetComponent<HorizontalLayoutGroup>().spacing = 160;
                    break;
                case 3:
                    Content.GetComponent<HorizontalLayoutGroup>().padding.left = 120;
                    Content.GetComponent<HorizontalLayoutGroup>().spacing = 100;
                    break;
                case 4:
                    Content.GetComponent<HorizontalLayoutGroup>().padding.left = 80;
                    Content.GetComponent<HorizontalLayoutGroup>().spacing = 80;
                    break;
                default:
                    Content.GetComponent<HorizontalLayoutGroup>().padding.left = 60;
                    Content.GetComponent<HorizontalLayoutGroup>().spacing = 60;
                    break;
            }
        }
        /// <summary>
        /// PlayLerp's callback scales both the target fraction and the text by the value it
        /// receives, so the bar and its number move together.
        /// </summary>
        private void SetSliderValue(float slidervalue,double textvalue)
        {
            RabbitUtility.PlayLerp((value) =>
            {
                if (ahp == null)
                    return;
                Slider.value = (slidervalue * value);
                Slider.FindFree<Text>().text = (textvalue * value).ToString();
            },null,9);
        }
        /// <summary>
        /// Replaces the data and draws at once, whatever article is. maxUseTime defaults to 0,
        /// which only matters for the time table type.
        /// </summary>
        public void SetValue(float slidervalue, List<SliderItemInfo> sii, VerticalTableType type, int maxUseTime = 0)
        {
            this.slidervalue = slidervalue;
            this.sii = sii;
            this.type = type;
            this.maxUseTime = maxUseTime;
            Normal();
        }
        /// <summary>
        /// Labels the five ticks as fractions of time with the unit appended. Mathf.Round rounds
        /// each value, so time = 3 with "h" gives 3h, 2h, 2h, 1h and 1h.
        /// </summary>
        void SetLeft(int time, string unite)
        {
            Left.FindChild<Text>("100").text = string.Format("{0}{1}", time, unite);
            Left.FindChild<Text>("80").text = string.Format("{0}{1}", Mathf.Round(time * 0.8f), unite);
            Left.FindChild<Text>("60").text = string.Format("{0}{1}", Mathf.Round(time * 0.6f), unite);
            Left.FindChild<Text>("40").text = string.Format("{0}{1}", Mathf.Round(time * 0.4f), unite);
            Left.FindChild<Text>("20").text = string.Format("{0}{1}", Mathf.Round(time * 0.2f), unite);
        }
    }
}
