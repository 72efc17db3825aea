/*
 * Network helpers for a Unity program, in three groups. A ranged downloader sends a HEAD request
 * for the size, fetches fixed-size byte ranges in parallel with HttpWebRequest, and streams each
 * into its own temporary file; when the last range arrives, it joins them in order into the target
 * file. Down drives a WWW download through a coroutine and an update callback registered with
 * RabbitUtility. The Web* methods fill a RequestState and pass it to Request.Ins.Execute; WebGet
 * can first compare a server MD5 with a disk cache kept under CacheData, which SaveData, LoadData
 * and GetLocalUrlData index through a list of MD5Pool entries.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;
namespace BralaDor
{
    public class Require
    {
        public delegate void RequireDownAction(WWW www);
        public delegate void RequireWebAction(WebReqState.WebCallBackState data);
        /// <summary>
        /// Handle returned by Down; Dispose needs both the WWW and the update action to stop and
        /// release the download.
        /// </summary>
        public class RequireState
        {
            public WWW www;
            public UnityAction action;
        }
        /// <summary>
        /// Progress and completion callbacks are routed through ThreadUtility.Invoke, and CallBack
        /// receives "success" or "failed". The chunks share the local dictionary and the failed
        /// flag, which are guarded by the static lockObj.
        /// </summary>
        public static void AsyThreadsDownLoad(string url, string saveurl, float splitsize, RequireWebAction Process, UnityAction<string> CallBack)
        {
            // splitsize is given in megabytes, so 2 becomes 2,097,152 bytes. A 5,000,000-byte body
            // then needs ceil(2.38) = 3 ranges, and the last one runs past the end of the data.
            splitsize = splitsize * 1024 * 1024;
            //获取请求数据长度
            long len = GetHttpLength(url);
            // An unknown length (-1) or a failed HEAD request (0) also ends here.
            if (len <= 0)
            {
                CallBack?.Invoke("failed");
                return;
            }
            //根据分块大小计算分块数量
            int count = (int)Math.Ceiling(len / ((double)splitsize));
            Dictionary<int, float> dic = new Dictionary<int, float>();
            Dictionary<int, WebReqState.WebCallBackState> dic1 = new Dictionary<int, WebReqState.WebCallBackState>();
            bool failed = false;
            for (int i = 0; i < count; i++)
            {
                var request = WebRequest.Create(url) as HttpWebRequest;
                // Ranges are inclusive, so chunk 0 covers bytes 0 to splitsize-1 and chunk 1
                // starts at splitsize; the offsets are cast to int, so they must fit in int.
                request.AddRange((int)(i * splitsize), (int)((i + 1) * splitsize - 1));
                // Each chunk writes to saveurl plus "_rabbit_tmp_" and its index.
                WebReqState state = new WebReqState(request, saveurl + "_rabbit_tmp_" + i, (WebReqState.WebCallBackState rstate) =>
                {
                    ThreadUtility.Invoke(()=> { Process?.Invoke(rstate); });
                }, (WebReqState.WebCallBackState rstate) =>
                {
                    var bytes = File.ReadAllBytes(rstate.TempUrl);
                    rstate.data = bytes;
                    bool alldone;
                    lock (lockObj)
                    {
                        // Adding and counting happen under one lock, so exactly one completion
                        // sees the count reach the chunk total and performs the join.
                        dic1.Add(rstate.Id, rstate);
                        alldone = dic1.Count == count;
                    }
                    if (alldone)
                    {
                        List<byte> ss = new List<byte>();
                        // The keys are the chunk indices 0..count-1, so looping j up to Count
                        // reads the parts in byte order, deleting each temp file after it is read.
                        for (int j = 0; j < dic1.Count; j++)
                        {
                            foreach (byte by in dic1[j].data)
                            {
                                ss.Add(by);
                            }
                            File.Delete(dic1[j].TempUrl);
                        }
                        RabbitUtility.SaveFile(saveurl, ss.ToArray());
                        ThreadUtility.Invoke(()=> { CallBack?.Invoke("success"); });
                    }
                });
                // This is set before BeginGetResponse so every callback sees the chunk index it
                // uses as its dictionary key.
                state.state.Id = i;
                state.Failed = () =>
                {
                    lock (lockObj)
                    {
                        // The flag makes the "failed" callback fire at most once, however many
                        // chunks fail.
                        if (failed) return;
                        failed = true;
                    }
                    ThreadUtility.Invoke(() => { CallBack?.Invoke("failed"); });
                };
                request.BeginGetResponse(new AsyncCallback(ResponseCallBack), state);
            }
        }
        /// <summary>
        /// 获取网络数据长度
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static long GetHttpLength(string url)
        {
            long length = 0;
            var request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "HEAD";
            HttpWebResponse response = null;
            try
            {
                response = request.GetResponse() as HttpWebResponse;
            }
            catch (Exception)
            {
                return length;
            }
            if ((int)response.StatusCode == 200)
            {
                return response.ContentLength;
            }
            return length;
        }

        private static void ResponseCallBack(IAsyncResult ar)
        {
            WebReqState state = ar.AsyncState as WebReqState;
            var request = state.Request as HttpWebRequest;
            if (request == null) return;
            HttpWebResponse response;
            try
            {
                response = request.EndGetResponse(ar) as HttpWebResponse;
            }
            catch (Exception e)
            {
                (e as WebException)?.Response?.Close();
                state.Failed?.Invoke();
                return;
            }
            // 206 Partial Content is required. A plain 200 would mean the server ignored the Range
            // header and sent the whole body, so the chunk is failed.
            if ((int)response.StatusCode != 206)
            {
                response.Close();
                state.Failed?.Invoke();
                return;
            }
            state.CreateTemp();
            var contnetLen = response.ContentLength;
            state.WebResponse = response;
            var resStream = response.GetResponseStream();
            state.OrginalStream = resStream;
            // The Process delegate is called once, here, with the shared WebCallBackState; later
            // reads only update that object's Process field in place.
            state.Process?.Invoke(state.state);
            // This starts a chain of asynchronous reads in which each ReadDataCallBack schedules
            // the next one until the stream ends.
            IAsyncResult asyIA = resStream.BeginRead(state.Buffer, 0, WebReqState.BufferSize, new AsyncCallback(ReadDataCallBack), state);
        }
        
        private static void ReadDataCallBack(IAsyncResult ar)
        {
            WebReqState state = ar.AsyncState as WebReqState;
            int count = state.OrginalStream.EndRead(ar);
            if (count > 0)
            {
                state.fs.Write(state.Buffer, 0, count);
                state.fs.Flush();
                // Progress is the written length over ContentLength, rounded by the "f" format and
                // parsed back: 512 of 2048 bytes gives "0.25", then 0.25f. Both steps use the
                // current culture, so the text round-trips.
                var process = ((double)(state.fs.Length) / state.WebResponse.ContentLength).ToString("f");
                state.state.Process = float.Parse(process);
                state.OrginalStream.BeginRead(state.Buffer, 0, WebReqState.BufferSize, new AsyncCallback(ReadDataCallBack), state);
            }
            else
            {
                // EndRead returning 0 marks the end of the body. The file is closed before the
                // completion callback reads the temp file back.
                state.fs.Close();
                state.OrginalStream.Close();
                state.WebResponse.Close();
                state.state.Process = 1;
                if (state.CallBack != null) state.CallBack(state.state);
            }
        }

        /// <summary>
        /// Per-chunk state carried as the AsyncState of every callback: the request, the response
        /// and its stream, the temp file stream and the read buffer.
        /// </summary>
        public class WebReqState
        {
            public WebCallBackState state;
            public System.Net.WebRequest Request;
            public RequireWebAction CallBack;
            public RequireWebAction Process;
            public UnityAction Failed;

            public byte[] Buffer;
            public FileStream fs;
            public const int BufferSize = 1024;
            public Stream OrginalStream;
            public HttpWebResponse WebResponse;
            public WebReqState(System.Net.WebRequest Request, string TempUrl, RequireWebAction Process, RequireWebAction CallBack)
            {
                state = new WebCallBackState();
                this.Request = Request;
                state.TempUrl = TempUrl;
                this.Process = Process;
                this.CallBack = CallBack;
            }

            public void CreateTemp()
            {
                Buffer = new byte[BufferSize];
                fs = new FileStream(state.TempUrl, FileMode.Create);
            }

            public class WebCallBackState
            {
                public int Id { get; set; }
                public string TempUrl { get; set; }
                public byte[] data { get; set; }
                public float Process { get; set; }
            }
        }

        /// <summary>
        /// The update action is registered before the coroutine starts and kept in the returned
        /// state, so Dispose can remove it if the download is abandoned.
        /// </summary>
        public static RequireState Down(string url, RequireDownAction downupdate, RequireDownAction onfinish)
        {
            WWW www = new WWW(url);
            UnityAction action = null;
            action = RabbitUtility.AddUpdate(() =>
            {
                downupdate?.Invoke(www);
            });
            RequireState state = new RequireState
            {
                www = www,
                action = action
            };
            RabbitUtility.RunTime.StartCoroutine(down(www, action, downupdate, onfinish));
            return state;
        }

        /// <summary>
        /// state.www is null afterwards, so Dispose must not run twice on the same state.
        /// </summary>
        public static void Dispose(RequireState state)
        {
            RabbitUtility.RemoveUpdate(state.action);
            state.www.Dispose();
            state.www = null;
        }
        /// <summary>
        /// yield return www waits until the request completes. onfinish receives the WWW before it
        /// is disposed, so its data must be read inside that callback; the update callback is
        /// removed only when isDone is set.
        /// </summary>
        private static IEnumerator down(WWW www, UnityAction action, RequireDownAction downupdate, RequireDownAction onfinish)
        {
            yield return www;
            if (www.isDone)
            {
                RabbitUtility.RemoveUpdate(action);
                onfinish?.Invoke(www);
            }
            www.Dispose();
            Resources.UnloadUnusedAssets();
        }
        /// <summary>
        /// Returns the cached content for the URI. The result is null when the entry's file is
        /// missing, and an empty string when the index or the entry is absent.
        /// </summary>
        public static string GetLocalUrlData(string uri)
        {
            string path = Application.persistentDataPath + "/CacheData";
            Directory.CreateDirectory(path);
            var MD5Pool = new List<MD5Pool>();

            if (File.Exists(path + "/MD5Pool"))
            {
                MD5Pool = RabbitUtility.LoadObject<List<MD5Pool>>("CacheData/MD5Pool", false);
                foreach (MD5Pool p in MD5Pool)
                {
                    if (p.uri == uri)
                    {
                        return LoadData(p.md5);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// An existing entry for the URI has its old content file deleted and its md5 replaced;
        /// otherwise a new entry is appended. The index is then rewritten and the content saved
        /// under the new md5 name, so an unchanged md5 recreates the file just deleted.
        /// </summary>
        private static void SaveData(string uri, string md5, string content)
        {
            string path = Application.persistentDataPath + "/CacheData";
            Directory.CreateDirectory(path);
            var MD5Pool = new List<MD5Pool>();

            if (File.Exists(path + "/MD5Pool"))
            {
                MD5Pool = RabbitUtility.LoadObject<List<MD5Pool>>("CacheData/MD5Pool", false);
                bool isdone = true;
                foreach (MD5Pool p in MD5Pool)
                {
                    if (p.uri == uri)
                    {
                        File.Delete(path + "/" + p.md5);
                        p.md5 = md5;
                        isdone = false;
                    }
                }
                if (isdone)
                {
                    MD5Pool m = new MD5Pool();
                    m.uri = uri; m.md5 = md5;
                    MD5Pool.Add(m);
                }
            }
            else
            {
                MD5Pool m = new MD5Pool();
                m.uri = uri; m.md5 = md5;
                MD5Pool.Add(m);
            }

            RabbitUtility.SaveObject("CacheData/MD5Pool", MD5Pool, false);
            RabbitUtility.Save("CacheData/"+md5,content);
        }

        private static string LoadData(string md5)
        {
            if (File.Exists(Application.persistentDataPath + "/CacheData/"+md5))
            {
                return RabbitUtility.Load("CacheData/" + md5);
            }
            return null;
        }

        /// <summary>
        /// This lock is static and shared by all ranged downloads, so separate downloads contend on
        /// it.
        /// </summary>
        private static readonly System.Object lockObj = new System.Object();

        #region MD5检测缓存 Head方法请求,支持下载Text,Bytes
        /// <summary>
        /// 向服务端发送头部请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="callback"></param>
        public static void WebHead(string url, UnityAction<Dictionary<string, string>> callback, UnityAction<string> errorback = null)
        {
            RequestState _state = new RequestState();
            _state.url = new Uri(url);
            _state.headcallback = callback;
            _state.type = RequestType.Head;
            _state.errorcallback = errorback;
            Request.Ins.Execute(_state);
        }
        /// <summary>
        /// 向服务端发送Get请求，自动开启MD5检测缓存
        /// </summary>
        /// <param name="url"></param>
        /// <param name="callback"></param>
        public static void WebGet(string url, UnityAction<string> callback, UnityAction<string> errorback = null, UnityAction<bool> change = null,bool check = true)
        {
            RequestState _state = new RequestState();
            _state.url = new Uri(url);
            _state.textcallback = callback;
            _state.type = RequestType.Get;
            _state.errorcallback = errorback;
            // With check, HeadMD5 decides the path. On failure only errorcallback runs and change
            // is never called; an empty md5 sends a plain request and calls change(true); a cached
            // file named by the md5 is returned directly with change(false); otherwise the
            // response is also stored by SaveData and change(true) follows. Without check, change
            // is never called.
            if (check)
            {
                Request.Ins.HeadMD5(url, (state, text) => {
                    bool ischange = false;
                    if (!state)
                    {
                        _state.errorcallback?.Invoke(text);
                        return;
                    }
                    if (string.IsNullOrEmpty(text))
                    {
                        Request.Ins.Execute(_state);
                        ischange = true;
                    }
                    else
                    {
                        // The cache is looked up by md5 name, not by URL, so identical content
                        // stored for another URL also counts as a hit.
                        string content = LoadData(text);
                        if (string.IsNullOrEmpty(content))
                        {
                            // Appending to the delegate keeps the caller's callback and also
                            // stores the response under the md5 for this url.
                            _state.textcallback += (c) =>
                            {
                                SaveData(url, text, c);
                            };
                            Request.Ins.Execute(_state);
                            ischange = true;
                        }
                        else
                        {
                            _state.textcallback(content);
                        }
                    }
                    change?.Invoke(ischange);

                });
            }
            else
            {
                Request.Ins.Execute(_state);
            }
        }
        /// <summary>
        /// 向服务端发送Post请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="values"></param>
        /// <param name="callback"></param>
        public static void WebPost(string url, System.Collections.Specialized.NameValueCollection values, UnityAction<string> callback)
        {
            RequestState _state = new RequestState();
            _state.url = new Uri(url);
            _state.textcallback = callback;
            _state.values = values;
            _state.type = RequestType.Post;
            _state.errorcallback += (str) =>
            {
            };
            Request.Ins.Execute(_state);
        }
        /// <summary>
        /// 下载资源
        /// </summary>
        /// <param name="type"></param>
        /// <param name="filename"></param>
        /// <param name="callback"></param>
        public static void WebDownLoad(Config.SoueceType type, string filename, UnityAction<string> callback, UnityAction<float> progress = null, UnityAction<string> errorcallback = null)
        {
            RequestState _state = new RequestState();
            _state.progress = progress;
            string sev = Config.config.GetServerSourceUrl(type);
            string loc = Config.config.GetLocalSourceUrl(type);
            string path = loc + filename;
            string url = sev + filename;
            _state.url = new Uri(url);
            _state.textcallback = callback;
            _state.type = RequestType.DownLoad;
            _state.errorcallback += (str) =>
            {
            };
            // Only failedcallback reaches the caller's errorcallback; the state's errorcallback
            // gets an empty handler.
            _state.failedcallback += (failedcode) =>
            {
                errorcallback?.Invoke(failedcode);
            };
            // An existing local file short-circuits the request: the callback gets the local path
            // and nothing is downloaded.
            if (File.Exists(path))
            {
                callback?.Invoke(path);
                return;
            }
            else
            {
                Directory.CreateDirectory(loc);
                _state.bytescallback += (data) =>
                {
                    // A "?filetype" suffix is cut from the save path, so "loc/a.png?filetype=x" is
                    // written as "loc/a.png", and the callback receives that trimmed path.
                    if (path.Contains("?filetype"))
                    {
                        string[] datasource = path.Split(new string[] { "?filetype" }, StringSplitOptions.RemoveEmptyEntries);
                        path = datasource[0];
                    }
                    File.WriteAllBytes(path, data);
                    if (_state.textcallback != null) _state.textcallback(path);
                };
            }
            Request.Ins.Execute(_state);
        }
        /// <summary>
        /// 下载资源
        /// </summary>
        /// <param name="url"></param>
        /// <param name="bytescallback"></param>
        public static void WebDownLoad(string url, UnityAction<byte[]> bytescallback, UnityAction<float> progress = null, UnityAction<string> errorcallback = null)
        {
            RequestState _state = new RequestState();
            _state.progress = progress;
            _state.url = new Uri(url);
            _state.type = RequestType.DownLoad;
            _state.errorcallback += errorcallback;
            _state.bytescallback += bytescallback;
            Request.Ins.Execute(_state);
        }
        /// <summary>
        /// 上传一个表单
        /// </summary>
        /// <param name="url"></param>
        /// <param name="from"></param>
        /// <param name="callback"></param>
        public static void WebUpload(string url, WWWForm from, UnityAction<string> callback)
        {
            RequestState _state = new RequestState();
            _state.url = new Uri(url);
            _state.textcallback = callback;
            _state.form = from;
            _state.type = RequestType.Upload;
            _state.errorcallback += (str) =>
            {
            };
            Request.Ins.Execute(_state);
        }
        /// <summary>
        /// 上传一个表单
        /// </summary>
        /// <param name="url"></param>
        /// <param name="from"></param>
        /// <param name="callback"></param>
        public static void WebUpload(string url, List<UnityEngine.Networking.IMultipartFormSection> from, UnityAction<string> callback)
        {
            RequestState _state = new RequestState();
            _state.url = new Uri(url);
            _state.textcallback = callback;
            _state.formdatas = from;
            _state.type = RequestType.Upload;
            _state.errorcallback += (str) =>
            {
            };
            Request.Ins.Execute(_state);
        }

        #endregion
    }
    /// <summary>
    /// 请求状态
    /// </summary>
    public class RequestState
    {
        /// <summary>
        /// The Web* helpers set url and type plus only the callbacks their request needs; the
        /// remaining fields stay null.
        /// </summary>
        public System.Uri url;
        public RequestType type;
        public System.Collections.Specialized.NameValueCollection values;
        public List<UnityEngine.Networking.IMultipartFormSection> formdatas = null;
        public WWWForm form;
        public UnityEngine.Events.UnityAction<string> errorcallback;
        public UnityEngine.Events.UnityAction<string> textcallback;
        public UnityEngine.Events.UnityAction<Dictionary<string, string>> headcallback;
        public UnityEngine.Events.UnityAction<byte[]> bytescallback;
        public UnityEngine.Events.UnityAction<AssetBundle> assesstcallback;
        public UnityEngine.Events.UnityAction finish;
        public UnityEngine.Events.UnityAction<float> progress;
        public UnityEngine.Events.UnityAction<string> failedcallback;

        public RequestState()
        {
        }
    }
    /// <summary>
    /// MD5数据缓存
    /// </summary>

    [Serializable]
    public class MD5Pool
    {
        /// <summary>
        /// Index entry that maps a request URI to the md5 name of its cached content file under
        /// CacheData.
        /// </summary>
        public string uri;
        public string md5;
    }
}
