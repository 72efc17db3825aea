/*
 * Sends user feedback text and offers up to four image slots. Submit sends the text through
 * SetFeedBack only when the text is non-empty. On success a thank-you modal is shown, and both of
 * its callbacks navigate back; on failure a failure modal is shown. CreateNext adds an image slot
 * and wires its events, which add another slot when more room is needed.
 */
using System.Collections.Generic;
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class FeedbackView : ShareView, IAutomationField
    {
        [ViewField]
        Button Submit;
        [ViewField]
        RectTransform pics;
        [ViewField]
        InputField InputField;

        public FeedbackView(string name) : base(name)
        {
            TitleName = "反馈";
            DontCache = true;
        }

        /// <summary>
        /// Tracks the image slots still alive; onDestroy uses it to find out whether an empty slot
        /// remains.
        /// </summary>
        List<AddImageItem> lst = new List<AddImageItem>();

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            CreateNext();
            Submit.onClick.AddListener(()=> {
                if (InputField.text.Length>0)
                {
                    Controller.Call<Routes>().SetFeedBack(InputField.text,  (ResultData data) =>
                    {
                        if (data.Success())
                        {
                            ModalUtility.ImageModal("感谢您的反馈！",null,()=> {
                                ViewWrapper.Title.BackClick();

                            },()=> {
                                ViewWrapper.Title.BackClick();

                            });
                        }
                       else
                        {
                            ModalUtility.ImageModal("提交失败！", null, null, null);
                        }

                    });

                }
                else
                {
                    ModalUtility.NormalModal("请输入反馈内容！");
                }
              


            });
        }

        void CreateNext()
        {
            AddImageItem go = new AddImageItem();
            go.Created(pics, go.Show);

            lst.Add(go);

            // Once a slot has loaded an image, a new empty slot is added while the container holds
            // fewer than four children.
            go.onDataLoaded += delegate
            {
                if (pics.childCount < 4)
                {
                    CreateNext();
                }
            };

            go.onDestroy += delegate (View view)
            {
                lst.Remove(view as AddImageItem);

                // True when some remaining slot has not loaded an image yet; a new slot is added
                // only when no empty slot is left.
                bool hechBlank = false;
                foreach (AddImageItem item in lst)
                {
                    if (!item.isLoad)
                    {
                        hechBlank = true;
                        break;
                    }
                }

                if (pics.childCount <= 4 && !hechBlank)
                {
                    CreateNext();
                }
            };
        }
    }
}
