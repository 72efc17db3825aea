/*
 * SQLObject data record that pairs one zid with an array of loreid values.
 */
using UnityEngine;

using RabbitSQLite;

namespace ObvaZa
{
    public class AddIndiviLoreInfo : SQLObject
    {
        public int zid;
        public int[] loreid;
    }
}
