using System.Collections;

namespace BralaDor
{
    /// <summary>
    /// The asset names the views have in the view bundles.
    /// </summary>
    public class ViewRealName
    {
        /// <summary>
        /// Each view type's name mapped to its bundle asset name, the lower-cased name
        /// ("HomeView" to "homeview").
        /// </summary>
        public Hashtable HashtableValue()
        {
            Hashtable table = new Hashtable();
            foreach (var type in RabbitUtility.GetChildTypes(typeof(View)))
            {
                table[type.Name] = type.Name.ToLower();
            }
            return table;
        }
    }
}
