/*
 * Shows one chat message from another user. Initialize pulls a ClassChatInfo and an EachChatInfo
 * from the data model, and Show relies on those fields. Show fills the name, content, icon and
 * timestamp from each one that is non-null, so when both exist the EachChatInfo values are written
 * last and win. An isInitial of 0 moves the item to the top of its siblings and 1 moves it to the
 * bottom. WordTxtControl runs after the text is set, so it measures the final content, and
 * clicking the icon opens the single chat view built from SingleChatInfo.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;
using RabbitSQLite;

namespace ObvaZa
{
    public class ChatOtherItem : ViewItem, IAutomationField
    {
        [ViewTreeField("UserMsg")]
        Image Ico;
        [ViewTreeField("UserMsg")]
        Text NameTxt;
        [ViewTreeField("Main/BG")]
        Text WordTxt;
        [ViewTreeField("Main")]
        Image BG;
        [ViewField]
        VerticalLayoutGroup Main;
        [ViewField]
        RectTransform TimeTxt;
        ClassChatInfo SingleChatInfo;
        EachChatInfo EachChatInfo;

        public ChatOtherItem(DataModel data)
        {
            this.data = data;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            SingleChatInfo = data.GetData<ClassChatInfo>();
            EachChatInfo = data.GetData<EachChatInfo>();
        }
        public override void Show()
        {
            base.Show();
            if (SingleChatInfo != null)
            {
                ShowSingleMsg(SingleChatInfo);
                switch (SingleChatInfo.isInitial)
                {
                    case 0:
                        ahp.transform.SetAsFirstSibling();
                        break;
                    case 1:
                        ahp.transform.SetAsLastSibling();
                        break;
                }
            }
            if (EachChatInfo != null)
            {
                ShowEachMsg(EachChatInfo);
                switch (EachChatInfo.isInitial)
                {
                    case 0:
                        ahp.transform.SetAsFirstSibling();
                        break;
                    case 1:
                        ahp.transform.SetAsLastSibling();
                        break;
                }
            }
            WordTxtControl();
            Ico.GetComponent<Button>().onClick.AddListener(() =>
            {
                Controller.Call<Page>().ToChatSingleView(this, DataModel.CreateDatas(SingleChatInfo));
            });
        }
        void ShowSingleMsg(ClassChatInfo info)
        {
            NameTxt.text = info.RealName;
            WordTxt.text = info.Content;
            LoadIco(info.HeadPath, Ico);
            // The timestamp text lives on TimeTxt's first child, and the whole TimeTxt row is
            // visible only when ShowTime equals 1.
            TimeTxt.GetChild(0).GetComponent<Text>().text = info.CreateTime.ToString("yyyy-MM-dd HH:mm");
            TimeTxt.gameObject.SetActive(info.ShowTime == 1);
        }
        void ShowEachMsg(EachChatInfo info)
        {
            NameTxt.text = info.RealName;
            WordTxt.text = info.Content;
            LoadIco(info.HeadPath, Ico);
            TimeTxt.GetChild(0).GetComponent<Text>().text = info.CreateTime.ToString("yyyy-MM-dd HH:mm");
            TimeTxt.gameObject.SetActive(info.ShowTime == 1);
        }
        void LoadIco(string path, Image ico)
        {
            // A null or empty path skips the request and leaves the icon image as it was.
            if (!string.IsNullOrEmpty(path))
            {
                Controller.Call<PublicController>().GetImage(path, ico);
            }
        }
        void WordTxtControl()
        {
            // Available width is the item's width minus the layout padding, e.g. 600 - (20 + 20) =
            // 560. A preferred text width of 700 reaches that limit and switches the background
            // fitter so the bubble stops growing sideways and grows in height instead, while a
            // width of 300 leaves the fitter untouched.
            float fullW = rectTransform.rect.width - (Main.padding.left + Main.padding.right);
            float W = WordTxt.preferredWidth;
            if (W >= fullW)
            {
                BG.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                BG.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
        }
    }
}
