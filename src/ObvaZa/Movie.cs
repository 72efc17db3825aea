using System;
using System.Collections;
using System.IO;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace ObvaZa
{
    /// <summary>
    /// Video player item built under a movie area: Play pauses and resumes, Scale switches full
    /// screen (landscape, title and status bars hidden). The video device is not in this tree, so
    /// the player decodes and draws nothing: it keeps the url, takes the length from the MovieInfo
    /// in its data (timelong, seconds) or else from the MP4 header of the file the url names,
    /// plays by advancing its position with time while shown, and raises getTimelong, onProgress,
    /// onScale and onScaled as the player does.
    /// </summary>
    public class Movie : ViewItem
    {
        [ViewField]
        private Button Play;

        [ViewField]
        private Button Scale;

        /// <summary>File path or address of the video.</summary>
        public string url;

        /// <summary>A task's video: watched time counts, so it must not be skipped.</summary>
        public bool limited;

        /// <summary>Raised with the length, formatted mm:ss, once it is known.</summary>
        public UnityAction<string> getTimelong;

        /// <summary>Raised every played frame with the position as a share of the length, 0..1.</summary>
        public UnityAction<float> onProgress;

        /// <summary>Raised before switching to full screen (true) or back (false).</summary>
        public UnityAction<bool> onScale;

        /// <summary>Raised once the switch to full screen (true) or back (false) is done.</summary>
        public UnityAction<bool> onScaled;

        /// <summary>How far the player sits below the top of the visible page; full screen moves it up by that much.</summary>
        public Func<float> GetOffset;

        private bool fullScreen;
        private Transform normalParent;
        private float length;
        private float position;
        private bool playing;
        private bool scaled;
        private Vector2 normalAnchorMin, normalAnchorMax, normalPivot, normalPosition, normalSize;
        private UnityAction update;

        /// <summary>
        /// A player in parentView (the view is not needed by the player); fullScreen starts it in
        /// full screen.
        /// </summary>
        public Movie(View parentView, string url, bool limited, DataModel data, bool fullScreen)
        {
            this.url = url;
            this.limited = limited;
            this.data = data;
            this.fullScreen = fullScreen;
        }

        /// <summary>
        /// A player built from the prefab name (the Movie prefab when empty).
        /// </summary>
        public Movie(string name, string url, bool limited)
        {
            if (!string.IsNullOrEmpty(name))
            {
                Name = name;
            }
            this.url = url;
            this.limited = limited;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            if (normalParent == null)
            {
                normalParent = go.transform.parent;
            }
            Play.onClick.AddListener(() =>
            {
                if (position >= length)
                {
                    position = 0;
                }
                playing = !playing && length > 0;
            });
            Scale.onClick.AddListener(() => { SetScale(!scaled); });
            update = RabbitUtility.AddUpdate(Tick);
            MovieInfo info = data != null ? data.GetData<MovieInfo>() : null;
            double seconds;
            if (info != null && double.TryParse(info.timelong, out seconds) && seconds > 0)
            {
                SetLength((float)seconds);
            }
            else
            {
                RabbitUtility.RunTime.StartCoroutine(ReadLength());
            }
        }

        public override void Show()
        {
            base.Show();
            if (fullScreen && !scaled)
            {
                SetScale(true);
            }
        }

        /// <summary>
        /// The object the player returns to when it leaves full screen.
        /// </summary>
        public void SetNormalParent(Transform parent)
        {
            normalParent = parent;
            if (ahp != null && !scaled)
            {
                ahp.transform.SetParent(parent, false);
            }
        }

        public override void Destroy()
        {
            playing = false;
            if (update != null)
            {
                RabbitUtility.RemoveUpdate(update);
                update = null;
            }
            if (scaled && ahp != null)
            {
                SetScale(false);
            }
            base.Destroy();
        }

        private void SetLength(float seconds)
        {
            length = seconds;
            playing = true;
            if (getTimelong != null)
            {
                getTimelong(RabbitUtility.FormatTime(seconds, "mm:ss"));
            }
        }

        /// <summary>
        /// Plays one frame while the player is on screen.
        /// </summary>
        private void Tick()
        {
            if (ahp == null)
            {
                RabbitUtility.RemoveUpdate(update);
                return;
            }
            if (!playing || !ahp.activeInHierarchy)
            {
                return;
            }
            position = Mathf.Min(position + Time.deltaTime, length);
            if (position >= length)
            {
                playing = false;
            }
            if (onProgress != null)
            {
                onProgress(position / length);
            }
        }

        private void SetScale(bool state)
        {
            if (onScale != null)
            {
                onScale(state);
            }
            scaled = state;
            RectTransform rect = ahp.GetComponent<RectTransform>();
            if (state)
            {
                normalAnchorMin = rect.anchorMin;
                normalAnchorMax = rect.anchorMax;
                normalPivot = rect.pivot;
                normalPosition = rect.anchoredPosition;
                normalSize = rect.sizeDelta;
                rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 1f);
                rect.sizeDelta = ViewWrapper.GetCurrentSize();
                rect.anchoredPosition = new Vector2(0, GetOffset != null ? GetOffset() : 0);
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }
            else
            {
                if (normalParent != null)
                {
                    ahp.transform.SetParent(normalParent, false);
                }
                rect.anchorMin = normalAnchorMin;
                rect.anchorMax = normalAnchorMax;
                rect.pivot = normalPivot;
                rect.anchoredPosition = normalPosition;
                rect.sizeDelta = normalSize;
                Screen.orientation = ScreenOrientation.Portrait;
            }
            if (ViewWrapper.Title != null && ViewWrapper.Title.ahp != null)
            {
                ViewWrapper.Title.ahp.SetActive(!state);
            }
            if (ViewWrapper.StateBar != null && ViewWrapper.StateBar.ahp != null)
            {
                ViewWrapper.StateBar.ahp.SetActive(!state);
            }
            if (onScaled != null)
            {
                onScaled(state);
            }
        }

        /// <summary>
        /// Opens the file or address and reads the length from its MP4 header (the mvhd box).
        /// </summary>
        private IEnumerator ReadLength()
        {
            byte[] bytes = null;
            if (string.IsNullOrEmpty(url))
            {
                yield break;
            }
            if (File.Exists(url))
            {
                bytes = File.ReadAllBytes(url);
            }
            else
            {
                using (UnityWebRequest request = UnityWebRequest.Get(url))
                {
                    yield return request.SendWebRequest();
                    if (!request.isNetworkError && !request.isHttpError)
                    {
                        bytes = request.downloadHandler.data;
                    }
                }
            }
            float seconds = Mp4Length(bytes, 0, bytes != null ? bytes.Length : 0);
            if (seconds > 0 && ahp != null)
            {
                SetLength(seconds);
            }
        }

        private static float Mp4Length(byte[] b, int start, int end)
        {
            int i = start;
            while (i + 8 <= end)
            {
                long size = (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]);
                string type = System.Text.Encoding.ASCII.GetString(b, i + 4, 4);
                int head = 8;
                if (size == 1 && i + 16 <= end)
                {
                    size = (long)ReadUInt64(b, i + 8);
                    head = 16;
                }
                else if (size == 0)
                {
                    size = end - i;
                }
                if (size < head || i + size > end)
                {
                    return 0;
                }
                int body = i + head;
                if (type == "moov")
                {
                    return Mp4Length(b, body, (int)(i + size));
                }
                if (type == "mvhd" && body + 32 <= end)
                {
                    bool v1 = b[body] == 1;
                    int t = body + (v1 ? 20 : 12);
                    double scale = ReadUInt32(b, t);
                    double duration = v1 ? ReadUInt64(b, t + 4) : ReadUInt32(b, t + 4);
                    return scale > 0 ? (float)(duration / scale) : 0;
                }
                i += (int)size;
            }
            return 0;
        }

        private static uint ReadUInt32(byte[] b, int i)
        {
            return (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]);
        }

        private static ulong ReadUInt64(byte[] b, int i)
        {
            return (ulong)ReadUInt32(b, i) << 32 | ReadUInt32(b, i + 4);
        }
    }
}
