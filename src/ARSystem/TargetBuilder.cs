/*
 * Builds EasyAR image targets at runtime from TargetInfo records when the Load button is pressed.
 * Each image is downloaded, shown on img, saved under persistentDataPath and registered with the
 * scene's ImageTrackerBehaviour as a new child of parent. The urls list is shared state that
 * blocks duplicates: it holds the remote URL during and after a download, or the local path when
 * the image was already on disk.
 */
using EasyAR;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace ARSystem
{
    /// <summary>
    /// Serializable description of a target image and its model. The shown code reads only
    /// TargetName, TargetUrl and TargetExt, and the local file is named TargetName plus TargetExt.
    /// </summary>
    [Serializable]
    public class TargetInfo
    {
        public string TargetName;
        public string TargetMD5;
        public string TargetUrl;
        public string TargetMeta;
        public string TargetExt;
        public string ModelName;
        public string ModelMd5;
        public string ModelUrl;
        public string ModelMeta;
    }
    public class TargetBuilder : MonoBehaviour
    {
        public Image img;
        [SerializeField] GameObject parent;
        public Button Load;
        ImageTrackerBehaviour tracker;

        List<string> urls = new List<string>();
        // Use this for initialization
        void Start()
        {
            tracker = FindObjectOfType<ImageTrackerBehaviour>();
            List<TargetInfo> targets = new List<TargetInfo>();
            TargetInfo tar = new TargetInfo();
            tar.TargetUrl = "https://www.baidu.com/img/bd_logo1.png";
            tar.TargetName = "百度logo";
            tar.TargetExt = ".png";
            tar.TargetMeta = "百度百度百度";
            targets.Add(tar);

            TargetInfo change = new TargetInfo();
            change.TargetUrl = "https://ss1.baidu.com/9vo3dSag_xI4khGko9WTAnF6hhy/image/h%3D300/sign=10da86d6df43ad4bb92e40c0b2035a89/03087bf40ad162d93b3a196f1fdfa9ec8b13cde9.jpg";
            change.TargetName = "春天里的撞道口长城";
            change.TargetExt = ".jpg";
            change.TargetMeta = "长城长";
            targets.Add(change);
            Load.onClick.AddListener(() => LoadTargets(targets));
        }

        void LoadTargets(List<TargetInfo> targets)
        {
            foreach (TargetInfo t in targets)
            {
                string url = t.TargetUrl;
                string localPath = Application.persistentDataPath + "/" + t.TargetName + t.TargetExt;
                // Example: on the first click with no file, the URL is recorded and downloaded,
                // and any later click finds it and only logs. After a restart the file exists, so
                // it is set up directly and its path is recorded.
                if (!TargetLoaded(url, localPath))
                {
                    if (!File.Exists(localPath))
                    {
                        StartCoroutine(LoadTarget(localPath,t));
                    }
                    else
                    {
                        InitTarget(localPath, t.TargetName);
                        urls.Add(localPath);
                    }
                }
                else
                {
                    Debug.Log(string.Format("The Target:{0} has been created .please do not create it repeatedly", t.TargetName));
                }
            }

        }

        //是否load过这个
        bool TargetLoaded(string url, string localPath)
        {
            return urls.Contains(url) || urls.Contains(localPath);
        }

        IEnumerator LoadTarget(string localPath, TargetInfo info)
        {
            // The URL is recorded before the download so that clicks during it are rejected. It is
            // removed again on failure so that a later click can retry.
            urls.Add(info.TargetUrl);

            WWW www = new WWW(info.TargetUrl);
            yield return www;
            // The 2x2 size is a placeholder that LoadImage resizes; a false result from LoadImage
            // means the data is not a readable image.
            Texture2D texture = new Texture2D(2, 2);
            if (!string.IsNullOrEmpty(www.error) || !texture.LoadImage(www.bytes))
            {
                Debug.Log(string.Format("Load target:{0} failed:{1}", info.TargetName, www.error));
                urls.Remove(info.TargetUrl);
                yield break;
            }
            //根据图片去生成对应的精灵
            Sprite sprites = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            img.sprite = sprites;
            File.WriteAllBytes(localPath, www.bytes);
            InitTarget(localPath, info.TargetName);
        }

        //主线程
        bool InitTarget(string path, string targetName)
        {
            // Creates a named child of parent, binds a SuperImagetTargetBehaviour to the tracker
            // and sets it up from the absolute file path. Both callers ignore the bool returned by
            // SetupWithImage.
            SuperImagetTargetBehaviour t;
            GameObject target = new GameObject(targetName);
            target.transform.SetParent(parent.transform);
            target.transform.localPosition = Vector3.zero;
            t = target.AddComponent<SuperImagetTargetBehaviour>();
            t.Bind(tracker);
            return t.SetupWithImage(path, StorageType.Absolute, targetName);  
        }


        /// <summary>
        /// Unlike InitTarget, this neither binds the tracker nor loads an image; the caller
        /// receives the bare behaviour.
        /// </summary>
        void CreateTarget(string targetName, out SuperImagetTargetBehaviour targetBehaviour,Transform targetparent=null)
        {
            GameObject target = new GameObject(targetName);
            target.transform.localPosition = Vector3 .zero;
            targetBehaviour = target.AddComponent<SuperImagetTargetBehaviour>();
            target.transform.SetParent(parent.transform);
        }

    }
}
