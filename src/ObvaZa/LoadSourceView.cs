/*
 * Shows the details of one downloadable file, downloads it on request, then opens a copy with WPS.
 * Show reads an OtherInfo from the view's data, asks the server for the file's byte length,
 * formats it as KB or MB, and wires up the Load and Open buttons. DoLoad streams the file and
 * replaces the progress widgets with the Open button once progress reaches 1. DoOpen makes sure a
 * Temp folder exists. CheckFile then reuses a Temp file whose MD5 matches oi.md5s, or copies the
 * downloaded file from filePath into Temp, before OpenFile chooses Word or Excel from the
 * displayed file name. SMessageInfo is a result type whose success test is an exact "OK" message.
 */
using System;
using System.IO;
using System.Linq;
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class LoadSourceView: ScrollView,IAutomationField
    {
        [ViewField]
        private Image       Image;
        [ViewField]
        private Text        FileName;
        [ViewField]
        private Text        Size;
        [ViewField]
        private Text        Progress;
        [ViewField]
        private Button      Cancel;
        [ViewField]
        private Button      Load;
        [ViewField]
        private Button      Open;
        [ViewField]
        private Slider      Slider;
        /// <summary>
        /// Holds the size already divided into the unit named in strfileSize (MB or KB), not bytes.
        /// DoLoad multiplies it by the progress fraction to get the amount shown as done.
        /// </summary>
        private float       fileSize;
        private string      strfileSize;
        private OtherInfo   oi;
        private string      filePath;
        private string      tempPath;
        private string      tempFilePath;
        private byte[]      bytes;
        public LoadSourceView(string name):base(name)
		{
            TitleName = "下载";
            DontCache = true;
        }
		protected override void Initialize(GameObject go)
		{
            base.Initialize(go);
        }
        public override void Show()
        {
            base.Show();
            oi = data.GetData<OtherInfo>();
            FileName.text = oi.names + oi.entensions;
            fileSize = oi.sizes.ToInt();
            string url = Config.config.GetServerSourceUrl(Config.SoueceType.other);

            string mediaPath = url + oi.filenames;
            // The server-reported length replaces the size taken from oi.sizes, so the displayed
            // size always comes from the HTTP query.
            fileSize = Require.GetHttpLength(mediaPath);
            strfileSize = string.Empty;
            // Path under persistentDataPath/upload that CheckFile later copies from when no
            // matching Temp file exists.
            filePath = string.Format("{0}/{1}", Application.persistentDataPath + "/upload", oi.filenames);
            // Example: 5,242,880 bytes is above 1,048,576, so it becomes 5.00 and strfileSize
            // "5.00MB". 512,000 bytes becomes 500.00 and "500.00KB".
            if (fileSize > 1024 * 1024)
            {
                //mb
                fileSize = fileSize / 1024 / 1024;
                strfileSize = fileSize.ToString("F2") + "MB";
                Size.text = strfileSize;
            }
            else
            {
                //kb
                fileSize = fileSize / 1024;
                strfileSize = fileSize.ToString("F2") + "KB";
                Size.text = strfileSize;
            }
            // Starts the label at "0/" followed by the formatted total, before any download has
            // begun.
            Progress.text = string.Format("{0}/" + strfileSize, 0);
            Load.onClick.AddListener(DoLoad);
            Open.onClick.AddListener(DoOpen);
        }
        private void DoLoad()
        {
            // Hides Load and shows the slider and progress label. It then requests the file by
            // name with a filetype=other query string.
            LoadNormalData();
            Load.gameObject.SetActive(false);
            Slider.gameObject.SetActive(true);
            Progress.gameObject.SetActive(true);
            string loadUrl = oi.filenames + "?filetype=other";
            Require.WebDownLoad(Config.SoueceType.other, loadUrl, (url) =>
            {
                string name = Path.GetFileName(url);
                // An empty url from the completion callback is treated as failure and only logged.
                // Otherwise the file with that name under "upload/" is passed to
                // RabbitUtility.Load.
                if (!string.IsNullOrEmpty(url))
                {
                    RabbitUtility.Load("upload/"+name);
                }
                else
                {
                    Debug.LogError("LoadingError");
                }
            }, (float f) =>
            {
                Debug.Log(f);
                // Takes the last two characters of strfileSize as the unit. For example, with
                // "5.00MB" and f = 0.5 this reads "2.50MB/5.00MB".
                Progress.text = (f *fileSize).ToString("F2") + strfileSize.Substring(strfileSize.Length - 2) + "/" + strfileSize;
                Slider.value = f;
                // Only an exact value of 1 swaps the slider and label for the Open button.
                if (f == 1)
                {
                    Slider.gameObject.SetActive(false);
                    Progress.gameObject.SetActive(false);
                    Open.gameObject.SetActive(true);
                }
            }, null);

        }
        private void DoOpen()
        {
            Debug.Log(filePath);

            // Both branches reach CheckFile. The else branch first creates persistentDataPath/Temp
            // so that Directory.GetFiles has a folder to read.
            tempPath = Application.persistentDataPath + "/Temp";
            if (Directory.Exists(tempPath))
            {
                CheckFile();
            }
            else
            {
                Directory.CreateDirectory(tempPath);
                CheckFile();
            }

        }
        /// <summary>
        /// 检查文件
        /// </summary>
        private void CheckFile()
        {
            string oldpath =string.Format("{0}/{1}{2}", tempPath, oi.names, oi.entensions);//默认文件名
            string results = string.Empty;//有的就用这个
            string[] paths;
            paths = Directory.GetFiles(tempPath);

            // Hashes every file in Temp and keeps those whose MD5 equals oi.md5s. A match means
            // the same content was already copied, so that file is opened instead of making
            // another copy.
            var iterator = paths.Where((x)=> {
                return RegexUtility.MD5File32(x) == oi.md5s;
            });
            if (iterator.Count() > 0)
            {
                results = iterator.First();
            }     
            if (!string.IsNullOrEmpty(results))
            {//存在有的  就用有的
                OpenFile(results);
            }
            else
            {//不存在有的
                // When no content match exists but name plus extension is taken by a different
                // file, a timestamp goes between name and extension. For example, "plan" and
                // ".docx" give "plan<yyyyMMdd HHmmss>.docx", so File.Copy does not hit an existing
                // target.
                if (File.Exists(oldpath))
                {//同名文件存在
                    string time = DateTime.Now.ToString("yyyyMMdd HHmmss");
                    string path = string.Format("{0}/{1}{3}{2}", tempPath, oi.names, oi.entensions,time);//默认带日期
                    File.Copy(filePath, path);
                    OpenFile(path);
                }
                else
                {//同名文件不存在
                    File.Copy(filePath, oldpath);
                    OpenFile(oldpath);
                }
            }
        }
       /// <summary>
       /// 打开文件
       /// </summary>
       /// <param name="path"></param>
        private void OpenFile(string path)
        {
            // Only the Word and Excel results open anything; any other WPSType falls through and
            // nothing happens.
            switch (OtherInfo.OpenType(FileName.text))
            {
                case WPSType.Word:
                    OpenWPS.OpenWord(path);
                    break;
                case WPSType.Excel:
                    OpenWPS.OpenExcel(path);
                    break;
            }
        }
    }

    public class SMessageInfo : ResultData
    {
        public string   Message;
        public string   RequestId;
        public string   BizId;
        public string   Code;
        public string   code;

        /// <summary>
        /// True only when Message is exactly "OK"; Code and code are not consulted.
        /// </summary>
        public bool Successed()
        {
            return Message == "OK";
        }
    }
}
