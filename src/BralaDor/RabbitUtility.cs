using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

namespace BralaDor
{
    /// <summary>
    /// Frame hooks, animations, timers, local storage and loading helpers.
    /// </summary>
    public static class RabbitUtility
    {
        /// <summary>
        /// The mode the app was started in (set by RabbitMain).
        /// </summary>
        public static ProjectMode mode;

        /// <summary>
        /// The theme blue of the app, #4274E7.
        /// </summary>
        public static Color ThemeColor = new Color(0x42 / 255f, 0x74 / 255f, 0xE7 / 255f, 1f);

        /// <summary>
        /// ThemeColor as html hex without '#', for rich text.
        /// </summary>
        public static string ThemeHtmlColor = "4274E7";

        private static Runner runner;

        /// <summary>
        /// A hidden behaviour that lives across scenes: it runs the frame hooks and the coroutines
        /// started through it.
        /// </summary>
        public static MonoBehaviour RunTime
        {
            get
            {
                if (runner == null)
                {
                    var go = new GameObject("RabbitRunTime");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    runner = go.AddComponent<Runner>();
                }
                return runner;
            }
        }

        private sealed class Runner : MonoBehaviour
        {
            public readonly List<UnityAction> updates = new List<UnityAction>();

            void Update()
            {
                // A hook added during this frame starts on the next one; a removed one stops at once.
                foreach (var action in updates.ToArray())
                {
                    if (!updates.Contains(action))
                    {
                        continue;
                    }
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        #region 帧
        /// <summary>
        /// Calls action once every frame from the next one on, until RemoveUpdate(action).
        /// Returns action, the handle to remove.
        /// </summary>
        public static UnityAction AddUpdate(UnityAction action)
        {
            ((Runner)RunTime).updates.Add(action);
            return action;
        }

        public static void RemoveUpdate(UnityAction action)
        {
            if (runner != null)
            {
                runner.updates.Remove(action);
            }
        }

        /// <summary>
        /// Checks condition every frame; the first frame it holds, calls done once.
        /// </summary>
        public static void YieldReturn(Func<bool> condition, UnityAction done)
        {
            UnityAction hook = null;
            hook = AddUpdate(() =>
            {
                if (condition())
                {
                    RemoveUpdate(hook);
                    if (done != null)
                    {
                        done();
                    }
                }
            });
        }

        /// <summary>
        /// Calls action after the given number of frames.
        /// </summary>
        public static void WaitFrame(UnityAction action, int frames = 1)
        {
            int count = 0;
            UnityAction hook = null;
            hook = AddUpdate(() =>
            {
                if (++count >= frames)
                {
                    RemoveUpdate(hook);
                    if (action != null)
                    {
                        action();
                    }
                }
            });
        }

        /// <summary>
        /// Eases a value from 0 to 1 over frames (each frame it moves deltaTime * speed of the way
        /// left, so speed 10 takes about half a second), calls onValue with it, last with exactly 1,
        /// then done. Returns the frame hook; RemoveUpdate on it stops the animation without done.
        /// </summary>
        public static UnityAction PlayLerp(UnityAction<float> onValue, UnityAction done = null, float speed = 10f)
        {
            float value = 0;
            UnityAction hook = null;
            hook = AddUpdate(() =>
            {
                value = Mathf.Lerp(value, 1f, Time.deltaTime * speed);
                if (1f - value < 0.005f)
                {
                    value = 1f;
                    RemoveUpdate(hook);
                }
                onValue(value);
                if (value >= 1f && done != null)
                {
                    done();
                }
            });
            return hook;
        }

        /// <summary>
        /// Like PlayLerp, but the value moves linearly, by deltaTime * speed / 3 a frame (speed 9
        /// takes a third of a second).
        /// </summary>
        public static UnityAction PlayMove(UnityAction<float> onValue, UnityAction done = null, float speed = 9f)
        {
            float value = 0;
            UnityAction hook = null;
            hook = AddUpdate(() =>
            {
                value = Mathf.MoveTowards(value, 1f, Time.deltaTime * speed / 3f);
                if (value >= 1f)
                {
                    RemoveUpdate(hook);
                }
                onValue(value);
                if (value >= 1f && done != null)
                {
                    done();
                }
            });
            return hook;
        }

        /// <summary>
        /// Plays curve over duration seconds, calling onValue with from + (to - from) * curve(t),
        /// then done.
        /// </summary>
        public static UnityAction PlayTweener(AnimationCurve curve, float from, float to, float duration, UnityAction<float> onValue, UnityAction done = null)
        {
            float time = 0;
            UnityAction hook = null;
            hook = AddUpdate(() =>
            {
                time = Mathf.Min(time + Time.deltaTime, duration);
                float t = duration > 0 ? time / duration : 1f;
                onValue(from + (to - from) * curve.Evaluate(t));
                if (t >= 1f)
                {
                    RemoveUpdate(hook);
                    if (done != null)
                    {
                        done();
                    }
                }
            });
            return hook;
        }

        /// <summary>
        /// Calls action with the timer every seconds seconds, on the main thread's frame, until the
        /// timer is stopped.
        /// </summary>
        public static Timer LoopTimer(float seconds, UnityAction<Timer> action)
        {
            var timer = new Timer(seconds * 1000);
            timer.AutoReset = true;
            timer.Elapsed += (sender, e) =>
            {
                ThreadUtility.Invoke(() =>
                {
                    // A tick queued before the timer was stopped is dropped.
                    if (timer.Enabled)
                    {
                        action(timer);
                    }
                });
            };
            timer.Start();
            return timer;
        }
        #endregion

        #region 节点
        /// <summary>
        /// Clones prefab under parent, keeping its local layout and its name.
        /// </summary>
        public static GameObject AddChild(Transform parent, GameObject prefab)
        {
            GameObject go = UnityEngine.Object.Instantiate(prefab, parent, false);
            go.name = prefab.name;
            return go;
        }

        /// <summary>
        /// Clones the prefab at a Resources path under parent.
        /// </summary>
        public static GameObject AddChild(Transform parent, string prefabPath)
        {
            return AddChild(parent, Resources.Load<GameObject>(prefabPath));
        }

        public static T AddChild<T>(Transform parent, GameObject prefab) where T : Component
        {
            return AddChild(parent, prefab).GetComponent<T>();
        }

        public static T AddChild<T>(Transform parent, string prefabPath) where T : Component
        {
            return AddChild(parent, prefabPath).GetComponent<T>();
        }

        /// <summary>
        /// Binds the [ViewField]s of a view part to the children of its object.
        /// </summary>
        public static void AutomationField(IAutomationField target)
        {
            ViewFieldAttribute.Bind(target);
        }

        /// <summary>
        /// The non-abstract classes of baseType's assembly that derive from it.
        /// </summary>
        public static Type[] GetChildTypes(Type baseType)
        {
            return baseType.Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(baseType)).ToArray();
        }
        #endregion

        #region 存储
        private static string GetPath(string path, bool absolute)
        {
            return absolute ? path : Application.persistentDataPath + "/" + path.TrimStart('/');
        }

        private static void WriteAllText(string file, string text)
        {
            string dir = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(file, text, Encoding.UTF8);
        }

        /// <summary>
        /// Saves obj as JSON at path, under persistentDataPath unless absolute. The object's type
        /// is kept so the untyped LoadObject gives it back.
        /// </summary>
        public static void SaveObject(string path, object obj, bool absolute = false)
        {
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
            WriteAllText(GetPath(path, absolute), JsonConvert.SerializeObject(obj, typeof(object), settings));
        }

        /// <summary>
        /// The object saved at path (under persistentDataPath unless absolute), or default when no
        /// file is there.
        /// </summary>
        public static T LoadObject<T>(string path, bool absolute = false)
        {
            string file = GetPath(path, absolute);
            if (!File.Exists(file))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(file, Encoding.UTF8));
        }

        /// <summary>
        /// The object saved by SaveObject at path, as the type it was saved with; null when no
        /// file is there.
        /// </summary>
        public static object LoadObject(string path, bool absolute = false)
        {
            string file = GetPath(path, absolute);
            if (!File.Exists(file))
            {
                return null;
            }
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
            return JsonConvert.DeserializeObject(File.ReadAllText(file, Encoding.UTF8), typeof(object), settings);
        }

        /// <summary>
        /// Saves text at path under persistentDataPath.
        /// </summary>
        public static void Save(string path, string content)
        {
            WriteAllText(GetPath(path, false), content);
        }

        /// <summary>
        /// The text at path under persistentDataPath, or null when no file is there.
        /// </summary>
        public static string Load(string path)
        {
            string file = GetPath(path, false);
            return File.Exists(file) ? File.ReadAllText(file, Encoding.UTF8) : null;
        }

        /// <summary>
        /// Writes bytes to the file at path, making its folder.
        /// </summary>
        public static void SaveFile(string path, byte[] bytes)
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>
        /// Deletes the file or folder at path under persistentDataPath.
        /// </summary>
        public static void ClearPersistentData(string path)
        {
            string file = GetPath(path, false);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            else if (Directory.Exists(file))
            {
                Directory.Delete(file, true);
            }
        }

        /// <summary>
        /// Total bytes of the files in dir and its subfolders.
        /// </summary>
        public static long GetDirectoryLength(string dir)
        {
            if (!Directory.Exists(dir))
            {
                return 0;
            }
            return new DirectoryInfo(dir).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        }

        /// <summary>
        /// A byte count as text: "512B", "1.50KB", "12.30MB", "1.20GB".
        /// </summary>
        public static string GetFileSize(long size)
        {
            if (size < 1024)
            {
                return size + "B";
            }
            if (size < 1024 * 1024)
            {
                return (size / 1024f).ToString("F2") + "KB";
            }
            if (size < 1024L * 1024 * 1024)
            {
                return (size / (1024f * 1024)).ToString("F2") + "MB";
            }
            return (size / (1024f * 1024 * 1024)).ToString("F2") + "GB";
        }
        #endregion

        #region 加载
        private static readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

        /// <summary>
        /// The bundle at path, loaded once: while it is not unloaded, a later call hands it back.
        /// </summary>
        public static AssetBundle LoadAssetBundle(string path)
        {
            AssetBundle ab;
            if (!bundles.TryGetValue(path, out ab) || !ab)
            {
                ab = bundles[path] = AssetBundle.LoadFromFile(path);
            }
            return ab;
        }

        /// <summary>
        /// Reads the image file at path into a texture and passes it to callback.
        /// </summary>
        public static void LoadTexture(string path, UnityAction<Texture2D> callback)
        {
            var texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(path));
            texture.name = Path.GetFileName(path);
            callback(texture);
        }

        /// <summary>
        /// Reads the image file at path into a whole-texture sprite and passes it to callback.
        /// </summary>
        public static void LoadSprite(string path, UnityAction<Sprite> callback)
        {
            LoadTexture(path, texture =>
            {
                var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                sprite.name = texture.name;
                callback(sprite);
            });
        }
        #endregion

        #region 文本
        /// <summary>
        /// seconds as text in format, where HH is whole hours (past 24 too), mm minutes and ss
        /// seconds: 3725 with "HH:mm:ss" gives "01:02:05", 125 with "mm:ss" gives "02:05".
        /// </summary>
        public static string FormatTime(this long seconds, string format = "HH:mm:ss")
        {
            return FormatTime((double)seconds, format);
        }

        public static string FormatTime(double seconds, string format = "HH:mm:ss")
        {
            var span = TimeSpan.FromSeconds(seconds);
            int minutes = format.Contains("HH") ? span.Minutes : (int)span.TotalMinutes;
            return format.Replace("HH", ((int)span.TotalHours).ToString("00"))
                .Replace("mm", minutes.ToString("00"))
                .Replace("ss", span.Seconds.ToString("00"));
        }

        /// <summary>
        /// The time from start to end in days, hours and minutes, leaving out zero parts:
        /// "1天2小时30分钟", "45分钟"; "0分钟" when under a minute.
        /// </summary>
        public static string FormatTimeSpan(this DateTime end, DateTime start)
        {
            var span = end - start;
            var text = new StringBuilder();
            if (span.Days != 0)
            {
                text.Append(span.Days).Append("天");
            }
            if (span.Hours != 0)
            {
                text.Append(span.Hours).Append("小时");
            }
            if (span.Minutes != 0 || text.Length == 0)
            {
                text.Append(span.Minutes).Append("分钟");
            }
            return text.ToString();
        }

        /// <summary>
        /// text cut to length characters with "..." added when longer.
        /// </summary>
        public static string CutLabel(string text, int length)
        {
            if (string.IsNullOrEmpty(text) || length < 0 || text.Length <= length)
            {
                return text;
            }
            return text.Substring(0, length) + "...";
        }
        #endregion
    }
}
