using UnityEngine;

namespace BralaDor
{
    /// <summary>
    /// Coloured log lines.
    /// </summary>
    public static class alert
    {
        /// <summary>
        /// Logs message in color, e.g. "#00FF00".
        /// </summary>
        public static void i(object message, string color)
        {
            Debug.Log(string.Format("<color={0}>{1}</color>", color, message));
        }
    }
}
