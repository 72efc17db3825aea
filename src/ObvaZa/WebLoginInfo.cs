/*
 * SQLObject record pairing a user ID with a code string.
 */
using RabbitSQLite;

namespace ObvaZa
{
    public class WebLoginInfo : SQLObject
    {
        public int Uid;
        public string Code;
    }
}
