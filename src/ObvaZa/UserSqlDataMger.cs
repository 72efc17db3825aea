using System;
using System.Collections.Generic;
using System.Linq;
using BralaDor;
using Newtonsoft.Json;
using RabbitSQLite;
using RabbitSQLite.Rabbit;

namespace ObvaZa
{
    /// <summary>
    /// Notices still to be seen, per main tab, kept in the local database (Config.SqliteUrl)
    /// by SaveState and read back when the manager is first used.
    /// </summary>
    public class UserSqlDataMger
    {
        private static UserSqlDataMger instance;

        public static UserSqlDataMger Instance
        {
            get
            {
                if (instance == null)
                    instance = new UserSqlDataMger();
                return instance;
            }
        }

        /// <summary>
        /// Pending notices by tab; the main view shows a badge on each tab whose list is not empty.
        /// </summary>
        public Dictionary<PanelType, List<SQLObject>> msgPool = new Dictionary<PanelType, List<SQLObject>>();

        private readonly SQLiteDB db;

        private UserSqlDataMger()
        {
            db = new SQLiteDB(Config.config.SqliteUrl);
            foreach (MsgState state in db.Load<MsgState>())
            {
                Add(state.panel, (SQLObject)JsonConvert.DeserializeObject(state.json, Type.GetType(state.type)));
            }
        }

        /// <summary>
        /// True when the tab holds a pending notice of type T.
        /// </summary>
        public bool FindMsg<T>(PanelType panel) where T : SQLObject
        {
            return msgPool.ContainsKey(panel) && msgPool[panel].OfType<T>().Any();
        }

        /// <summary>
        /// Drops the tab's pending notices of type T; SaveState stores the change.
        /// </summary>
        public void RemoveMsg<T>(PanelType panel) where T : SQLObject
        {
            if (msgPool.ContainsKey(panel))
                msgPool[panel].RemoveAll(x => x is T);
        }

        /// <summary>
        /// Stores the pool as it is now, replacing what was stored.
        /// </summary>
        public void SaveState()
        {
            List<MsgState> states = new List<MsgState>();
            foreach (var item in msgPool)
            {
                foreach (SQLObject msg in item.Value)
                {
                    states.Add(new MsgState()
                    {
                        panel = item.Key,
                        type = msg.GetType().AssemblyQualifiedName,
                        json = JsonConvert.SerializeObject(msg)
                    });
                }
            }
            db.Clear<MsgState>();
            db.Save(states);
        }

        private void Add(PanelType panel, SQLObject msg)
        {
            if (!msgPool.ContainsKey(panel))
                msgPool.Add(panel, new List<SQLObject>());
            msgPool[panel].Add(msg);
        }
    }

    /// <summary>
    /// One stored pending notice: its tab, its type and its JSON.
    /// </summary>
    public class MsgState : SQLTable
    {
        [DataType(SQLType.INTEGER)]
        public PanelType panel;
        [DataType(SQLType.TEXT)]
        public string type;
        [DataType(SQLType.TEXT)]
        public string json;
    }
}
