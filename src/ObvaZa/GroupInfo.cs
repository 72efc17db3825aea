/*
 * Two SQLObject row types: a group's ID and name, and a Uid–Gid pairing.
 */
using BralaDor;
using RabbitSQLite;

namespace ObvaZa
{
    public class GroupInfo : SQLObject
    {
        public int ID;
        public string Name;
    }
    public class MatchUserInfo : SQLObject
    {
        public int Uid;
        public int Gid;
    }
}
