/*
 * Shows a text-and-images source panel. Initialize reads SourceInfo from the data, then either
 * takes labels from an attached LoreInfo or requests label sources for the tid from the server.
 * Each ShowPanel overload fires onDataLoaded and fills the title and indented content from the
 * first entry, or shows a placeholder when nothing came back. LoadBigData waits until a label or a
 * source is stored, then builds one clickable image item per file; each item opens a texture modal
 * and records an analytics event. MakeTime grants a one-time score for task sources.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{
    public class WordsPanel : SourcePanel, IAutomationField
    {
        [ViewField] RectTransform WordPanel;
        [ViewField] RectTransform TexturePanel;
        [ViewField] Text Title;
        [ViewField] Text Content;
        protected View ParentView;
        /// <summary>
        /// Exactly one of labelInfo and source gets filled, depending on which loading path ran;
        /// LoadBigData waits on both.
        /// </summary>
        protected LabelInfo labelInfo;
        private LoreInfo lore;
        private SourcesInfo source;

        public WordsPanel(View parentView, DataModel data)
        {
            this.ParentView = parentView;
            this.data = data;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            //获取标签数据
            sourceInfo = data.GetData<SourceInfo>();
            int tid = sourceInfo.tid;
            Content.gameObject.AddComponent<TextHelper>();
            string label = string.Format("{0}label_{1}", PublicController.GetSourceDir(), sourceInfo.tid);

            lore = data.GetData<LoreInfo>();
            // An attached LoreInfo supplies the labels directly; otherwise they are fetched by tid
            // and arrive through the SourcesInfo overload.
            if (lore != null)
            {
                LabelInfo[] labels = lore.label;
                ShowPanel(labels);
            }
            else
            {
                Controller.Call<Routes>().GetSourceInfo(tid, RequireSourceType.label, (SourcesInfo[] datas) =>
                {
                    ShowPanel(datas);
                });
            }
        }

        private void ShowPanel(LabelInfo[] datas)
        {
            Debug.LogError(datas);
            //回调数据（图片）
            if (this.onDataLoaded != null)
            {
                this.onDataLoaded();
            }
            // A destroyed Unity object tests false here, so a response that arrives after
            // destruction does not touch the UI.
            if (ahp)
            {
                //无标签数据
                if (datas == null)
                {

                    Title.alignment = TextAnchor.MiddleCenter;
                    Title.text = "暂时还没有内容哦！";
                }
                else if (datas.Length > 0)
                {
                    // Only the first entry is shown.
                    var tmp = datas[0];
                    labelInfo = tmp;
                    Title.text = tmp.name;
                    // Adds spaces after every line break, indenting each line after the first.
                    string str = tmp.info.Replace("\n", "\n       ");
                    // The content is set later through WaitFrame so that preferredHeight is
                    // measured after layout.
                    RabbitUtility.WaitFrame(()=> { SetContent(str); },50);
                    MakeTime();
                }
                else
                {
                    Title.alignment = TextAnchor.MiddleCenter;
                    Title.text = "内容走丢了，快去把他找回来吧！";
                    ahp.SetActive(false);
                }
            }
        }

        private void ShowPanel(SourcesInfo[] datas)
        {
            //回调数据（图片）
            if (this.onDataLoaded != null)
            {
                this.onDataLoaded();
            }
            if (ahp)
            {
                //无标签数据
                if (datas == null)
                {

                    Title.alignment = TextAnchor.MiddleCenter;
                    Title.text = "暂时还没有内容哦！";
                }
                else if (datas.Length > 0)
                {
                    var tmp = datas[0];
                    source = tmp;
                    Title.text = source.sourceName;
                    string str = source.pannhuretto.Replace("\n", "\n       ");
                    RabbitUtility.WaitFrame(() => { SetContent(str); }, 50);
                    MakeTime();
                }
                else
                {
                    Title.alignment = TextAnchor.MiddleCenter;
                    Title.text = "内容走丢了，快去把他找回来吧！";
                    ahp.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Content taller than 400 is capped at 400 and a child overlay image is shown. Clicking
        /// the button sets preferredHeight to -1, which disables the LayoutElement height, and the
        /// text expands to its natural size.
        /// </summary>
        private void SetContent(string content)
        {
            Content.text = content;
            if (Content.preferredHeight > 400f)
            {
                Content.GetComponent<LayoutElement>().preferredHeight = 400f;
                Content.FindChild<Image>(string.Empty).gameObject.SetActive(true);
                Content.FindFree<Button>(string.Empty).onClick.AddListener(() =>
                {
                    Content.GetComponent<LayoutElement>().preferredHeight = -1f;
                    Content.FindChild<Image>(string.Empty).gameObject.SetActive(false);
                });
            }
        }

        /// <summary>
        /// Only TaskLore sources award a score. GetScore is cleared after the call, so the score is
        /// given at most once per panel.
        /// </summary>
        private void MakeTime()
        {
            if (sourceInfo.select == SelectSourceType.TaskLore)
            {
                //后面调用加分
                if (GetScore != null)
                {
                    GetScore(1, 1f);
                    GetScore = null;
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
        }

        public override void LoadBigData()
        {
            base.LoadBigData();
            // Each wait runs its loader only once its own field is set; in practice only one of
            // them fires.
            RabbitUtility.YieldReturn(() => { return labelInfo != null; }, LoadImage);
            RabbitUtility.YieldReturn(() => { return source != null; }, ()=> { LoadImage(source); });
        }

        /// <summary>
        /// Builds a FitterImageItem under TexturePanel's first child for each label image. A click
        /// opens a texture modal on the parent view and records an event with the source's tid and
        /// name.
        /// </summary>
        private void LoadImage()
        {
            var filesId = labelInfo.GetLabelImages();
            foreach (var item in filesId)
            {
                FitterImageItem fitter = new FitterImageItem(DataModel.CreateDatas(item));
                fitter.Created(TexturePanel.GetChild(0), () =>
                {
                    fitter.imageFitter.onImageClick.AddListener((Image image) =>
                    {
                        TextureModal tm = new TextureModal(image);
                        tm.Created(ParentView.rectTransform, () =>
                        {
                            tm.Show();
                            System.Collections.Hashtable h = new System.Collections.Hashtable();
                            h.Add("知识点ID", sourceInfo.tid);
                            h.Add("知识点名称", sourceInfo.name);
                            com.analysdk.unity3d.AnalySDK.trackEvent("查看图片", h);
                        });
                    });
                    fitter.Show();
                });
            }
        }

        /// <summary>
        /// Same as the label overload, but the items come from the source's file list.
        /// </summary>
        private void LoadImage(SourcesInfo source)
        {
            
            foreach (var item in source.file)
            {
                FitterImageItem fitter = new FitterImageItem(DataModel.CreateDatas(item));
                fitter.Created(TexturePanel.GetChild(0), () =>
                {
                    fitter.imageFitter.onImageClick.AddListener((Image image) =>
                    {
                        TextureModal tm = new TextureModal(image);
                        tm.Created(ParentView.rectTransform, () =>
                        {
                            tm.Show();
                            System.Collections.Hashtable h = new System.Collections.Hashtable();
                            h.Add("知识点ID", sourceInfo.tid);
                            h.Add("知识点名称", sourceInfo.name);
                            com.analysdk.unity3d.AnalySDK.trackEvent("查看图片", h);
                        });
                    });
                    fitter.Show();
                });
            }
        }
    }
}
