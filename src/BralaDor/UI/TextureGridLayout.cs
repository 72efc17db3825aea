using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// Grid of picture cells: a GridLayoutGroup whose cell size and spacing the item sets from the
    /// screen width.
    /// </summary>
    public class TextureGridLayout : GridLayoutGroup
    {
    }
}
