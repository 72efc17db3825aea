/*
 * Maps a task type row to an SQLite table keyed by the integer id, with name, dev and content as
 * text columns.
 */
using RabbitSQLite;
using UnityEngine;

namespace ObvaZa
{
    public class TaskType:SQLTable
    {
        [DataType(SQLType.INTEGER), Key]
        public int id;
        [DataType(SQLType.TEXT)]
        public string name;
        [DataType(SQLType.TEXT)]
        public string dev;
        [DataType(SQLType.TEXT)]
        public string content;
        public TaskType()
        {

        }
    }
}
