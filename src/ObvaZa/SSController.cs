using System;
using BralaDor;
using UnityEngine;

namespace ObvaZa
{
    /// <summary>
    /// Layout and number helpers for the score and statistics views.
    /// </summary>
    public class SSController : Controller
    {
        /// <summary>
        /// Gives target the anchors and edge offsets of source, so it covers the same rect.
        /// </summary>
        public void SetOffset(RectTransform target, RectTransform source)
        {
            target.anchorMin = source.anchorMin;
            target.anchorMax = source.anchorMax;
            target.offsetMin = source.offsetMin;
            target.offsetMax = source.offsetMax;
        }

        public void SetSizeDelta(RectTransform target, RectTransform source)
        {
            target.sizeDelta = source.sizeDelta;
        }

        /// <summary>
        /// The value to one decimal, halves away from zero: 12.345 gives 12.3, 0.05 gives 0.1.
        /// </summary>
        public static double GetValue(float value)
        {
            return Math.Round(value, 1, MidpointRounding.AwayFromZero);
        }
    }
}
