/*
 * Displays one personal post entry. On Show it gives the text block a fixed minimum height and
 * fills the image grid with six image items; clicking any of them opens a texture modal over the
 * parent view. Once the grid has a height and the text step has run, it copies the Right
 * container's height into the row's LayoutElement.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{
    public class PersonalShowItem : ViewItem,IAutomationField
    {
        [ViewField]   Image UserHeadIco;
        [ViewField]   Text UserInfo;
        [ViewField]   Text TextContent;
        [ViewField]   RectTransform ImageContent;
        [ViewField]   RectTransform Right;
        /// <summary>
        /// View whose rectTransform becomes the parent of each texture modal opened from an image
        /// click.
        /// </summary>
        protected View ParentView;
        string str= "11111111111111111111111111111111111111111";
        /// <summary>
        /// LayoutElement on this item's own root, fetched in Initialize; LoadBigData sets its
        /// minHeight once layout has settled.
        /// </summary>
        LayoutElement layout;

        float height;
        float textHeigh;
        /// <summary>
        /// Set by LoadTextData and polled by the wait condition in LoadBigData before the row
        /// height is copied.
        /// </summary>
        bool TextDone;
        bool ImageDone;
        public PersonalShowItem(View ParentView)
        {
            this.ParentView = ParentView;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            layout = rectTransform.GetComponent<LayoutElement>();
        }

        public override void Show()
        {
            base.Show();
            LoadBigData();
        }

        public override void LoadBigData()
        {
            base.LoadBigData();
            //文本布局
            LoadTextData();
            //图片布局
            LoadImageData();
            //总布局
            RabbitUtility.YieldReturn(()=> {
                return ImageContent.rect.height > 0 && TextDone;
            },()=> {
                layout.minHeight = Right.rect.height;
            });
        }

        private void LoadImageData()
        {
            SetImageContentLayout();
            // The number of images is fixed at six and does not depend on any data.
            for (int i = 0; i < 6; i++)
            {
                ShowImageItem ImageItem = new ShowImageItem();
                // The click listener is attached inside the creation callback because
                // ImageItem.ImageItem exists only after creation.
                ImageItem.Created(ImageContent, () =>
                {
                    ImageItem.ImageItem.onImageClick.AddListener((Image image) =>
                    {
                        TextureModal tm = new TextureModal(image);
                        tm.Created(ParentView.rectTransform, () =>
                        {
                            tm.Show();
                        });
                    });
                    ImageItem.Show();
                });
            }
        }

        private void SetImageContentLayout()
        {
            //设置单元格
            ImageContent.GetComponent<TextureGridLayout>().spacing = new Vector2(10, 10);
            //单元格大小计算
            ImageContent.GetComponent<TextureGridLayout>().cellSize = new Vector2((ViewWrapper.GetCurrentSize().x - 170) / 3,
                (ViewWrapper.GetCurrentSize().x - 120 - 30) / 3);
        }

        private void LoadTextData()
        {
            //添加约束
            TextContent.GetComponent<LayoutElement>().minHeight = TextHeighShould();
            TextDone = true;
        }

        private float TextHeighShould()
        {
            // Constant minimum height applied to the text block.
            return 30;
        }

        public override void Create(Transform parent)
        {
            base.Create(parent);
        }
    }
}
