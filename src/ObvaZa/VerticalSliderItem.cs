/*
 * Shows a stored fraction on a vertical slider with a caption and a numeric title. The constructor
 * only keeps its inputs. Once the view object exists, Initialize turns the fraction into display
 * text according to the slider type. It then hands both numbers to SetSliderValue, which animates
 * the slider and the title together through a lerp callback.
 */
using System;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class VerticalSliderItem : ViewItem, IAutomationField
    {
        [ViewField] private Text Label;
        [ViewTreeField("Fill Area/Fill")] private Text Title;
        Slider slider;
        private float value;
        private string label;
        private bool isPercent;
        VerticalSliderType type;
        float downNum;
        /// <summary>
        /// Nothing touches the UI here; Initialize reads these fields later.
        /// </summary>
        public VerticalSliderItem(float value, string label, bool isPercent, VerticalSliderType type, float downNum)
        {
            this.value = value;
            this.label = label;
            this.isPercent = isPercent;
            this.type = type;
            this.downNum = downNum;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            Label.text = label;
            double textvalue = 0;
            switch (type)
            {
                case VerticalSliderType.Normal:
                    // The Normal type shows the fraction as a percentage rounded to one decimal,
                    // e.g. 0.4567 becomes 45.67 and then 45.7.
                    textvalue = Math.Round(this.value * 100, 1, MidpointRounding.AwayFromZero);
                    SetSliderValue(value, textvalue, isPercent);
                    break;
                case VerticalSliderType.LorePoint:
                    if (isPercent)
                    {
                        // In percent mode the fraction is scaled by 100; otherwise it is scaled by
                        // downNum, so the stored value stays a fraction of that total.
                        textvalue = SSController.GetValue(this.value * 100);
                    }
                    else
                    {
                        textvalue = SSController.GetValue(this.value * downNum);
                    }

                    SetSliderValue(value, textvalue, isPercent);
                    break;
                case VerticalSliderType.Time:
                    if (downNum <= 300)
                    {
                        textvalue = SSController.GetValue(this.value * downNum);

                    }
                    if (downNum > 300 && downNum < 14400)
                    {
                        textvalue = SSController.GetValue(this.value * downNum);
                    }
                    if (downNum >= 14000)
                    {
                        textvalue = SSController.GetValue(this.value * downNum);
                    }
                    SetSliderValue(value, textvalue, isPercent);
                    break;
                case VerticalSliderType.ModelSize:

                    break;
                default:
                    break;
            }

        }

        void SetSliderValue(float slidervalue, double textvalue, bool percentage = false)
        {
            // Each callback multiplies both targets by the lerp parameter, which shadows the value
            // field here, so a factor of 1 shows the full slider value and title text.
            RabbitUtility.PlayLerp(new UnityAction<float>(value =>
            {
                // Stops the callback from writing to the UI once the view object is gone.
                if (gameObject == null)
                {
                    return;
                }
                this.gameObject.GetComponent<Slider>().value = slidervalue * value;
                if (percentage)
                {
                    // With a factor of 0.5, a textvalue of 45.7 shows as "22.85%".
                    this.Title.text = (textvalue * value) + "%";
                }
                else
                {
                    this.Title.text = (textvalue * value).ToString();
                }
            }), null, 9f);
        }
    }
}
