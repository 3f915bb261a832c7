// Stand-in for the Unity engine (not Unity): WWW, WWWForm and AssetBundle. file:// and loopback http:// are read for real; other hosts and bundles fail with an error.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		private readonly List<string> m_Fields = new List<string>();
		private readonly Hashtable m_Headers = new Hashtable();
		public WWWForm() { m_Headers["Content-Type"] = "application/x-www-form-urlencoded"; }
		public void AddField(string fieldName, string value) { m_Fields.Add(WWW.EscapeURL(fieldName) + "=" + WWW.EscapeURL(value ?? "")); }
		/// <summary>
		/// Binary data goes in as a Base64 text field of the URL-encoded form, and the file name
		/// and MIME type overloads drop those arguments, unlike Unity, which sends such a form as
		/// multipart/form-data.
		/// </summary>
		public void AddBinaryData(string fieldName, byte[] contents) { AddField(fieldName, Convert.ToBase64String(contents)); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { AddBinaryData(fieldName, contents); }
		public Hashtable headers { get { return m_Headers; } }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", m_Fields.ToArray())); } }
	}

	public class WWW : IDisposable
	{
		private static readonly List<WWW> s_Pending = new List<WWW>();
		private readonly ManualResetEvent m_Finished = new ManualResetEvent(false);
		private volatile bool m_Fetched;
		private bool m_Done;
		private string m_Error;
		private byte[] m_Bytes = new byte[0];
		private Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();
		private readonly string m_Url;

		public WWW(string url) : this(url, null, (Dictionary<string, string>)null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, ToDict(form.headers)) { }
		public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData, ToDict(headers)) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Url = url;
			Dictionary<string, string> h = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
			lock (s_Pending) s_Pending.Add(this);
			ThreadPool.QueueUserWorkItem(_ => Fetch(url, postData, h));
		}
		private static Dictionary<string, string> ToDict(Hashtable h)
		{
			Dictionary<string, string> d = new Dictionary<string, string>();
			if (h != null) foreach (DictionaryEntry e in h) d[e.Key.ToString()] = e.Value != null ? e.Value.ToString() : "";
			return d;
		}

		private void Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				Uri uri;
				if (url.StartsWith("bundle:")) { m_Error = "No asset bundles are built: " + url.Substring(7); return; }
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) { m_Error = "Malformed URL: " + url; return; }
				if (uri.IsFile)
				{
					string path = uri.LocalPath;
					if (File.Exists(path)) m_Bytes = File.ReadAllBytes(path);
					else m_Error = "Couldn't open file " + path;
					return;
				}
				if (uri.Scheme != "http" && uri.Scheme != "https") { m_Error = "Unsupported URL scheme: " + uri.Scheme; return; }
				if (!uri.IsLoopback) { m_Error = "Cannot resolve destination host: " + uri.Host; return; }
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
				req.Proxy = null;
				req.Timeout = 30000;
				req.ReadWriteTimeout = 30000;
				foreach (KeyValuePair<string, string> kv in headers)
				{
					if (string.Equals(kv.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) req.ContentType = kv.Value;
					else if (string.Equals(kv.Key, "User-Agent", StringComparison.OrdinalIgnoreCase)) req.UserAgent = kv.Value;
					else if (string.Equals(kv.Key, "Accept", StringComparison.OrdinalIgnoreCase)) req.Accept = kv.Value;
					else if (string.Equals(kv.Key, "Range", StringComparison.OrdinalIgnoreCase) && kv.Value.StartsWith("bytes=") && kv.Value.EndsWith("-")) req.AddRange(long.Parse(kv.Value.Substring(6, kv.Value.Length - 7)));
					else if (postData != null || !string.Equals(kv.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)) req.Headers[kv.Key] = kv.Value;
				}
				if (postData != null)
				{
					req.Method = "POST";
					req.ContentLength = postData.Length;
					using (Stream s = req.GetRequestStream()) s.Write(postData, 0, postData.Length);
				}
				HttpWebResponse resp;
				try { resp = (HttpWebResponse)req.GetResponse(); }
				catch (WebException we)
				{
					resp = we.Response as HttpWebResponse;
					if (resp == null) { m_Error = we.Message; return; }
					m_Error = (int)resp.StatusCode + " " + resp.StatusDescription;
				}
				using (resp)
				{
					Dictionary<string, string> rh = new Dictionary<string, string>();
					rh["STATUS"] = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.StatusDescription;
					foreach (string k in resp.Headers.AllKeys) rh[k.ToUpperInvariant()] = resp.Headers[k];
					m_ResponseHeaders = rh;
					using (Stream s = resp.GetResponseStream())
					using (MemoryStream ms = new MemoryStream())
					{
						s.CopyTo(ms);
						m_Bytes = ms.ToArray();
					}
				}
			}
			catch (Exception e) { m_Error = e.Message; }
			finally
			{
				m_Fetched = true;
				m_Finished.Set();
			}
		}

		// The frame loop waits at the start of each frame for the requests made before it, so a
		// request is done by the next frame, as on a fast network; it shows as done only from
		// there, never in the middle of a frame.
		internal static void WaitPending()
		{
			WWW[] pending;
			lock (s_Pending) pending = s_Pending.ToArray();
			foreach (WWW w in pending)
			{
				w.m_Finished.WaitOne(35000);
				w.m_Done = w.m_Fetched;
				if (w.m_Done) lock (s_Pending) s_Pending.Remove(w);
			}
		}

		public string url { get { return m_Url; } }
		public bool isDone { get { return m_Done; } }
		/// <summary>
		/// Progress is 0 until the request shows as done and 1 after, unlike Unity, which reports
		/// the share downloaded so far.
		/// </summary>
		public float progress { get { return m_Done ? 1f : 0f; } }
		public string error { get { return m_Done ? m_Error : null; } }
		public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
		public string text { get { byte[] b = bytes; int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0; return Encoding.UTF8.GetString(b, skip, b.Length - skip); } }
		public Dictionary<string, string> responseHeaders { get { return m_Done ? m_ResponseHeaders : new Dictionary<string, string>(); } }
		public AssetBundle assetBundle
		{
			get
			{
				if (m_Done) Debug.LogWarning("WWW.assetBundle: no asset bundles are built (" + m_Url + ")");
				return null;
			}
		}
		/// <summary>
		/// Dispose does nothing here, unlike Unity, where it aborts a request still running; a
		/// disposed request here still fetches and the frame loop still waits for it.
		/// </summary>
		public void Dispose() { }

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
	}

	// No bundles are built: every load fails with a warning.
	public sealed class AssetBundle : Object
	{
		private AssetBundle() { }
		public Object mainAsset { get { return null; } }
		public Object[] LoadAll() { return new Object[0]; }
		public Object[] LoadAll(Type type) { return new Object[0]; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}
}
