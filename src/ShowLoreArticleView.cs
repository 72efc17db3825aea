/*
 * Lets a user choose one article for each lore point of the task held in the view's data. It
 * creates one LoreArticleItem per lore point and reveals the Next button once the last item has
 * been shown. On click, it requires every item to have a selection, then copies the choices into
 * the task's diclore_article and opens the task-making view.
 */
using BralaDor;
using System.Collections.Generic;
using ObvaZa;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using EasyAR;

public class ShowLoreArticleView : ScrollView, IAutomationField
{
    #region ViewField
    [ViewField]
    RectTransform Content;
    [ViewField]
    Button Next;
    #endregion
    int selectedArticleID;
    public UnityAction<int> action;
    TaskInfo taskInfo;
    /// <summary>
    /// Keyed by lore point id; a repeated id in LorePointIDs makes Add throw.
    /// </summary>
    Dictionary<int, LoreArticleItem> lore_article = new Dictionary<int, LoreArticleItem>();
    public ShowLoreArticleView(string name) : base(name)
    {
        TitleName = "选择精讲文章";
        DontCache = true;
    }

    protected override void Initialize(GameObject go)
    {
        base.Initialize(go);
        taskInfo = data.GetData<TaskInfo>();
        LoadNormalData();
    }
    public override void LoadNormalData()
    {
        base.LoadNormalData();
        GameObject item1 = Content.GetChild(0).gameObject;
        ToggleGroup group1 = Content.GetComponent<ToggleGroup>();
        Layer layer = data.GetData<Layer>();
        taskInfo = data.GetData<TaskInfo>();
        foreach (int lorePoint in taskInfo.LorePointIDs)
        {
            LoreArticleItem item = new LoreArticleItem(lorePoint,false);
            item.Created(Content, item.Show);
            lore_article.Add(lorePoint, item);
            item.show += delegate ()
            {
                // Only the item for the last lore point in the list enables Next, which is moved
                // to the end so it sits below all the items.
                if (lorePoint == taskInfo.LorePointIDs[taskInfo.LorePointIDs.Count - 1])
                {
                    Next.transform.SetAsLastSibling();
                    Next.gameObject.SetActive(true);
                    Next.onClick.AddListener(delegate ()
                    {
                        foreach (KeyValuePair<int, LoreArticleItem> pair in lore_article)
                        {
                            // A selectedArticleID of 0 means no selection; the first such item
                            // stops the click with a modal.
                            if (pair.Value.selectedArticleID == 0)
                            {
                                ModalUtility.NormalModal("您有未选择文章的知识点，请核对信息！");
                                return;
                            }
                        }
                        MakeTaskInfo();
                        Controller.Call<Page>().ToMakeTask(this, DataModel.CreateDatas(taskInfo));
                        // When set, action receives this view's selectedArticleID, and the title
                        // bar's back click is then triggered.
                        if (action != null)
                        {
                            action(selectedArticleID);
                            ViewWrapper.Title.BackClick();
                        }
                    });
                }
            };
        }
    }
    void MakeTaskInfo()
    {
        foreach (KeyValuePair<int, LoreArticleItem> pair in lore_article)
        {
            // New lore points are added and existing entries are overwritten, so earlier choices
            // are replaced.
            if (!taskInfo.diclore_article.ContainsKey(pair.Key))
            {
                taskInfo.diclore_article.Add(pair.Key, pair.Value.selectedArticleID);
            }
            else
            {
                taskInfo.diclore_article[pair.Key] = pair.Value.selectedArticleID;
            }
        }
    }
}
