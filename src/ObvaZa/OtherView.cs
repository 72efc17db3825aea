/*
 * Hosts an OtherPanel in Content. It adds a LoreSource whose LoreID is the tid of the SourceInfo
 * in the shared data. It then creates the panel with that data, and shows and loads the panel once
 * creation finishes. Back runs the public callback after the base Back.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ObvaZa
{
    /// <summary>
    /// 加载三层目录数据
    /// 
    /// 在此界面对加载数据进行初始化并且加载
    /// </summary>
    public class OtherView : ScrollView, IAutomationField
    {
        [ViewField]
        private RectTransform Content;
        public OtherView(string name) : base(name)
        {
            TitleName = string.Empty;
            DontCache = true;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            var loreSource = new LoreSource();
            //因为接下来进行二级目录视频和图片,所以修改为请求这种资源的ID
            loreSource.LoreID = data.GetData<SourceInfo>().tid;
            // The LoreSource must be added before the panel is constructed, so the panel finds it
            // in the same DataModel.
            data.AddData(loreSource);
            var ins = new OtherPanel(this, data);
            ins.Created(Content, () =>
            {
                ins.Show();
                // The panel is shown before its data loads.
                ins.LoadNormalData();
            });
        }

        /// <summary>
        /// Set by the caller. When it is null, Back skips it.
        /// </summary>
        public UnityAction callback;

        public override void Back()
        {
            base.Back();
            if (callback != null)
            {
                callback();
            }
        }
    }
}
