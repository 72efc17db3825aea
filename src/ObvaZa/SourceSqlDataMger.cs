using System.Collections.Generic;
using System.Linq;
using BralaDor;
using RabbitSQLite.Rabbit;
using UnityEngine.Events;

namespace ObvaZa
{
    /// <summary>
    /// The local source database (Config.SqliteUrl): the lore tree and the lore points of the
    /// school, as last loaded from the server by LoadSchoolData.
    /// </summary>
    public class SourceSqlDataMger
    {
        private static SourceSqlDataMger instance;

        public static SourceSqlDataMger Instance
        {
            get
            {
                if (instance == null)
                    instance = new SourceSqlDataMger();
                return instance;
            }
        }

        private readonly SQLiteDB db;

        private SourceSqlDataMger()
        {
            db = new SQLiteDB(Config.config.SqliteUrl);
        }

        /// <summary>
        /// Hands every stored row of T to action before returning.
        /// </summary>
        public void Get<T>(UnityAction<T[]> action) where T : new()
        {
            T[] datas = db.Load<T>();
            if (action != null)
                action(datas);
        }

        /// <summary>
        /// The first tree row of each course (id1), in stored order.
        /// </summary>
        public LayerTree[] GetLayer1()
        {
            List<LayerTree> courses = new List<LayerTree>();
            foreach (LayerTree tree in db.Load<LayerTree>())
            {
                if (!courses.Any(x => x.id1 == tree.id1))
                    courses.Add(tree);
            }
            return courses.ToArray();
        }

        /// <summary>
        /// True when the stored lore points of the current school (0 when signed out) hold
        /// loreID. Only LoadSchoolData writes them, from the server's answer.
        /// </summary>
        public bool IsBuyLorePoint(int loreID)
        {
            int sid = UserMger.Ins.isLogin ? UserMger.Ins.User.Sid : 0;
            return db.Load<SchoolLore>("LoreID", loreID).Any(x => x.SchoolID == sid);
        }

        /// <summary>
        /// Replaces the stored lore tree and the school's lore points with the server's, then
        /// calls action. The school is the signed-in user's, or 0 when signed out.
        /// </summary>
        public void LoadSchoolData(UnityAction action)
        {
            int sid = UserMger.Ins.isLogin ? UserMger.Ins.User.Sid : 0;
            Controller.Call<Routes>().GetTypeInfo(trees =>
            {
                if (trees != null)
                {
                    db.Clear<LayerTree>();
                    db.Save(trees);
                }
                Controller.Call<Routes>().GetSchoolLore(lores =>
                {
                    if (lores != null)
                    {
                        db.Clear<SchoolLore>();
                        db.Save(lores);
                    }
                    if (action != null)
                        action();
                }, sid);
            });
        }
    }
}
