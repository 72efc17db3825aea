/*
 * Shows one chat message with the same data flow as the other-user item but without an icon click
 * handler. Initialize reads a ClassChatInfo and an EachChatInfo from the data model. Show writes
 * name, content, icon and time from each non-null one, writing EachChatInfo last, and reorders the
 * item by isInitial: 0 moves it to first sibling and 1 to last. WordTxtControl then measures the
 * filled text to decide how the bubble sizes.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;
using RabbitSQLite;

namespace ObvaZa
{
    public class ChatUserItem : ViewItem, IAutomationField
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

        public ChatUserItem(DataModel data)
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
                // Values of isInitial other than 0 and 1 leave the sibling order unchanged.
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
        }
        void ShowSingleMsg(ClassChatInfo info)
        {
            NameTxt.text = info.RealName;
            WordTxt.text = info.Content;
            LoadIco(info.HeadPath, Ico);
            TimeTxt.GetChild(0).GetComponent<Text>().text = info.CreateTime.ToString("yyyy-MM-dd HH:mm");
            // ShowTime must be exactly 1 for the time row to appear; 0 or any other value hides
            // it.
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
            if (!string.IsNullOrEmpty(path))
            {
                // The image fetch is delegated to PublicController, which receives the path and
                // the target Image.
                Controller.Call<PublicController>().GetImage(path, ico);
            }
        }
        void WordTxtControl()
        {
            float fullW = rectTransform.rect.width - (Main.padding.left + Main.padding.right);
            float W = WordTxt.preferredWidth;
            // When the text's preferred width meets or exceeds the padded item width, the
            // background fitter stops sizing width to content and sizes height instead, so long
            // messages wrap. Shorter text keeps the fitter's existing settings.
            if (W >= fullW)
            {
                BG.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                BG.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
        }
    }
}
