using RabbitSQLite;

namespace BralaDor
{
    /// <summary>
    /// Title and subtitle of the lore or source a view shows.
    /// </summary>
    public class LayerInfo : SQLObject
    {
        public string Name;
        public string SmallName;
    }
}
