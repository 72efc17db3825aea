/*
 * Binds a lore entry to an existing GameObject. If the data model holds a LoreInfo, the item shows
 * that layer's name and its button opens the source view limited to that lore point. If not, it
 * only shows the name from a Layer. LoadingProcess updates a fill bar and a percentage, and
 * destroys the item once the value reaches 1.
 */
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class LoreItem : ViewItem, IAutomationField
    {
        [ViewField]
        private Text NameLabel;
        [ViewField]
        private Text ProgressLabel;
        [ViewField]
        private Image ProgressImage;
        [ViewField]
        private Button LoreButton;
        public LoreItem(GameObject body,DataModel data) {
            this.ahp = body;
            this.data = data;
        }

        protected override void Initialize(GameObject go) {//可以重写
            base.Initialize(go);

            // Data without a LoreInfo is expected to carry a Layer instead.
            if (data.GetData<LoreInfo>()!=null) {
                NormalLore();
            }
            else {
                Layer layer = data.GetData<Layer>();
                NameLabel.text = layer.name;
            }
            
        }

        public override void Show() {//其他加载处理
            base.Show();            
        }

        private void NormalLore() {
            NameLabel.text = data.GetData<LoreInfo>().layer.name;
            ahp.SetActive(true);
            LoreButton.onClick.AddListener(() => {
                // The LoreInfo is read again on each click, so it comes from the data model as it
                // is at that moment.
                LoreInfo l = data.GetData<LoreInfo>();
                var si = new SourceInfo();
                si.Limited = true;
                si.name = l.layer.name;
                // The SourceInfo is limited to this layer's id, under the current user's sid. It
                // is passed to the source view together with the layer name and the LoreInfo.
                si.select = SelectSourceType.NormalLore;
                si.sid = UserMger.Ins.User.Sid;
                si.tid = l.layer.id;
                LayerInfo li = new LayerInfo();
                li.Name = l.layer.name;
                li.SmallName = string.Empty;
                Controller.Call<Page>().ToSourceView(this, DataModel.CreateDatas(si,li,l));
            });
        }

        //装载进度处理
        public void LoadingProcess(float f) {
            // f is a fraction: 0.456 fills 45.6% of the image and shows "45%", because the label
            // is floored.
            ProgressImage.fillAmount = f;
            ProgressLabel.text = Mathf.FloorToInt(f * 100) + "%";
            // At 1 or more, the item destroys itself, which removes the progress display.
            if (f >= 1) {
                Destroy();
            }

        }

    }
}
