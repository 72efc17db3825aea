using System;
using UnityEngine;

namespace ObvaZa
{
    /// <summary>
    /// Opens a downloaded document in the device's office app.
    /// </summary>
    public static class OpenWPS
    {
        public static void OpenWord(string path)
        {
            Application.OpenURL(new Uri(path).AbsoluteUri);
        }

        public static void OpenExcel(string path)
        {
            Application.OpenURL(new Uri(path).AbsoluteUri);
        }
    }
}
