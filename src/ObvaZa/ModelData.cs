/*
 * A SQLObject subclass holding a single public string field, name.
 */
using RabbitSQLite;

namespace ObvaZa
{
    public class ModelData : SQLObject
    {
        public string name;
    }
}
