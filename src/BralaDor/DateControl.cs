using System;
using UnityEngine.Events;

namespace BralaDor
{
    /// <summary>
    /// The date and time the open date or time picker shows.
    /// </summary>
    public static class DateControl
    {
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
