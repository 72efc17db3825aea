using UnityEngine;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// Keeps its Text from breaking lines at spaces, by turning them into no-break spaces
    /// whenever the text changes, so mixed Chinese and Latin text wraps evenly.
    /// </summary>
    public class TextHelper : MonoBehaviour
    {
        private Text label;

        void Awake()
        {
            label = GetComponent<Text>();
        }

        void LateUpdate()
        {
            if (label != null && label.text != null && label.text.Contains(" "))
            {
                label.text = label.text.Replace(' ', '\u00A0');
            }
        }
    }
}
