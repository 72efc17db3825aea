// Stand-in for Unity's WWW (a download one can yield on) and WWWForm (form fields and files for a POST),
// in namespace UnityEngine. WWW runs on UnityWebRequest, as Unity's later versions do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		UnityWebRequest m_Request;

		public WWW(string url)
		{
			m_Request = UnityWebRequest.Get(url);
			m_Request.SendWebRequest();
		}

		public WWW(string url, WWWForm form)
		{
			m_Request = UnityWebRequest.Post(url, form);
			m_Request.chunkedTransfer = false;
			m_Request.SendWebRequest();
		}

		public string url { get { return m_Request.url; } }
		/// <summary>True from the frame after the download ended.</summary>
		public bool isDone { get { return m_Request == null || m_Request.isDone; } }
		public override bool keepWaiting { get { return !isDone; } }
		public float progress { get { float p = m_Request.downloadProgress; return p < 0 ? 0 : p; } }

		/// <summary>Null on success; the network error, or the HTTP status line as "404 Not Found".</summary>
		public string error
		{
			get
			{
				if (!isDone) return null;
				if (m_Request.isNetworkError) return m_Request.error;
				if (m_Request.responseCode >= 400)
				{
					string e = m_Request.error ?? "";
					int i = e.IndexOf(' ');
					// Here the text after the first space of the request's error is returned, or
					// the bare code when that error has no space, while Unity builds the string
					// itself from responseCode and its status text.
					return i >= 0 ? e.Substring(i + 1) : m_Request.responseCode.ToString();
				}
				return null;
			}
		}

		public byte[] bytes
		{
			get
			{
				if (!WaitUntilDoneIfPossible()) return new byte[] { };
				if (m_Request.isNetworkError) return new byte[] { };
				return m_Request.downloadHandler.data ?? new byte[] { };
			}
		}

		public string text
		{
			get
			{
				if (!WaitUntilDoneIfPossible()) return "";
				if (m_Request.isNetworkError) return "";
				return m_Request.downloadHandler.text ?? "";
			}
		}

		/// <summary>A new texture loaded (LoadImage) from the downloaded bytes.</summary>
		public Texture2D texture
		{
			get
			{
				// On a network error this stub still returns a new 2 by 2 texture loaded from the
				// empty bytes, where Unity returns null.
				var tex = new Texture2D(2, 2);
				tex.LoadImage(bytes);
				return tex;
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				byte[] data = bytes;
				return data.Length == 0 ? null : AssetBundle.LoadFromMemory(data);
			}
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return isDone ? m_Request.GetResponseHeaders() ?? new Dictionary<string, string>() : new Dictionary<string, string>(); }
		}

		// Unity blocks on a file:// download not yet done; for others it returns nothing yet.
		bool WaitUntilDoneIfPossible()
		{
			if (m_Request.isDone) return true;
			if (m_Request.url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				while (!m_Request.isDone) System.Threading.Thread.Sleep(1);
				return true;
			}
			Debug.LogError("You are trying to load data from a www stream which has not completed the download yet.\nYou need to yield the download or wait until isDone returns true.");
			return false;
		}

		public void Dispose()
		{
			if (m_Request == null) return;
			// The request is kept after Dispose, so isDone and the other getters go on reading the
			// disposed request, whereas Unity also sets its request to null, after which isDone
			// reads true.
			m_Request.Dispose();
		}
	}

	/// <summary>Fields and files to post; with a file the data is multipart/form-data, otherwise
	/// form-encoded.</summary>
	public class WWWForm
	{
		readonly List<byte[]> formData = new List<byte[]>();
		readonly List<string> fieldNames = new List<string>();
		readonly List<string> fileNames = new List<string>();
		readonly List<string> types = new List<string>();
		readonly byte[] boundary;
		bool containsFiles;

		public WWWForm()
		{
			boundary = UnityWebRequest.GenerateBoundary();
		}

		public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
		public void AddField(string fieldName, string value, Encoding e)
		{
			fieldNames.Add(fieldName);
			fileNames.Add(null);
			formData.Add(e.GetBytes(value ?? ""));
			types.Add("text/plain; charset=\"" + e.WebName + "\"");
		}
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			containsFiles = true;
			bool isPng = contents.Length > 8 && contents[0] == 0x89 && contents[1] == 0x50 && contents[2] == 0x4e && contents[3] == 0x47
				&& contents[4] == 0x0d && contents[5] == 0x0a && contents[6] == 0x1a && contents[7] == 0x0a;
			if (fileName == null) fileName = fieldName + (isPng ? ".png" : ".dat");
			if (mimeType == null) mimeType = isPng ? "image/png" : "application/octet-stream";
			fieldNames.Add(fieldName);
			fileNames.Add(fileName);
			formData.Add(contents);
			types.Add(mimeType);
		}

		public Dictionary<string, string> headers
		{
			get
			{
				var retval = new Dictionary<string, string>();
				if (containsFiles) retval["Content-Type"] = "multipart/form-data; boundary=\"" + Encoding.UTF8.GetString(boundary) + "\"";
				else retval["Content-Type"] = "application/x-www-form-urlencoded";
				return retval;
			}
		}

		public byte[] data
		{
			get
			{
				var ms = new MemoryStream();
				if (containsFiles)
				{
					byte[] dDash = Encoding.ASCII.GetBytes("--");
					byte[] crlf = Encoding.ASCII.GetBytes("\r\n");
					for (int i = 0; i < formData.Count; i++)
					{
						ms.Write(crlf, 0, crlf.Length);
						ms.Write(dDash, 0, dDash.Length);
						ms.Write(boundary, 0, boundary.Length);
						var header = new StringBuilder();
						header.Append("\r\nContent-Type: ").Append(types[i]).Append("\r\n");
						header.Append("Content-disposition: form-data; name=\"").Append(fieldNames[i]).Append('"');
						if (fileNames[i] != null) header.Append("; filename=\"").Append(fileNames[i]).Append('"');
						header.Append("\r\n\r\n");
						byte[] h = Encoding.UTF8.GetBytes(header.ToString());
						ms.Write(h, 0, h.Length);
						ms.Write(formData[i], 0, formData[i].Length);
					}
					ms.Write(crlf, 0, crlf.Length);
					ms.Write(dDash, 0, dDash.Length);
					ms.Write(boundary, 0, boundary.Length);
					ms.Write(dDash, 0, dDash.Length);
					ms.Write(crlf, 0, crlf.Length);
				}
				else
				{
					byte[] amp = Encoding.ASCII.GetBytes("&");
					byte[] eq = Encoding.ASCII.GetBytes("=");
					for (int i = 0; i < formData.Count; i++)
					{
						if (i > 0) ms.Write(amp, 0, amp.Length);
						byte[] name = Encoding.UTF8.GetBytes(System.Net.WebUtility.UrlEncode(fieldNames[i]));
						byte[] value = System.Net.WebUtility.UrlEncodeToBytes(formData[i], 0, formData[i].Length);
						ms.Write(name, 0, name.Length);
						ms.Write(eq, 0, eq.Length);
						ms.Write(value, 0, value.Length);
					}
				}
				return ms.ToArray();
			}
		}
	}
}
