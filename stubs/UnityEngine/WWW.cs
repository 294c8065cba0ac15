// Stand-in for UnityEngine's WWW and WWWForm. A URL first goes through the host's prefix rewrites
// (EngineHost.UrlRewrites, or the environment variable GAME_URL_REWRITE "prefix=replacement;...", longest prefix
// wins), so the fixed storage host can point at a folder of this machine or a loopback address. file:// URLs and
// plain paths are read at once; http(s) is fetched with HttpClient on a background task (isDone turns true when it
// ends; EngineHost.AwaitDownloads waits for them). A missing file, a failed request or an HTTP status >= 400 sets error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable, IEngineWaitable
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		byte[] data;
		string err;
		AssetBundle bundle;
		bool bundleMade;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form?.data, form?.headers) { }

		WWW(string url, byte[] post, Dictionary<string, string> headers)
		{
			this.url = url;
			string target = EngineHost.RewriteUrl(url ?? "");
			if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				lock (EngineHost.downloads) { EngineHost.downloads.RemoveAll(w => w.isDone); EngineHost.downloads.Add(this); }
				task = Task.Run(() => Fetch(target, post, headers));
			}
			else Read(target);
		}

		internal Task task;

		readonly string url;
		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : 0f; } }
		bool IEngineWaitable.keepWaiting { get { return !done; } }

		public string error { get { return done ? err : null; } }
		public byte[] bytes { get { return done && data != null ? data : new byte[0]; } }
		public string text
		{
			get
			{
				byte[] d = bytes;
				int skip = d.Length >= 3 && d[0] == 0xEF && d[1] == 0xBB && d[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(d, skip, d.Length - skip);
			}
		}
		// A new texture each time, sized from the PNG/JPEG header (Unity's 8x8 "?" texture when the bytes are no image).
		public Texture2D textureNonReadable { get { return done && err == null ? Texture2D.FromBytes(data, Path.GetFileNameWithoutExtension(PathOf(url))) : null; } }
		// The bytes read as a bundle (a zip, see AssetBundle); null when they are not one.
		public AssetBundle assetBundle
		{
			get
			{
				if (!done || err != null) return null;
				if (!bundleMade) { bundleMade = true; bundle = AssetBundle.FromBytes(data, url); }
				return bundle;
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

		public void Dispose() { if (!done) cancel.Cancel(); }

		void Read(string target)
		{
			string path = target.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? PathOf(target) : Uri.UnescapeDataString(StripQuery(target));
			try { data = File.ReadAllBytes(path); }
			catch (Exception e) { err = e is FileNotFoundException || e is DirectoryNotFoundException ? "Couldn't open file " + path : e.Message; }
			done = true;
		}

		void Fetch(string target, byte[] post, Dictionary<string, string> headers)
		{
			try
			{
				var req = new HttpRequestMessage(post != null ? HttpMethod.Post : HttpMethod.Get, target);
				if (post != null)
				{
					req.Content = new ByteArrayContent(post);
					if (headers != null)
						foreach (var h in headers)
							if (!req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				using (HttpResponseMessage res = http.SendAsync(req, cancel.Token).GetAwaiter().GetResult())
				{
					data = res.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
					if ((int)res.StatusCode >= 400) err = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			}
			catch (OperationCanceledException) { err = cancel.IsCancellationRequested ? "Request aborted" : "Request timeout"; }
			catch (Exception e) { err = e.InnerException?.Message ?? e.Message; }
			done = true;
		}

		static string StripQuery(string u) { int q = u.IndexOfAny(new[] { '?', '#' }); return q < 0 ? u : u.Substring(0, q); }
		static string PathOf(string u)
		{
			u = StripQuery(u ?? "");
			if (u.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) u = u.Substring(7);
			else { int s = u.IndexOf("://", StringComparison.Ordinal); if (s >= 0) { int p = u.IndexOf('/', s + 3); u = p < 0 ? "" : u.Substring(p); } }
			return Uri.UnescapeDataString(u);
		}
	}

	public sealed class WWWForm
	{
		readonly StringBuilder body = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (body.Length > 0) body.Append('&');
			body.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value ?? ""));
		}
		internal byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }
		internal Dictionary<string, string> headers { get { return new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" }; } }
	}
}
