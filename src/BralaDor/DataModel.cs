using System.Collections.Generic;
using RabbitSQLite;

namespace BralaDor
{
    /// <summary>
    /// The data a view is opened with: a list of records, looked up by type.
    /// </summary>
    public class DataModel
    {
        private readonly List<SQLObject> datas = new List<SQLObject>();

        /// <summary>
        /// A model holding datas in order; null gives an empty model.
        /// </summary>
        public static DataModel CreateDatas(params SQLObject[] datas)
        {
            DataModel model = new DataModel();
            if (datas != null)
            {
                model.datas.AddRange(datas);
            }
            return model;
        }

        public SQLObject[] GetDatas()
        {
            return datas.ToArray();
        }

        /// <summary>
        /// The first record that is a T, or null.
        /// </summary>
        public T GetData<T>() where T : class
        {
            foreach (SQLObject data in datas)
            {
                T value = data as T;
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }

        public void AddData(params SQLObject[] data)
        {
            datas.AddRange(data);
        }

        public void RemoveData(SQLObject data)
        {
            datas.Remove(data);
        }
    }
}
