/*
 * Lists articles in a recycled scroll view, where each row is an ArticleInfoItem showing a title,
 * a downloaded thumbnail and a tap action. ResLibArticlePanel loads pages through
 * GetArticleSearch, appends them to LstData, and publishes article titles to onSourceUpdate
 * whenever the list changes. Pulling past the end requests page + 1, and a non-empty search
 * replaces the list with page 0 of the results. Each ArticleInfoItem binds its data when created,
 * then downloads the thumbnail or falls back to a grey background. A tap opens the article in a
 * web view.
 */
using UnityEngine;
using BralaDor;
using ObvaZa;
using System.Collections.Generic;
using RabbitSQLite;
using UnityEngine.UI;
using System;

public class ResLibArticlePanel : ResLibSourceView,IAutomationField
{
    [ViewField]
    protected RabbitScrollRect ArticlePanel;

    /// <summary>
    /// Holds the loaded articles in display order. A row's index maps straight into this list.
    /// </summary>
    protected List<PageArticleInfo> LstData;

    int page = 1;
    string searchName = string.Empty;

    public ResLibArticlePanel(GameObject Item)
    {
        this.ahp = Item;
        LstData = new List<PageArticleInfo>();
    }

    public override void SearchSource(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            LstData.Clear();
            page = 1;
            // Pull-to-load is turned back on after an empty search resets the list.
            this.ArticlePanel.downFlushData = true;
            LoadNormalData();
            return;
        }

        // Searches always ask for page 0 and turn paging off, so only that one result page is
        // shown.
        Controller.Call<Routes>().GetArticleSearch(0, name, delegate(PageArticle infos)
        {
            ArticlePanel.downFlushData = false;
            LstData.Clear();
            InitInfinity(infos.data);
        });
    }

    public override void LoadNormalData()
    {
        if (string.IsNullOrEmpty(searchName))
            searchName = "nul";
        Controller.Call<Routes>().GetArticleSearch(page, searchName, delegate(PageArticle datas) { InitInfinity(datas.data); });
    }

    public override void OnDataChange()
    {
        List<string> titles = new List<string>();
        foreach (PageArticleInfo info in LstData)
        {
            titles.Add(info.Title);
        }

        if (onSourceUpdate != null)
            onSourceUpdate(titles.ToArray());
    }

    void InitInfinity(PageArticleInfo[] datas)
    {
        LstData.AddRange(datas);
        OnDataChange();
        this.ArticlePanel.infinity.SetAmount(LstData.Count);
        this.ArticlePanel.infinity.Init();
        // Detaching before attaching keeps BindRow attached once across repeated loads.
        this.ArticlePanel.infinity.updateChildrenCallback -= BindRow;
        this.ArticlePanel.infinity.updateChildrenCallback += BindRow;
        if (onDataLoaded != null)
            onDataLoaded();
    }

    private void BindRow(int index, Transform trans)
    {
        // Row indexes beyond the loaded articles get no item.
        if (LstData.Count >= index + 1)
        {
            // A new ArticleInfoItem is built on each recycled row, and it rebinds that row's view
            // to the article at this index.
            ArticleInfoItem ApI = new ArticleInfoItem(trans.gameObject, DataModel.CreateDatas(LstData[index]));
        }
    }

    void FlushInfinity(PageArticleInfo[] datas)
    {
        LstData.AddRange(datas);
        OnDataChange();
        this.ArticlePanel.infinity.SetAmount(LstData.Count);
        // Ends the pull-to-load state once the new page has been appended.
        this.ArticlePanel.EndLoadData();
    }

    protected override void Initialize(GameObject go)
    {
        base.Initialize(go);
        this.ArticlePanel.downFlushData = true;
        this.ArticlePanel.onFlushData += delegate()
        {
            // The page number is advanced before the request is sent.
            page++;
            PageArticleInfo[] datas = null;

            Controller.Call<Routes>().GetArticleSearch(page, searchName, delegate(PageArticle articles){ FlushInfinity(articles.data); });
        };

        LoadNormalData();
    }
}

/// <summary>
/// Binds one article row: its title, its thumbnail and the click handlers that open the article.
/// </summary>
public class ArticleInfoItem : ViewItem,IAutomationField
{

    [ViewTreeField("ViewRegion/LeftRegion")]
    protected Image Image;
    [ViewTreeField("ViewRegion/LeftRegion")]
    protected Image BG;
    [ViewField]
    protected Button ImageBtn;
    [ViewField]
    protected Text TitleName;
    [ViewField]
    protected Text Date;
    [ViewField]
    protected Text InfoText;
    [ViewField]
    protected Text looknum;
    [ViewField]
    protected RectTransform Bottom;
    [ViewField]
    protected RectTransform InfoRegion;

    private PageArticleInfo info;

    public ArticleInfoItem(GameObject Item, DataModel data)
    {
        // The item binds to an existing row object passed in by the list.
        this.ahp = Item; this.data = data;
        Create(null);
    }

    protected override void Initialize(GameObject go)
    {
        base.Initialize(go);
        // Without data the row keeps its current content and handlers.
        if (data == null)
            return;
        // Old listeners are removed first because rows are reused, so each tap opens only the
        // current article.
        InfoText.GetComponent<Button>().onClick.RemoveAllListeners();
        Image.GetComponent<Button>().onClick.RemoveAllListeners();
        InfoText.GetComponent<Button>().onClick.AddListener(OnClick);
        Image.GetComponent<Button>().onClick.AddListener(OnClick);

        info = data.GetData<PageArticleInfo>();
        InfoText.text = info.Title;

        // The thumbnail is fetched by MD5 + Type. On success the image replaces the background. On
        // failure the image is cleared, tinted light grey (240/255 per channel) and hidden, and
        // the plain background is shown.
        Require.WebDownLoad(Config.SoueceType.article, info.MD5 + info.Type, delegate(string path)
        {
            RabbitUtility.LoadSprite(path, delegate(Sprite sprite)
            {
                Image.gameObject.SetActive(true);
                BG.gameObject.SetActive(false);
                Image.sprite = sprite; Image.preserveAspect = true;
                Image.color = new Color(1, 1, 1, 1);
            });
        }, null, delegate(string str)
            {
                Image.sprite = null;
                Image.preserveAspect = true;
                Image.color = new Color(240f / 255f, 240f / 255f, 240f / 255f, 1);

                Image.gameObject.SetActive(false);
                BG.gameObject.SetActive(true);
            }
        );

    }

    public void HideBottom()
    {
        Bottom.gameObject.SetActive(false);
    }

    void OnClick()
    {
        DataModel data = new DataModel();
        // The web view gets a MatchArticleInfo built from the article's ArtID, together with the
        // full article record.
        data.AddData(new MatchArticleInfo() { ArtID = info.ArtID }, info);
        Controller.Call<Page>().ToShowWebView(this, data);
    }

}
