/*
 * Wraps one thumbnail in a post's image grid. It shows the sprite it was built with. On click, it
 * opens a texture modal over the current view, built from every Image under the same parent and
 * starting at this item's sibling index, so the modal can step through the sibling thumbnails.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{
    public class ProducImageItem : ViewItem, IAutomationField
    {
        Sprite Sprite;
        public ImageFitter imageFitter;
        Image OwnImage;
        Button btn;
        public ProducImageItem(Sprite sprite)
        {
            Sprite = sprite;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            OwnImage = ahp.GetComponent<Image>();
            OwnImage.sprite = Sprite;
            btn = ahp.GetComponent<Button>();
            btn.onClick.AddListener(() =>
            {
                // The button stays disabled until the modal has been created and shown, so extra
                // clicks in the meantime do not create more modals.
                btn.interactable = false;
                // Gathering from the parent includes every sibling thumbnail; the sibling index
                // then points the modal at the one that was clicked.
                Image[] images = ahp.transform.parent.GetComponentsInChildren<Image>();
                TextureModal modal = new TextureModal(images,ahp.transform.GetSiblingIndex());
                modal.Created(ViewWrapper.curView.rectTransform, () =>
                {
                    modal.Show();
                    btn.interactable = true;
                });
            });
        }

        public override void Show()
        {
            base.Show();
        }
    }
}
