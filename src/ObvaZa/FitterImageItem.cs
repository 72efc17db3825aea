/*
 * Shows a downloaded picture in an Image component, with a text label for status until the picture
 * arrives. On Show, LoadBigData looks in the data model for a SourceImage and for a FilesInfo, and
 * starts a download for each one that is present. For a FilesInfo, the file name is its MD5
 * followed by its Type.
 */
using BralaDor;
using static BralaDor.Config;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class FitterImageItem : ViewItem, IAutomationField
    {
        [ViewField]
        private Text Text;
        private Image image;
        public ImageFitter imageFitter;
        public FitterImageItem(DataModel data) {
            this.data = data;
        }

        protected override void Initialize(GameObject go) {
            base.Initialize(go);
            image = ahp.GetComponent<Image>();
            imageFitter = ahp.GetComponent<ImageFitter>();
         }

        public override void Show() {
            base.Show();
            LoadBigData();

        }

        public override void LoadBigData() {
            base.LoadBigData();
            SourceImage default_data = data.GetData<SourceImage>();
            // If both data kinds are present, two downloads run, and whichever sprite loads last
            // is the one that stays.
            if (default_data != null) {
                DoLoad(default_data.filename);
            }
            FilesInfo filedata = data.GetData<FilesInfo>();
            if (filedata != null) {
                DoLoad(filedata.MD5 + filedata.Type);
            }
        }
        private void DoLoad(string filename) {
            // An empty path from the download means it failed, so the label shows the load-failed
            // text instead of a picture.
            Require.WebDownLoad(SoueceType.image, filename,(path) => {
                if (!string.IsNullOrEmpty(path)) {
                    RabbitUtility.LoadSprite(path, (sprite) => {
                        // The callbacks are asynchronous, so the GameObject may already be gone.
                        // The ahp check stops them from touching a destroyed item.
                        if (ahp) {
                            image.sprite = sprite;
                            image.preserveAspect = true;
                            // The status label is hidden only once a sprite has actually been
                            // assigned.
                            Text.gameObject.SetActive(false);
                        }
                    });
                }
                else {
                    if (ahp) {
                        Text.text = "加载失败！";
                    }
                }
            });
        }
    }
}
