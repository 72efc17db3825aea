/*
 * Refits the Image height only when its sprite changes, keeping the last one in fitted, so a
 * change of width alone leaves the height as it was. The height goes to a LayoutElement when there
 * is one, so a layout group applies it, and to the RectTransform otherwise.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// Keeps its Image's height at the sprite's aspect for the current width, and raises
    /// onImageClick with the Image when tapped.
    /// </summary>
    public class ImageFitter : MonoBehaviour, IPointerClickHandler
    {
        [System.Serializable]
        public class ImageClickEvent : UnityEvent<Image> { }

        public ImageClickEvent onImageClick = new ImageClickEvent();

        Image image;
        Sprite fitted;

        Image Image
        {
            get
            {
                if (image == null)
                    image = GetComponent<Image>();
                return image;
            }
        }

        void LateUpdate()
        {
            Sprite sprite = Image != null ? Image.sprite : null;
            if (sprite == fitted)
                return;
            fitted = sprite;
            // fitted is set first, so a sprite with no width is not checked again each frame.
            if (sprite == null || sprite.rect.width <= 0)
                return;
            RectTransform rt = (RectTransform)transform;
            // A width of 300 with a 400×200 sprite gives a height of 150.
            float height = rt.rect.width * sprite.rect.height / sprite.rect.width;
            LayoutElement le = GetComponent<LayoutElement>();
            if (le != null)
                le.preferredHeight = height;
            else
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Listeners get the Image, not the pointer event data.
            onImageClick.Invoke(Image);
        }
    }
}
