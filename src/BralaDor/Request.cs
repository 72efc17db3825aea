/*
 * Sends HTTP requests with UnityWebRequest through one shared Request instance and hands results
 * back through delegates on a RequestState. Execute records the state in a pending list and
 * dispatches on its type to one of the private senders. It relies on that sender invoking
 * state.finish, which removes the entry and raises onWebRequire. Every sender attaches a custom
 * type header plus a Cookie header built from the static Cookie string, which Post fills from the
 * Set-Cookie reply of a login URL, so login must finish before later requests carry the session.
 * Transport errors go to errorcallback, a 200 reply goes to the type-specific callback, and other
 * codes mostly only reach the log.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using BralaDor;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

namespace BralaDor
{
    /// <summary>
    /// Request 请求。
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Single instance created when the type loads; the private constructor stops other code
        /// from making more, so every caller of Ins shares the pending list and listeners below.
        /// </summary>
        private static readonly Request ins =new Request();
        /// <summary>
        /// Raw Set-Cookie value captured by Post after a login request; GetCookieHeader re-parses
        /// it for every outgoing request, and null or empty yields an empty Cookie header value.
        /// </summary>
        public static string Cookie;
        private Request(){}

        /// <summary>
        /// Raised by Execute once right after dispatch and again from the finish hook, so listeners
        /// see each request when it starts and when it ends; by the second call the pending list
        /// has already dropped the state.
        /// </summary>
        public UnityAction<RequestState> onWebRequire;
        public UnityAction<RequestState> onWebRequireFailed;
        public UnityAction onWebRequireEditView;

        /// <summary>
        /// Requests sent but not yet finished; an entry leaves only when its state.finish fires.
        /// </summary>
        private List<RequestState> WebClientPool=new List<RequestState>();

        public static Request Ins
        {
			get
            {
				return ins;
            }
        }

        private static UnityAction<string> bvt;

        /// <summary>
        /// Builds one label per pending request from its type name and URL path, without host or
        /// query; a Get whose URL path is /api/list yields "Get:/api/list".
        /// </summary>
        public List<string> GetReqListEditView()
        {
            List<string> ret=new List<string>();

            foreach (var e in WebClientPool)
            {
                ret.Add(e.type.ToString()+":"+e.url.AbsolutePath);
            }

            return ret;
        }

        /// <summary>
        /// True while any request is still pending.
        /// </summary>
        public bool IsBusy()
        {
            return WebClientPool.Count > 0;
        }

        /// <summary>
        /// Registers the state as pending and hooks finish so completion removes it and notifies
        /// listeners, then starts the transfer that matches state.type. The hook is added with +=
        /// before sending, so it chains after any handler the caller already attached to finish. A
        /// type outside the six listed cases sends nothing, and because finish is then never
        /// invoked here, the state stays pending and IsBusy stays true.
        /// </summary>
        public void Execute(RequestState state)
        {
            WebClientPool.Add(state);

            state.finish += () =>
            {
                WebClientPool.Remove(state);
                if (onWebRequire != null)
                {
                    onWebRequire(state);
                }
            };

            state.errorcallback += (data)=>
            {
                if (data.Contains("timeout"))
                {
                }
            };
            switch (state.type)
            {
                case RequestType.Head:
                    Head(state);
                    break;
                case RequestType.Get:
                    Get(state);
                    break;
                case RequestType.Post:
                    Post(state);
                    break;
                case RequestType.DownLoad:
                    DownLoad(state);
                    break;
                case RequestType.DownAssetBundle:
                    DownAssetBundle(state);
                    break;
                case RequestType.Upload:
                    Upload(state);
                    break;
            }

            if (onWebRequire != null)
            {
                onWebRequire(state);
            }
        }

        /// <summary>
        /// Turns a raw cookie string into name/value pairs by splitting entries on ',' and
        /// attributes on ';', keeping only the text between the first and second '=' as the value.
        /// For "XSRF-TOKEN=abc; path=/,platform_session=xyz; HttpOnly" it yields XSRF-TOKEN=abc,
        /// path=/, platform_session=xyz and HttpOnly with an empty value. Keys are trimmed and the
        /// first occurrence of a name wins.
        /// </summary>
        private static Dictionary<string, string> GetCookieList(string cookie)
        {
            var dict = new Dictionary<string, string>();
            var cookies = cookie.Split(',');
            foreach (var item in cookies)
            {
                var values = item.Split(';');
                foreach (var value in values)
                {
                    var kv = value.Split('=');
                    var key = kv[0].Trim();
                    var v = string.Empty;
                    // Bare attributes without '=' keep an empty value instead of being dropped.
                    if (kv.Length >= 2)
                    {
                        v = kv[1].Trim();
                    }
                    if (!dict.ContainsKey(key))
                    {
                        dict.Add(key, v);
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Sends a HEAD request to url and reports the Rabbit-MD5 response header through callback:
        /// (true, value) when present, (true, null) when the 200 reply lacks it, and (false, error)
        /// on a transport error. Any other status code is only logged and the callback is not
        /// called. It takes no RequestState and never enters the pending list, so IsBusy and
        /// onWebRequire do not see it.
        /// </summary>
        public void HeadMD5(string url, UnityAction<bool, string> callback = null)
        {
            UnityWebRequest req = UnityWebRequest.Head(url);
            // 20-second limit, twice the one Post uses.
            req.timeout = 20;
            req.SetRequestHeader("Rabbit-Type", "Unity");
            req.SetRequestHeader("Cookie", GetCookieHeader());
            AsyncOperation ao = req.Send();

            // The second delegate is paired with the ao.isDone check and inspects the finished
            // request.
            RabbitUtility.YieldReturn(() =>
            {
                return ao.isDone;
            }, () =>
            {
                if (req.isError)
                {
                    Debug.LogError(url + "(Head-MD5):" + req.error);
                    if (callback != null)
                    {
                        callback(false, req.error);
                    }
                }
                else
                {
                    if (req.responseCode == 200)
                    {
                        ThreadUtility.Invoke(() =>
                        {
                            if (callback != null)
                            {
                                // The headers are read inside the Invoke delegate, after the
                                // request has completed.
                                var headers = req.GetResponseHeaders();
                                if (headers.ContainsKey("Rabbit-MD5"))
                                {
                                    callback(true, headers["Rabbit-MD5"]);
                                }
                                else
                                {
                                    callback(true, null);
                                }
                            }
                        });
                    }
                    else
                    {
                        Debug.LogError(url + "(Head-MD5):" + req.responseCode);
                    }
                }
            });
        }

        /// <summary>
        /// HEAD variant used by Execute: it passes the full response header dictionary to
        /// state.headcallback on 200, and headcallback is called without a null check, so a Head
        /// state needs it set.
        /// </summary>
        private void Head(RequestState state)
        {
            UnityWebRequest req = UnityWebRequest.Head(state.url.AbsoluteUri);
            req.timeout = 20;
            req.SetRequestHeader("Rabbit-Type", "Unity");
            req.SetRequestHeader("Cookie", GetCookieHeader());
            AsyncOperation ao = req.Send();

            RabbitUtility.YieldReturn(() =>
            {
                return ao.isDone;
            }, () =>
            {
                if (req.isError)
                {
                    Debug.Log("rabbit get error:" + req.error);
                    ThreadUtility.Invoke(() =>
                    {
                        if (state.errorcallback != null)
                        {
                            state.errorcallback(req.error);
                        }
                    });
                }
                else
                {
                    if (req.responseCode == 200)
                    {
                        var headers = req.GetResponseHeaders();

                        ThreadUtility.Invoke(() =>
                        {
                            state.headcallback(headers);
                        });
                    }
                    else
                    {
                        Debug.LogError(state.url + ":" + req.responseCode);
                    }
                }
                // finish runs in each branch, including non-200 replies that raise no callback, so
                // the pending entry is released either way.
                if (state.finish != null)
                {
                    state.finish();
                }
            });
        }

        /// <summary>
        /// Text GET with a 20-second timeout; the response body string goes to state.textcallback,
        /// which is called without a null check.
        /// </summary>
        private void Get(RequestState state)
        {
            UnityWebRequest req = UnityWebRequest.Get(state.url.AbsoluteUri);
            req.timeout = 20;
			req.SetRequestHeader("Rabbit-Type", "Unity");
            req.SetRequestHeader("Cookie", GetCookieHeader());
            Debug.LogError("Get:" + state.url.AbsoluteUri);
            AsyncOperation ao = req.Send();

            RabbitUtility.YieldReturn(() =>
            {
                return ao.isDone;
            }, () =>
            {
                if (req.isError)
                {
                    Debug.Log(state.url.AbsoluteUri +"rabbit get error:" + req.error);
                    ThreadUtility.Invoke(() =>
                    {
                        if (state.errorcallback != null)
                        {
                            state.errorcallback(req.error);
                        }
                    });
                }
                else
                {
                    if (req.responseCode == 200)
                    {
                        var json = req.downloadHandler.text;

                        ThreadUtility.Invoke(() =>
                        {
                            state.textcallback(json);
                        });
                    }
                    else
                    {
                        Debug.LogError(state.url + ":" + req.responseCode);
                    }
                }
                if (state.finish != null)
                {
                    state.finish();
                }
            });
        }

        /// <summary>
        /// Copies state.values into a string dictionary and sends it as a form POST with a
        /// 10-second timeout, half of what Head and Get allow.
        /// </summary>
        private void Post(RequestState state)
        {
            var formDict=new Dictionary<string,string>();
            foreach (var key in state.values.AllKeys)
            {
                formDict.Add(key, state.values.Get(key));
            }

            UnityWebRequest req = UnityWebRequest.Post(state.url.AbsoluteUri, formDict);
            req.timeout = 10;
			req.SetRequestHeader("Rabbit-Type", "Unity");
            req.SetRequestHeader("Cookie", GetCookieHeader());
            Debug.LogError("Post:" + state.url.AbsoluteUri);
            AsyncOperation ao = req.Send();

            RabbitUtility.YieldReturn(() =>
            {
                return ao.isDone;
            }, () =>
            {
                if (req.isError)
                {
                    Debug.Log(req.error + ":" + req.url);
                    ThreadUtility.Invoke(() =>
                    {
                        if (state.errorcallback != null)
                        {
                            state.errorcallback(req.error);
                        }
                    });
                }
                else
                {
                    if (req.responseCode == 200)
                    {
                        var jsonContent = req.downloadHandler.text;

                        // A 200 reply to a URL containing "weblogin" replaces the shared Cookie
                        // with the raw Set-Cookie header, and this happens before textcallback is
                        // queued, so the login's own handler and every later request use the new
                        // session.
                        if (state.url.AbsoluteUri.Contains("weblogin"))
                           Cookie = req.GetResponseHeader("Set-Cookie");
                       

                        ThreadUtility.Invoke(() =>
                        {
                            state.textcallback(jsonContent);
                        });

                    }
                    else
                    {
                        Debug.LogError(state.url + ":" + req.responseCode);
                    }
                }
                if (state.finish != null)
                {
                    state.finish();
                }
            });
        }

        /// <summary>
        /// 获取Cookie值。
        /// </summary>
        /// <returns>The cookie header.</returns>
        public static string GetCookieHeader()
        {
            // Empty when no login cookie is held; otherwise only XSRF-TOKEN and platform_session
            // are forwarded, as in "XSRF-TOKEN=abc;platform_session=xyz;". A name missing from the
            // parsed cookie leaves its out value null, which string.Format writes as empty, giving
            // for example "XSRF-TOKEN=;platform_session=xyz;".
            var cookieHeader = string.Empty;
            if (!string.IsNullOrEmpty(Cookie))
            {
                var cookieDict = GetCookieList(Cookie);
                var token = string.Empty;
                var seesion = string.Empty;
                cookieDict.TryGetValue("XSRF-TOKEN", out token);
                cookieDict.TryGetValue("platform_session", out seesion);
                cookieHeader = string.Format(@"XSRF-TOKEN={0};platform_session={1};", token, seesion);
            }
            return cookieHeader;
        }

        /// <summary>
        /// Binary GET with no timeout set here. On 200 the body bytes go to bytescallback, and a
        /// non-200 reply also calls failedcallback with the status code as text, for example "404".
        /// </summary>
        private void DownLoad(RequestState state)
        {
            UnityWebRequest req = UnityWebRequest.Get(state.url.AbsoluteUri);
            req.SetRequestHeader("Rabbit-Type", "Unity");
            req.SetRequestHeader("Cookie", GetCookieHeader());
            var buffer = req.downloadHandler.data;
            UnityAction statusCb = null;

            // Progress reporting is registered with RabbitUtility.AddUpdate, passing
            // req.downloadProgress (0 to 1), and the returned handle is kept so the completion
            // branch can remove it.
            if (state.progress != null)
            {
                statusCb=RabbitUtility.AddUpdate(() =>
                {
                    state.progress(req.downloadProgress);
                });
            }
            AsyncOperation ao = req.Send();
            RabbitUtility.YieldReturn(() =>
            {
                return ao.isDone;
            }, () =>
            {
                if (req.isError)
                {
                    Debug.Log(req.error);
                    ThreadUtility.Invoke(() =>
                    {
                        if (state.errorcallback != null)
                        {
                            state.errorcallback(req.error);
                        }
                    });
                }
                else
                {
                    if (req.responseCode == 200)
                    {
                        var bytes = req.downloadHandler.data;

                        ThreadUtility.Invoke(() =>
                        {
                            if(state.bytescallback!=null)
                                state.bytescallback(bytes);
                        });
                    }
                    else
                    {
                        Debug.LogError(state.url + ":" + req.responseCode);
                        if (state.failedcallback != null)
                        {
                            state.failedcallback(req.responseCode.ToString());
                        }
                    }
                }
                // Removing the hook before finish stops progress reports once the request has
                // completed.
                if (statusCb != null)
                {
                    RabbitUtility.RemoveUpdate(statusCb);
                }
                if (state.finish != null)
                {
                    state.finish();
                }
            });
        }

        /// <summary>
        /// Downloads an AssetBundle; DownloadHandlerAssetBundle.GetContent extracts the bundle only
        /// when assesstcallback is set, so without a listener no bundle object is created.
        /// </summary>
        private void DownAssetBundle(RequestState state)
        {
            UnityWebRequest req = UnityWebRequest.GetAssetBundle(state.url.AbsoluteUri);
            req.SetRequestHeader("Rabbit-Type", "Unity");
            req.SetRequestHeader("Cookie", GetCookieHeader());
            AsyncOperation ao = req.Send();

            RabbitUtility.YieldReturn(() =>
            {
                return ao.isDone;
            }, () =>
            {
                if (req.isError)
                {
                    Debug.Log(req.error);
                    ThreadUtility.Invoke(() =>
                    {
                        if (state.errorcallback != null)
                        {
                            state.errorcallback(req.error);
                        }
                    });
                }
                else
                {
                    if (req.responseCode == 200)
                    {
                        ThreadUtility.Invoke(() =>
                        {
                            if (state.assesstcallback != null)
                            {
                                AssetBundle assetbundle = DownloadHandlerAssetBundle.GetContent(req);
                                state.assesstcallback(assetbundle);
                            }
                        });
                    }
                    else
                    {
                        Debug.LogError(state.url + ":" + req.responseCode);
                    }
                }
                if (state.finish != null)
                {
                    state.finish();
                }
            });
        }

        /// <summary>
        /// Posts form data: with formdatas it builds the multipart body by hand, otherwise it sends
        /// the ready-made state.form.
        /// </summary>
        private void Upload(RequestState state)
        {
            UnityWebRequest req = null;
            if (state.formdatas != null)
            {
                var boundary = UnityWebRequest.GenerateBoundary();
                var formSections = UnityWebRequest.SerializeFormSections(state.formdatas, boundary);
                // The closing delimiter is appended after the serialized sections; with boundary
                // bytes XYZ the tail is "\r\n--XYZ--" and the content type below becomes
                // "multipart/form-data; boundary=XYZ".
                byte[] terminate = Encoding.UTF8.GetBytes(String.Concat("\r\n--", Encoding.UTF8.GetString(boundary), "--"));
                // Body length is the section bytes plus the tail, copied in that order.
                var body = new byte[formSections.Length + terminate.Length];
                Buffer.BlockCopy(formSections, 0, body, 0, formSections.Length);
                Buffer.BlockCopy(terminate, 0, body, formSections.Length, terminate.Length);
                string contentType = String.Concat("multipart/form-data; boundary=", Encoding.UTF8.GetString(boundary));
                req = new UnityWebRequest(state.url.AbsoluteUri, "POST");
                UploadHandler uploader = new UploadHandlerRaw(body);
                uploader.contentType = contentType;
                req.uploadHandler = uploader;
                req.downloadHandler = new DownloadHandlerBuffer();
            }
            else {
                req = UnityWebRequest.Post(state.url.AbsoluteUri, state.form);
            }
            // Chunked transfer is turned off so the body goes out in one piece with a known
            // length.
            req.chunkedTransfer = false;
            req.SetRequestHeader("Rabbit-Type", "Unity");
            req.SetRequestHeader("Cookie", GetCookieHeader());
            AsyncOperation ao = req.Send();

            RabbitUtility.YieldReturn(() =>
            {
                return ao.isDone;
            }, () =>
            {
                if (req.isError)
                {
                    Debug.Log(req.error);
                    ThreadUtility.Invoke(() =>
                    {
                        if (state.errorcallback != null)
                        {
                            state.errorcallback(req.error);
                        }
                    });
                }
                else
                {
                    if (req.responseCode == 200)
                    {
                        var json = req.downloadHandler.text;
                        ThreadUtility.Invoke(() =>
                        {
                            state.textcallback(json);
                        });
                    }
                    else
                    {
                        Debug.LogError(state.url + ":" + req.responseCode);
                    }
                }
                if (state.finish != null)
                {
                    state.finish();
                }
            });
        }

        /// <summary>
        /// Same text GET flow as Get, but with a 10-second timeout and no URL logging.
        /// </summary>
        private void GetMovie(RequestState state)
        {
            UnityWebRequest req = UnityWebRequest.Get(state.url.AbsoluteUri);
            req.timeout = 10;
			req.SetRequestHeader("Rabbit-Type", "Unity");
            req.SetRequestHeader("Cookie", GetCookieHeader());
            AsyncOperation ao = req.Send();

            RabbitUtility.YieldReturn(() =>
            {
                return ao.isDone;
            }, () =>
            {
                if (req.isError)
                {
                    Debug.Log("rabbit get error:" + req.error);
                    ThreadUtility.Invoke(() =>
                    {
                        if (state.errorcallback != null)
                        {
                            state.errorcallback(req.error);
                        }
                    });
                }
                else
                {
                    if (req.responseCode == 200)
                    {
                        var json = req.downloadHandler.text;
                        ThreadUtility.Invoke(() =>
                        {
                            state.textcallback(json);
                        });
                    }
                    else
                    {
                        Debug.LogError(state.url + ":" + req.responseCode);
                    }
                }
                if (state.finish != null)
                {
                    state.finish();
                }
            });
        }
    }
}
