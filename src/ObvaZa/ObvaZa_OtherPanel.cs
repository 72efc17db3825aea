/*
 * Shows the "other" resource files of a source as a list of items, rebuilt every time the panel is
 * enabled. When the panel's data holds an OtherInfo, that record may pack several files into
 * comma-separated fields, and OtherItems splits it back into one OtherSourceItem per file.
 * InfosHandler does the reverse, joining an array of records into one with comma-joined fields.
 * MultiTaskInfo is the reply shape for paged task requests.
 */
using UnityEngine;
using BralaDor;
using RabbitSQLite;

using System;

namespace ObvaZa {
    /// <summary>
    /// Holds one page of tasks in `list`. The task panels use an empty `list` as the end-of-pages
    /// signal.
    /// </summary>
    public class MultiTaskInfo : SQLObject
    {
        public int total;
        public TaskInfo[] list;
    }

    public class OtherPanel : SourcePanel,IAutomationField
    {

        [ViewField]
        RectTransform Content;

        protected View ParentView;

        public OtherPanel(View parentView, DataModel data)
        {
            ParentView = parentView; this.data = data;
            // With caching turned off, OnEnable rebuilds the list from the current data each time.
            DontCache = true;
        }
        
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            DoInit();
        }

        void DoInit()
        {
            // The old items are removed before any new ones are created.
            UnityUtility.ClearImmediate(Content, true);

            OtherInfo otherData = data.GetData<OtherInfo>();
            if (otherData == null)
            {
                Controller.Call<Routes>().GetSourceInfo(data.GetData<LoreSource>().LoreID, RequireSourceType.other, delegate(SourcesInfo[] infos)
                {

                });
            }
            else
            {
                OtherItems(otherData);
            }

            
        }

        /// <summary>
        /// Joins each field across all records with commas, in array order. Example: names "a" and
        /// "b" give "a,b", and the same holds for every other field. An empty array gives empty
        /// strings for all fields. Createtime is not carried over.
        /// </summary>
        private OtherInfo InfosHandler(OtherInfo[] infos)
        {
            string names = string.Empty;
            string filenames = string.Empty;
            string entensions = string.Empty;
            string pannhurettos = string.Empty;
            string sizes = string.Empty;
            string md5s = string.Empty;

            for (int i = 0; i < infos.Length; i++)
            {
                OtherInfo info = infos[i];
                if (info == infos[0])
                {
                    names = info.names;filenames = info.filenames;
                    entensions = info.entensions; pannhurettos = info.pannhurettos;
                    sizes = info.sizes; md5s = info.md5s;
                }
                else 
                {
                    names = names + "," + info.names; filenames = filenames + "," + info.filenames;
                    entensions = entensions + "," + info.entensions; pannhurettos = pannhurettos + "," + info.pannhurettos;
                    sizes = sizes + "," + info.sizes; md5s = md5s + "," + info.md5s;
                }
            }

            return new OtherInfo(){names = names, filenames = filenames, entensions = entensions, pannhurettos = pannhurettos,sizes = sizes, md5s = md5s };
        }

        void OtherItems(OtherInfo otherData)
        {
            DataModel data = new DataModel();
            // The loop below makes splitCount + 1 items and reads index i of every split field, so
            // each field must have at least that many comma-separated parts.
            int splitCount = OtherInfo.StringFindStringCount(otherData.names, ",");

            if (splitCount != 0)
            {
                string[] names = otherData.names.Split(new char[] { ',' });
                string[] filenames = otherData.filenames.Split(new char[] { ',' });
                string[] entensions = otherData.entensions.Split(new char[] { ',' });
                string[] pannhurettos = otherData.pannhurettos.Split(new char[] { ',' });
                string[] sizes = otherData.sizes.Split(new char[] { ',' });
                string[] md5s = otherData.md5s.Split(new char[] { ',' });

                // Example: names "x,y" with splitCount 1 gives two items, named x and y. Each
                // takes part i of every field and the shared createtime.
                for (int i = 0; i < splitCount + 1; i++)
                {
                    data = new DataModel();
                    OtherInfo info = new OtherInfo()
                    {
                        names = names[i],
                        filenames = filenames[i],
                        entensions = entensions[i],
                        pannhurettos = pannhurettos[i],
                        sizes = sizes[i],
                        md5s = md5s[i],
                        createtime = otherData.createtime
                    };
                    data.AddData(info);

                    OtherSourceItem osi = new OtherSourceItem(data);
                    osi.Created(Content, delegate() { osi.Show(); });
                }
            }
            else
            {
                // A record with no separators is shown as one item unchanged.
                data.AddData(otherData);
                OtherSourceItem osi = new OtherSourceItem(data);
                osi.Created(Content, delegate() { osi.Show(); });
            }
        }

    }
}
