/*
 * Server reply for a legacy lore QR code: lore, school and md5.
 */
using RabbitSQLite;

namespace ObvaZa
{
    public class QrResultData : SQLObject
    {
        public int LoreID;
        public int SchoolID;
        public string md5;
    }
}
