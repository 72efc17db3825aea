using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// The date and time the open date or time picker shows. On a picker, its Dropdown children named
    /// Year (the year before the shown one, it and the next), Month, Day, Hour and Minute are the wheels
    /// that turn it.
    /// </summary>
    public class DateControl : MonoBehaviour
    {
        private static readonly string[] wheels = { "Year", "Month", "Day", "Hour", "Minute" };
        private static DateTime current = DateTime.Now;
        private static UnityAction changed;

        /// <summary>
        /// Raised when the shown date or time changes, so pickers rewrite their labels. A handler
        /// is also called once when it subscribes, so a new picker shows the current value.
        /// </summary>
        public static event UnityAction onDateTimeChanged
        {
            add
            {
                changed += value;
                value();
            }
            remove
            {
                changed -= value;
            }
        }

        /// <summary>
        /// The value a picker opens with.
        /// </summary>
        public static DateTime InitTime
        {
            get { return current; }
            set
            {
                current = value;
                if (changed != null)
                {
                    changed();
                }
            }
        }

        void Start()
        {
            int[] first = { current.Year - 1, 1, 1, 0, 0 };
            int[] count = { 3, 12, 31, 24, 60 };
            foreach (Dropdown wheel in GetComponentsInChildren<Dropdown>(true))
            {
                int part = Array.IndexOf(wheels, wheel.name);
                if (part < 0)
                {
                    continue;
                }
                List<string> options = new List<string>();
                for (int n = first[part]; n < first[part] + count[part]; n++)
                {
                    options.Add(n.ToString());
                }
                wheel.ClearOptions();
                wheel.AddOptions(options);
                wheel.value = Parts()[part] - first[part];
                wheel.onValueChanged.AddListener(delegate(int index)
                {
                    int[] parts = Parts();
                    parts[part] = first[part] + index;
                    int day = Math.Min(parts[2], DateTime.DaysInMonth(parts[0], parts[1]));
                    InitTime = new DateTime(parts[0], parts[1], day, parts[3], parts[4], 0);
                });
            }
        }

        private static int[] Parts()
        {
            return new[] { current.Year, current.Month, current.Day, current.Hour, current.Minute };
        }

        /// <summary>
        /// The date as "yyyy-MM-dd".
        /// </summary>
        public static string GetDateInfo()
        {
            return current.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// The time as "HH:mm".
        /// </summary>
        public static string GetTimeInfo()
        {
            return current.ToString("HH:mm");
        }
    }
}
