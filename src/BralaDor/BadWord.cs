using UnityEngine;

namespace BralaDor
{
    /// <summary>
    /// The list of words comments and posts must not show.
    /// </summary>
    public class BadWord
    {
        /// <summary>
        /// The list read by Init.
        /// </summary>
        public static BadWord Bad;

        /// <summary>
        /// The words, separated by commas.
        /// </summary>
        public string badWords = string.Empty;

        /// <summary>
        /// Reads the list from the Resources text asset of that name.
        /// </summary>
        public static void Init(string assetName)
        {
            var asset = Resources.Load<TextAsset>(assetName);
            Bad = new BadWord();
            if (asset != null)
            {
                Bad.badWords = asset.text;
            }
        }
    }
}
