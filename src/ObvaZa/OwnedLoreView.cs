/*
 * Lists the lore files cached in a local directory. On each Show it reads the file paths under
 * PublicController.GetLoreDir(), loads each one as a LoreInfo, and clones the first child of
 * Content into a new LoreItem row for it. A missing directory or an empty path list shows a modal
 * prompt instead.
 */
using System.Collections.Generic;
using BralaDor;
using UnityEngine;

namespace ObvaZa
{
    public class OwnedLoreView : ScrollView, IAutomationField
    {
        [ViewField] RectTransform Content;

        public OwnedLoreView(string name) : base(name)
        {
            TitleName = "已下载知识点";
            DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
        }

        public override void Show()
        {
            base.Show();
            Debug.LogError("DoShow");
            string dir = PublicController.GetLoreDir();
            Debug.LogError(dir);


            if (System.IO.Directory.Exists(dir))
            {
                Debug.LogError("1");
                List<string> paths = PublicController.Director(dir);
                // A null result and an empty result both end here with the same prompt as the
                // missing-directory branch.
                if (paths == null||paths.Count==0)
                {
                    ModalUtility.NormalModal("您还没有缓存知识点，快去添加吧！");
                    return;
                }
                foreach (var item in PublicController.Director(dir))
                {
                    LoreInfo info = RabbitUtility.LoadObject(item, true) as LoreInfo;
                    // The first child of Content is the row template that is cloned for every
                    // file.
                    GameObject itemGo = Content.GetChild(0).gameObject;
                    GameObject go = Content.AddChild(itemGo);
                    LoreItem loreItem = new LoreItem(go, DataModel.CreateDatas(info));
                    loreItem.Created(Content, loreItem.Show);
                }
                return;
            }
            else
            {
                ModalUtility.NormalModal("您还没有缓存知识点，快去添加吧！");
            }
        }
    }
}
