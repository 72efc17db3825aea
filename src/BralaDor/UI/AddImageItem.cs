/*
 * Takes a photo chosen through DevMger.ins.OpenPhoto, makes it the slot's sprite and keeps its
 * path; Delete tells listeners and then removes the slot. Add does nothing once isLoad is true,
 * and nothing here sets it back, so a slot takes one photo at most.
 */
using System.IO;
using ObvaZa;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// A picture slot: pressing Add picks a photo (its path in ImagePath, shown in Image, isLoad
    /// true, then onDataLoaded); pressing Delete raises action and removes the slot.
    /// </summary>
    public class AddImageItem : ViewItem, IAutomationField
    {
        [ViewField]
        private Button Add;
        [ViewField]
        private Button Delete;
        [ViewField]
        private Image Image;

        public bool isLoad;
        public string ImagePath;
        public event UnityAction onDataLoaded;
        public event UnityAction action;

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // Delete stays hidden until a photo is loaded, so an empty slot cannot raise action.
            Delete.gameObject.SetActive(false);
            Add.onClick.AddListener(() =>
            {
                if (isLoad)
                    return;
                DevMger.ins.OpenPhoto(path =>
                {
                    // A cancelled pick (null or empty path) or a missing file leaves the slot
                    // unchanged.
                    if (string.IsNullOrEmpty(path) || !File.Exists(path))
                        return;
                    // LoadImage resizes the texture to the image it decodes, so the starting 2x2
                    // size does not last.
                    Texture2D tex = new Texture2D(2, 2);
                    tex.LoadImage(File.ReadAllBytes(path));
                    // The sprite covers the whole texture, with its pivot at the centre.
                    Image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    ImagePath = path;
                    isLoad = true;
                    Delete.gameObject.SetActive(true);
                    if (onDataLoaded != null)
                        onDataLoaded();
                });
            });
            Delete.onClick.AddListener(() =>
            {
                if (action != null)
                    action();
                // Listeners are told first, while the slot still exists.
                Destroy();
            });
        }
    }
}
