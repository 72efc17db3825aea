/*
 * Implements a post-composition page with a text input and a growing grid of image slots,
 * submitted together as one upload. Initialization registers a per-frame Update, which Destroy
 * removes, binds the input and submit listeners, and creates the first AddImageItem slot. Each
 * slot that loads an image adds the next slot until pics holds nine children. Submit gathers the
 * non-empty image paths and uploads them with the text and the current user's ID; on success with
 * an action set, it navigates back and invokes that action. ShowInfo and ShowImageInfo are
 * SQLObject shapes for post text, a user id and image file bytes.
 */
using UnityEngine;
using BralaDor;
using UnityEngine.UI;
using RabbitSQLite;
using System.Collections.Generic;

namespace ObvaZa
{
    public class ShowInfo : SQLObject
    {
        public string Content;
        public int Uid;
        public List<ShowImageInfo> ImageInfoList;
        public ShowInfo()
        {
            // The list is created here, so a default-constructed ShowInfo never has a null
            // ImageInfoList.
            ImageInfoList = new List<ShowImageInfo>();
        }
    }
    public class ShowImageInfo : SQLObject
    {
        public byte[] File;
        public string Filename;

    }
    /// <summary>
    /// 添加评论
    /// </summary>
    public class AddCommentView : ShareView, IAutomationField
    {
        [ViewField]
        RectTransform ViewPanel;
        [ViewField]
        RectTransform pics;
        [ViewField]
        Button Submit;
        [ViewField]
        InputField InputField;
        [ViewField]
        Text WordText;
        /// <summary>
        /// Mirrors the input text through onValueChanged; it is null until the first edit and is
        /// reset to null after a successful upload.
        /// </summary>
        string Backstr;
        /// <summary>
        /// Accumulates frame time so the word counter refreshes about every 1.5 seconds instead of
        /// every frame.
        /// </summary>
        float timer = 0;
        List<AddImageItem> AddImageItemList = new List<AddImageItem>();
        List<string> ImagePaths;
        /// <summary>
        /// The caller must set this before submitting, because the success branch requires it to be
        /// non-null; otherwise the failure branch runs.
        /// </summary>
        public UnityEngine.Events.UnityAction action;
        List<string> md5s = new List<string>();
        List<byte[]> byteList = new List<byte[]>();
        public AddCommentView(string name) : base(name)
        {
            TitleName = "发布动态";
            DontCache = true;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            ImagePaths = new List<string>();
            RabbitUtility.AddUpdate(Update);
            BindListener();
            CreateNext();
        }
        /// <summary>
        /// Growth rule: a loaded slot adds another while pics has fewer than 9 children. Example:
        /// when the 8th slot loads, 8 &lt; 9 and a 9th is created; when the 9th loads, growth
        /// stops.
        /// </summary>
        void CreateNext()
        {
            AddImageItem item = new AddImageItem();
            item.Created(pics, item.Show);
            AddImageItemList.Add(item);
            item.onDataLoaded += () =>
            {
                if (pics.childCount < 9)
                {
                    CreateNext();
                }
            };
            item.action += () =>
            {
                AddImageItemList.Remove(item);

                // True means an empty slot still exists, so removing an image must not add another
                // one.
                bool state = false;
                foreach (var text in AddImageItemList)
                {
                    if (!text.isLoad)
                    {
                        state = true;
                        break;
                    }
                }
                if (pics.childCount <= 9 && !state)
                {
                    CreateNext();
                }
            };
        }
        void BindListener()
        {
            InputField.onValueChanged.AddListener((string call) =>
            {
                Backstr = call;

            });
            Submit.onClick.AddListener(() =>
            {
                // Disabled to block repeated taps during validation and upload; it is re-enabled
                // on empty text or on upload failure.
                Submit.interactable = false;
                // Text is required, so images alone cannot be submitted.
                if (string.IsNullOrEmpty(Backstr))
                {
                    ModalUtility.NormalModal("请输入动态内容！");
                    Submit.interactable = true;
                    return;
                }
                else
                {
                    if(!string.IsNullOrEmpty(Backstr) || AddImageItemList.Count != 0)
                    {
                        if (AddImageItemList.Count != 0)
                        {
                            // Cleared on every submit so a retry after failure does not duplicate
                            // paths; slots with no ImagePath are skipped.
                            ImagePaths.Clear();
                            for (int i = 0; i < AddImageItemList.Count; i++)
                            {
                                if (!string.IsNullOrEmpty(AddImageItemList[i].ImagePath))
                                {
                                    ImagePaths.Add(AddImageItemList[i].ImagePath);
                                }

                            }

                            // The loading overlay is turned on before the request and turned off
                            // in both result branches.
                            ViewWrapper.LoadingState(true);
                            Controller.Call<Routes>().UploadPics(UserMger.Ins.User.ID, Backstr, ImagePaths
                                    , (PicsResultData data) =>
                                    {
                                        if (data.Success() && action != null)
                                        {
                                            // Clears the text first, then navigates back, then
                                            // notifies the caller.
                                            Backstr = null;
                                            ViewWrapper.Title.BackClick();
                                            action();
                                            ViewWrapper.LoadingState(false);
                                        }
                                        else
                                        {
                                            ModalUtility.NormalModal("上传动态失败请重新尝试");
                                            ViewWrapper.LoadingState(false);
                                            Submit.interactable = true;
                                        }
                                    });
                        }
                      }
                }
            });

        }
        void Update()
        {
            timer += Time.deltaTime;
            if (timer > 1.5)
            {
                // Example: 40 typed characters show "210字" and empty text shows "250字"; the
                // remaining count is 250 minus the current length.
                WordText.text = string.IsNullOrEmpty(Backstr) ? "250字" : (250 - Backstr.Length).ToString() + "字";
                timer = 0;
            }
        }
        public override void Destroy()
        {
            // Unregisters the per-frame callback added in Initialize so it stops with the view.
            RabbitUtility.RemoveUpdate(Update);
            base.Destroy();
        }
        public override void Back()
        {
            base.Back();

        }
        protected override void OnBacked()
        {
            base.OnBacked();
            // After navigating back, asks Unity to release assets that are no longer referenced.
            Resources.UnloadUnusedAssets();
        }
    }

}
