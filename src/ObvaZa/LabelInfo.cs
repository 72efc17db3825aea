/*
 * A label record that stores its image files as two parallel comma-separated strings, filenames
 * and entensions. GetLabelImages splits both strings and pairs the parts by position into
 * SourceImage objects, and GetLabelImage picks one of them by index. SourcesInfo.ToLabelInfo
 * writes these strings, and ImageInfo.LabelToImage reads the first image from them.
 */
using System;
using RabbitSQLite;
namespace ObvaZa
{
    [System.Serializable]
    public class LabelInfo : SQLTable
    {

        //主键
        [DataType(SQLType.INTEGER)]
        public int id;

       
        //关联的ID
        [DataType(SQLType.TEXT)]
        public string ids;
        //mpid_zpids 关联key  mymaid_typename
        [DataType(SQLType.TEXT)]
        public string names;

        [DataType(SQLType.INTEGER)]
        public int uid;

        [DataType(SQLType.INTEGER)]
        public int tid;

        [DataType(SQLType.INTEGER)]
        public int apply;
       

        [DataType(SQLType.TEXT)]
        public string info;

        [DataType(SQLType.TEXT)]
        public string name;

        [DataType(SQLType.TEXT)]
        public string sakka;
        [DataType(SQLType.TEXT)]
        public string sourcetype;
        [DataType(SQLType.TEXT)]
        public string filenames;
        [DataType(SQLType.TEXT)]
        public string entensions;
        [DataType(SQLType.INTEGER)]
        public int stid;
        [DataType(SQLType.TEXT)]
        public string mgercontent;
        [DataType(SQLType.TEXT)]
        public string applytime;
        [DataType(SQLType.TEXT)]
        public string createtime;
        //拿Image信息 index文件索引
        public SourceImage GetLabelImage(int index)
        {
            // Rebuilds the whole array on every call. An index at or beyond the number of
            // comma-separated names throws IndexOutOfRangeException.
            return this.GetLabelImages()[index];
        }
        //获取Image信息数组
        public SourceImage[] GetLabelImages()
        {
            // Example: filenames "a,b" and entensions ".png,.jpg" give "a.png" and "b.jpg".
            // entensions must have at least as many parts as filenames, or entens[i] throws.
            string[] names = filenames.Split(',');
            string[] entens = entensions.Split(',');

            SourceImage[] infos = new SourceImage[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // Only filename is set on each SourceImage; every other field keeps its default
                // value.
                infos[i] = new SourceImage();
                infos[i].filename = names[i] + entens[i];

            }
            return infos;
        }
    }
}
