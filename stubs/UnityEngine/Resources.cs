// Stand-in for UnityEngine's Resources: loads from the folder EngineHost.ResourcesPath.
//   <path>.prefab                     a prefab (JSON, see PrefabReader.cs): an inactive asset GameObject, or the
//                                     component of the asked type on its root
//   <path>.txt/.json/.bytes/.xml/.csv or no extension   a TextAsset (name = file name without extension)
//   any other file (e.g. clip1.placeholder, an empty file, a .wav)   a blank placeholder of the asked art type
//                                     (Texture2D, Material, AudioClip, Mesh, AnimationClip, Shader, Font...), or of
//                                     the type the file names when loaded untyped: its content may be empty, a type
//                                     name, or a JSON object {"type": "AudioClip", "length": 2.5} whose other keys set
//                                     fields or properties; else by extension (.png → Texture2D, .mat → Material,
//                                     .wav/.mp3/.ogg → AudioClip, .anim → AnimationClip, .fbx/.obj/.asset → Mesh, ...).
//                                     Asked as an engine component type (MeshFilter, Animation...), it gives an asset
//                                     GameObject holding a blank one; game component types come only from prefabs.
// With no file: an art type or engine component type gives a blank placeholder named after the path's last
// part; a TextAsset, GameObject or game component gives null.
// LoadAll(folder) walks the folder and its subfolders (sorted by path) and keeps what fits the asked type.
// Loaded assets are cached per file and type until EngineHost.Reset or a change of ResourcesPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly HashSet<string> TextExt = new HashSet<string> { "", ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".yml" };
		static readonly Dictionary<string, string> ArtExt = new Dictionary<string, string>
		{
			[".png"] = "Texture2D", [".jpg"] = "Texture2D", [".jpeg"] = "Texture2D", [".tga"] = "Texture2D", [".psd"] = "Texture2D",
			[".gif"] = "Texture2D", [".bmp"] = "Texture2D", [".mat"] = "Material", [".wav"] = "AudioClip", [".mp3"] = "AudioClip",
			[".ogg"] = "AudioClip", [".aif"] = "AudioClip", [".aiff"] = "AudioClip", [".anim"] = "AnimationClip", [".shader"] = "Shader",
			[".fbx"] = "Mesh", [".obj"] = "Mesh", [".asset"] = "Mesh", [".ttf"] = "Font", [".otf"] = "Font", [".fontsettings"] = "Font",
		};

		internal static void ClearCache() { cache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			if (path == null) return null;
			if (type == null) type = typeof(Object);
			foreach (string file in Candidates(path))
			{
				Object o = FromFile(file, type);
				if (o != null) return o;
			}
			Type t = Concrete(type);
			if (IsArt(type)) return Cached("nofile:" + path + "|" + t.FullName, () => Blank(t, LastPart(path), null));
			if (typeof(Component).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly && !t.IsAbstract && t != typeof(Transform))
				return Holder("nofile:" + path, LastPart(path), t, null);
			return null;
		}

		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static Object[] LoadAll(string path, Type type)
		{
			if (type == null) type = typeof(Object);
			var files = new List<string>(Candidates(path ?? ""));
			string dir = Path.Combine(EngineHost.ResourcesPath, path ?? "");
			if (Directory.Exists(dir))
			{
				var inside = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
				inside.Sort(StringComparer.Ordinal);
				files.AddRange(inside);
			}
			var r = new List<Object>();
			foreach (string f in files)
			{
				if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
				Object o = FromFile(f, type);
				if (o != null && !r.Contains(o)) r.Add(o);
			}
			return r.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }
		public static void UnloadAsset(Object assetToUnload)
		{
			if (assetToUnload is GameObject || assetToUnload is Component) return;
			foreach (string k in new List<string>(cache.Keys)) if (cache[k] == (object)assetToUnload) cache.Remove(k);
		}

		// Files named <path> or <path>.<ext>: prefabs first, then text, then the rest.
		static List<string> Candidates(string path)
		{
			var r = new List<string>();
			string full = Path.Combine(EngineHost.ResourcesPath, path);
			string dir = Path.GetDirectoryName(full), baseName = Path.GetFileName(full);
			if (baseName.Length == 0 || !Directory.Exists(dir)) return r;
			foreach (string f in Directory.GetFiles(dir))
			{
				string n = Path.GetFileName(f);
				if (n.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
				if (string.Equals(n, baseName, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileNameWithoutExtension(n), baseName, StringComparison.OrdinalIgnoreCase)) r.Add(f);
			}
			r.Sort((a, b) => Rank(a).CompareTo(Rank(b)) != 0 ? Rank(a).CompareTo(Rank(b)) : string.CompareOrdinal(a, b));
			return r;
		}
		static int Rank(string f) { string e = Path.GetExtension(f).ToLowerInvariant(); return e == ".prefab" ? 0 : TextExt.Contains(e) ? 1 : 2; }

		static Object FromFile(string file, Type type)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			bool component = typeof(Component).IsAssignableFrom(type);
			if (ext == ".prefab")
			{
				if (type != typeof(Object) && type != typeof(GameObject) && !component) return null;
				var go = (GameObject)Cached(file, () => PrefabReader.Read(file, g => cache[file] = g));
				if (go == null || !component) return go;
				return go.GetComponent(type);
			}
			if (TextExt.Contains(ext) && (type == typeof(Object) || type == typeof(TextAsset)))
				return Cached(file, () => new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file)));
			if (type == typeof(TextAsset) || type == typeof(GameObject)) return null;
			// a placeholder file
			string content = File.ReadAllText(file).Trim();
			string named = content.StartsWith("{") ? null : content;
			Type t;
			if (component || IsArt(type)) t = Concrete(type);
			else if (type != typeof(Object)) return null;
			else
			{
				string tn = named;
				if (string.IsNullOrEmpty(tn) && content.StartsWith("{"))
					using (var d = JsonDocument.Parse(content)) tn = d.RootElement.TryGetProperty("type", out JsonElement te) ? te.GetString() : null;
				if (string.IsNullOrEmpty(tn)) ArtExt.TryGetValue(ext, out tn);
				t = (tn == null ? null : EngineHost.FindType(tn)) ?? typeof(Object);
			}
			string name = Path.GetFileNameWithoutExtension(file);
			if (!component) return Cached(file + "|" + t.FullName, () => Blank(t, name, content));
			return t.Assembly == typeof(Object).Assembly ? Holder(file, name, t, content) : null;
		}

		// An asset GameObject holding a blank engine component (a MeshFilter, an Animation...).
		static Component Holder(string key, string name, Type t, string content)
		{
			var holder = (GameObject)Cached(key + "|GameObject", () => new GameObject(name, false));
			Component c = holder.GetComponent(t);
			if (c != null) return c;
			c = (Component)Activator.CreateInstance(t, true);
			holder.AttachNew(c);
			if (content != null && content.StartsWith("{")) using (var d = JsonDocument.Parse(content)) PrefabReader.SetMembers(c, d.RootElement, null);
			c.AfterLoad();
			return c;
		}

		static Object Blank(Type t, string name, string content)
		{
			var o = (Object)Activator.CreateInstance(t, true);
			o.name = name;
			if (content != null && content.StartsWith("{"))
				using (var d = JsonDocument.Parse(content)) PrefabReader.SetMembers(o, d.RootElement, null);
			o.AfterLoad();
			return o;
		}

		static Object Cached(string key, Func<Object> make)
		{
			if (cache.TryGetValue(key, out Object o) && o != null) return o;
			try { o = make(); }
			catch (Exception e) { Debug.LogError("Resources: cannot load " + key + ": " + e.Message); o = null; cache.Remove(key); return null; }
			return cache[key] = o;
		}

		static bool IsArt(Type t)
		{
			return typeof(Object).IsAssignableFrom(t) && t != typeof(Object) && t != typeof(GameObject) && t != typeof(TextAsset)
				&& !typeof(Component).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly;
		}

		// An abstract type asked for (Texture) gives its first concrete engine subtype named after it (Texture2D).
		static Type Concrete(Type t)
		{
			if (!t.IsAbstract) return t;
			Type best = null;
			foreach (Type s in t.Assembly.GetTypes())
				if (!s.IsAbstract && t.IsAssignableFrom(s) && (best == null || s.Name.StartsWith(t.Name) && !best.Name.StartsWith(t.Name))) best = s;
			return best ?? t;
		}

		static string LastPart(string path) { int i = path.LastIndexOf('/'); return i < 0 ? path : path.Substring(i + 1); }
	}
}
