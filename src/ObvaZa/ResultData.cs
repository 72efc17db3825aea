using System;
using RabbitSQLite;

namespace ObvaZa
{
    /// <summary>
    /// The server's answer to a request that changes data: error "0" is success, any other
    /// number a ServerErrorCode; json carries a returned value as text (a new id, "false", ...).
    /// </summary>
    [Serializable]
    public class ResultData : SQLObject
    {
        public string error;
        public string json;

        public bool Success()
        {
            return error == "0";
        }

        /// <summary>
        /// Throws when error is null or not an integer.
        /// </summary>
        public ServerErrorCode GetErrorCode()
        {
            return (ServerErrorCode)Int32.Parse(error);
        }
    }

    /// <summary>
    /// Answer to saving or editing a task: id is the task's id.
    /// </summary>
    [Serializable]
    public class TaskResultData : ResultData
    {
        public int id;
    }

    /// <summary>
    /// Numbers of ResultData.error other than "0". 5 is an account or entry that already exists
    /// (BindingView reads "5" as "already registered").
    /// </summary>
    public enum ServerErrorCode
    {
        ServerNotFond = 1,
        PasswordError = 2,
        OutOfRange = 3,
        InsertFaild = 4,
        DuplicationData = 5,
        UpdateFaild = 6,
        InClass = 7,
    }
}
