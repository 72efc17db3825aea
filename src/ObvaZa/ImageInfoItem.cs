/*
 * Fills a list row for an image or assignment resource from the ImageInfo in its data model. It
 * builds a SourceInfo and a LayerInfo from that ImageInfo and adds them to the same data model.
 * Text is truncated to lengths derived from the current view width. For assignment-type entries
 * the picture column is hidden. For other entries the thumbnail is downloaded, or a placeholder
 * background is shown. Clicking the text or the picture fetches the type tree and, if a match is
 * found, opens the source view with this data model.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;
using static BralaDor.Config;
using RabbitSQLite;
using System.Linq;

namespace ObvaZa
{
    public class ImageInfoItem : ViewItem, IAutomationField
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

        SourceInfo si;
        /// <summary>
        /// Binds to an existing GameObject and calls Create immediately. The other constructor
        /// leaves creation to the caller.
        /// </summary>
        public ImageInfoItem(GameObject Item,DataModel data) {
            this.ahp = Item;
            this.data = data;
            Create(null);
        }

        public ImageInfoItem(DataModel data) {
            this.data = data;
        }

        protected override void Initialize(GameObject go) {
            base.Initialize(go);
            // A row built without data keeps whatever the template shows.
            if (data == null) return;
            ImageInfo imginfo = data.GetData<ImageInfo>();
            si = new SourceInfo();
            si.select = SelectSourceType.Single;
            si.stid = imginfo.stid;
            si.tid = imginfo.tid;
            LayerInfo li = new LayerInfo();
            li.Name = imginfo.name;
            data.AddData(si, li);
            // The view count is written only when stid is 2.
            if (si.stid == 2) {
                looknum.text = imginfo.look.ToString();
            }
            if (imginfo.imagetype == SoueceType.other) {
                //作业任务
                int w = Mathf.RoundToInt(ViewWrapper.GetCurrentSize().x);
                // The info region is inset 20 from the left edge and sized to the width minus 70,
                // which takes over the space of the hidden picture column.
                InfoRegion.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 20, w - 70);
                // Character limits scale with width. For w 1080, the title keeps (720)/26 = 27
                // characters and the info keeps (1080-304)/16 = 48.
                int v1 = (w * 2 / 3) / 26;
                TitleName.text = RabbitUtility.CutLabel(imginfo.name, v1);
                // Only the part before the first space of createtime is shown, so a "date time"
                // value is reduced to its date.
                Date.text = imginfo.createtime.Split(' ')[0];
                int v2 = (w - 304) / 16;
                InfoText.text = RabbitUtility.CutLabel(imginfo.info, v2) + "<color=#" + RabbitUtility.ThemeHtmlColor + ">《详情》</color>";
                Image.transform.parent.gameObject.SetActive(false);
            }
            else {
                int w = Mathf.RoundToInt(ViewWrapper.GetCurrentSize().x);
                int v1 = (w * 2 / 3) / 26;
                TitleName.text = RabbitUtility.CutLabel(imginfo.name,v1);
                Date.text = imginfo.createtime.Split(' ')[0];
                int v2 = (w - 304) / 16;
                InfoText.text = RabbitUtility.CutLabel(imginfo.info,v2) + "<color=#" + RabbitUtility.ThemeHtmlColor + ">《详情》</color>";
                if (!string.IsNullOrEmpty(imginfo.filename)) {
                    Require.WebDownLoad(imginfo.imagetype,imginfo.filename ,(path) => {
                        RabbitUtility.LoadSprite(path, (sprite) => {
                            Image.gameObject.SetActive(true);
                            BG.gameObject.SetActive(false);
                            Image.sprite = sprite;
                            Image.preserveAspect = true;
                            Image.color = new Color(1f, 1f, 1f, 1f);
                        });
                    }, null, (str) => {
                        Image.sprite = null;
                        Image.preserveAspect = true;
                        Image.color = new Color(240 / 255f, 240 / 255f, 240 / 255f, 1f);
                        Image.gameObject.SetActive(false);
                        BG.gameObject.SetActive(true);
                    });
                }
                else {
                    Image.gameObject.SetActive(false);
                    BG.gameObject.SetActive(true);
                }
            }

            // Existing listeners are cleared before adding new ones, so running Initialize again
            // does not register OnClick twice.
            InfoText.GetComponent<Button>().onClick.RemoveAllListeners();
            Image.GetComponent<Button>().onClick.RemoveAllListeners();

            InfoText.GetComponent<Button>().onClick.AddListener(OnClick);
            Image.GetComponent<Button>().onClick.AddListener(OnClick);

        }
        public void HideBottom() {
            Bottom.gameObject.SetActive(false);
        }
        private void OnClick() {
            Controller.Call<Routes>().GetTypeInfo(trees => {
                // Finds type-tree entries whose id3 equals the resource's tid. The first match
                // supplies sid before navigation. If nothing matches, the click does nothing.
                var tree = trees.Where(x => x.id3 == si.tid);
                if (tree.Count() > 0) {
                    si.sid = tree.First().sid;
                    Controller.Call<Page>().ToSourceView(null, data);
                }
            });
        }
    }
}
