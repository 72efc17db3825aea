using UnityEngine;

namespace BralaDor
{
    /// <summary>Holds the AR scan that the image targets of the AR scene work for.</summary>
    public class HelloARTarget : MonoBehaviour
    {
        public ARScan scan;
    }
}
