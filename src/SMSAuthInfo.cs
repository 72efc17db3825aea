/*
 * A column-mapped record of one SMS verification, keyed by ID. It holds the phone number, country,
 * zone and message type, and the ids of the send record and check record.
 */
using RabbitSQLite;
public class SMSAuthInfo:SQLTable
{
    [Key,DataType(SQLType.INTEGER)]
    public string ID;
    [DataType(SQLType.TEXT)]
    public string smart;
    [DataType(SQLType.TEXT)]
    public string country;
    [DataType(SQLType.TEXT)]
    public string type;
    [DataType(SQLType.TEXT)]
    public string phoneNumber;
    [DataType(SQLType.TEXT)]
    public string checkRecordId;
    [DataType(SQLType.INTEGER)]
    public int zone;
    [DataType(SQLType.TEXT)]
    public string sendRecordId;

}
