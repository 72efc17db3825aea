using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BralaDor
{
    /// <summary>
    /// Head picture cropper: while canScale, dragging moves the picture and the mouse wheel (or a
    /// two-finger pinch) zooms it; ScreenShot saves the screen area of the crop frame (the parent)
    /// as a PNG at the end of the frame.
    /// </summary>
    public class HeadIcoControl : MonoBehaviour, IDragHandler
    {
        public bool canScale = true;

        public void OnDrag(PointerEventData eventData)
        {
            if (!canScale)
                return;
            RectTransform rt = (RectTransform)transform;
            rt.anchoredPosition += eventData.delta;
        }

        void Update()
        {
            if (!canScale)
                return;
            float zoom = Input.GetAxis("Mouse ScrollWheel");
            if (Input.touchCount == 2)
            {
                Touch a = Input.GetTouch(0), b = Input.GetTouch(1);
                float now = (a.position - b.position).magnitude;
                float before = ((a.position - a.deltaPosition) - (b.position - b.deltaPosition)).magnitude;
                zoom = (now - before) / Screen.width;
            }
            if (zoom != 0)
                transform.localScale = Vector3.one * Mathf.Clamp(transform.localScale.x + zoom, 0.2f, 5f);
        }

        /// <summary>Writes the crop frame's screen area to path as a PNG.</summary>
        public void ScreenShot(string path)
        {
            StartCoroutine(Capture(path));
        }

        IEnumerator Capture(string path)
        {
            yield return new WaitForEndOfFrame();
            RectTransform frame = (RectTransform)(transform.parent != null ? transform.parent : transform);
            Vector3[] corners = new Vector3[4];
            frame.GetWorldCorners(corners);
            Canvas canvas = GetComponentInParent<Canvas>();
            Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            Vector2 min = RectTransformUtility.WorldToScreenPoint(cam, corners[0]);
            Vector2 max = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
            int width = Mathf.Max(1, (int)(max.x - min.x));
            int height = Mathf.Max(1, (int)(max.y - min.y));
            Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(min.x, min.y, width, height), 0, 0);
            tex.Apply();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, tex.EncodeToPNG());
            Destroy(tex);
        }
    }
}
