using System.Collections.Generic;
using RabbitSQLite;

namespace ObvaZa
{
    /// <summary>
    /// One flat row of the course tree as the server and the source database give it: the ids and
    /// names of its four levels (id0 the top, id3 the lore point) and the lore point's sources.
    /// </summary>
    public class LayerTree : SQLTable
    {
        [DataType(SQLType.INTEGER)]
        public int id0;
        [DataType(SQLType.TEXT)]
        public string name0;
        [DataType(SQLType.INTEGER)]
        public int id1;
        [DataType(SQLType.TEXT)]
        public string name1;
        [DataType(SQLType.INTEGER)]
        public int id2;
        [DataType(SQLType.TEXT)]
        public string name2;
        [DataType(SQLType.INTEGER)]
        public int id3;
        [DataType(SQLType.TEXT)]
        public string name3;
        /// <summary>Source id of the lore point; above 0 when it has charged sources.</summary>
        [DataType(SQLType.INTEGER)]
        public int sid;
        /// <summary>Kind of the lore point's sources; 1 is 3D.</summary>
        [DataType(SQLType.INTEGER)]
        public int type;
        /// <summary>Lore points picked under this row's id1 while setting an examination (empty or null: all).</summary>
        public List<int> loreLst;
    }
}
