using System.Collections.Generic;
using RabbitSQLite;

namespace ObvaZa
{
    /// <summary>
    /// A node of the course tree: its id and name and its children.
    /// </summary>
    public class Layer : SQLObject
    {
        public int id;
        public string name;
        /// <summary>Source id of a lore point; above 0 when it has charged sources.</summary>
        public int sid;
        /// <summary>Kind of a lore point's sources; 1 is 3D.</summary>
        public int type;
        public List<Layer> lst;

        public Layer()
        {
            lst = new List<Layer>();
        }

        /// <summary>
        /// Builds the tree of flat rows: the root (no id) holds one node per id0, each of those one
        /// per id1 below it, then id2, then id3 (with the row's sid and type). Rows sharing an id at a level share its node; nodes
        /// keep the order in which their ids first appear.
        /// </summary>
        public static Layer SqlDataToTreeData_Three(LayerTree[] datas)
        {
            Layer root = new Layer();
            foreach (LayerTree row in datas)
            {
                Layer l0 = Child(root, row.id0, row.name0);
                Layer l1 = Child(l0, row.id1, row.name1);
                Layer l2 = Child(l1, row.id2, row.name2);
                Layer l3 = Child(l2, row.id3, row.name3);
                l3.sid = row.sid;
                l3.type = row.type;
            }
            return root;
        }

        static Layer Child(Layer parent, int id, string name)
        {
            foreach (Layer l in parent.lst)
            {
                if (l.id == id)
                    return l;
            }
            Layer child = new Layer { id = id, name = name };
            parent.lst.Add(child);
            return child;
        }
    }
}
