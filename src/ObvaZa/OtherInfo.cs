/*
 * A record for documents and other files, in which one row can stand for several files. It does
 * this through parallel comma-separated strings (names, filenames, entensions, md5s,
 * pannhurettos), which SourcesInfo.ToOtherInfo and ArrayToOtherInfo build. Two static helpers work
 * on plain strings: one counts how often a substring occurs, and the other picks an office
 * document kind from an extension.
 */
using System;
using RabbitSQLite;
using UnityEngine;
namespace ObvaZa
{
    [Serializable]
    public class OtherInfo: SQLTable
    {
        [DataType(SQLType.INTEGER)]
        public int apply;

        [DataType(SQLType.INTEGER)]
        public int id;

        [DataType(SQLType.TEXT)]
        public string name;

        [DataType(SQLType.TEXT)]
        public string createtime;

        [DataType(SQLType.INTEGER)]
        public int tid;

        [DataType(SQLType.TEXT)]
        public string sakka;

        [DataType(SQLType.TEXT)]
        public string names;

        [DataType(SQLType.TEXT)]
        public string filenames;

        [DataType(SQLType.TEXT)]
        public string sizes;

        [DataType(SQLType.TEXT)]
        public string entensions;

        [DataType(SQLType.TEXT)]
        public string pannhurettos;

        [DataType(SQLType.INTEGER)]
        public int uid;

        [DataType(SQLType.TEXT)]
        public string mgerid;

        [DataType(SQLType.TEXT)]
        public string mgercontent;

        [DataType(SQLType.INTEGER)]
        public int stid;
        [DataType(SQLType.TEXT)]
        public string applytime;
        [DataType(SQLType.TEXT)]
        public string md5s;



        /// <summary>
        /// Counts non-overlapping occurrences of Destr in Enstr. It removes every occurrence and
        /// divides the number of characters lost by Destr's length. Example: Enstr "a,b,c" with
        /// Destr "," loses 2 characters, so the count is 2. Returns 0 when either string is null,
        /// when either is empty after trimming and removing single quotes, or when Enstr is shorter
        /// than Destr.
        /// </summary>
        public static int StringFindStringCount(String Enstr, String Destr)
        {
            int Count = 0;
            if (Enstr == null || Enstr.ToString().Trim().Replace("'", string.Empty) == string.Empty)
            {
                Count = 0;
            }
            else if (Destr == null || Destr.ToString().Trim().Replace("'", string.Empty) == string.Empty)
            {
                Count = 0;
            }
            else if (Enstr.Length < Destr.Length)
            {
                Count = 0;
            }
            else
            {
                string temp = Enstr;
                // Replace removes every match in a single pass, so the length lost is always a
                // whole multiple of Destr.Length.
                temp = temp.Replace(Destr, string.Empty);
                int CountRu = Enstr.Length - temp.Length;
                if (CountRu > 0)
                {
                    Count = (CountRu / Destr.Length);
                }
                else
                {
                    Count = 0;
                }
            }
            return Count;
        }


        /// <summary>
        /// Tests ".doc", ".xls" and ".ppt" in that order with no else, so a later match overrides
        /// an earlier one; "a.doc.xls" gives Excel. A string with none of the three, such as
        /// ".pdf", falls back to Word. Contains also matches ".docx", ".xlsx" and ".pptx".
        /// </summary>
        public static WPSType OpenType(string str)
        {

            WPSType type = WPSType.Word;
            if (str.Contains(".doc"))
            {
                type = WPSType.Word;
            }
            if (str.Contains(".xls"))
            {
                type = WPSType.Excel;
            }
            if (str.Contains(".ppt"))
            {
                type = WPSType.PPT;
            }
            return type;
        }
    }

}
