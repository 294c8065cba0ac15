// Stand-in for UnityEngine's AssetBundle, AssetBundleRequest and AssetBundleCreateRequest. A bundle here is a zip
// whose entries are the assets, named by file name without extension: `.prefab` (the JSON of Resources' prefabs),
// images (.png/.jpg: a Texture2D of their size), sounds (.wav/.ogg/.mp3: an AudioClip), `.mat` (a Material), any
// other file a TextAsset. The first entry is the bundle's mainAsset; LoadAll(type) gives those of a type. Bytes
// that are not a zip make no bundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		readonly List<Object> assets = new List<Object>();
		bool unloaded;

		public Object mainAsset { get { return !unloaded && assets.Count > 0 ? assets[0] : null; } }

		// Prefabs answer for the components of the asked type in them.
		public Object[] LoadAll(Type type) { return Matching(type).ToArray(); }

		// unloadAllLoadedObjects: the assets made from the bundle are destroyed too.
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloaded) return;
			unloaded = true;
			if (unloadAllLoadedObjects) foreach (Object o in assets) EngineHost.DestroyNow(o);
		}

		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			var r = new AssetBundleCreateRequest { assetBundle = FromBytes(binary, "memory") };
			r.done = true;
			return r;
		}

		List<Object> Matching(Type type)
		{
			var r = new List<Object>();
			if (unloaded) return r;
			bool component = typeof(Component).IsAssignableFrom(type);
			foreach (Object o in assets)
			{
				if (o.IsDestroyed) continue;
				if (component && o is GameObject g) r.AddRange(g.GetComponentsInChildren(type, true));
				else if (type.IsInstanceOfType(o)) r.Add(o);
			}
			return r;
		}

		internal static AssetBundle FromBytes(byte[] data, string source)
		{
			if (data == null || data.Length < 4 || data[0] != 'P' || data[1] != 'K')
			{
				Debug.LogError("The asset bundle '" + source + "' can't be loaded because it is not a valid asset bundle.");
				return null;
			}
			string dir = Path.Combine(Path.GetTempPath(), "game-bundle-" + Guid.NewGuid().ToString("N"));
			var b = new AssetBundle();
			b.name = Path.GetFileNameWithoutExtension(source);
			try
			{
				using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
					foreach (ZipArchiveEntry e in zip.Entries)
					{
						if (e.FullName.EndsWith("/")) continue;
						string name = Path.GetFileNameWithoutExtension(e.Name), ext = Path.GetExtension(e.Name).ToLowerInvariant();
						byte[] bytes;
						using (var s = e.Open()) using (var m = new MemoryStream()) { s.CopyTo(m); bytes = m.ToArray(); }
						Object o;
						if (ext == ".prefab")
						{
							Directory.CreateDirectory(dir);
							string file = Path.Combine(dir, e.Name);
							File.WriteAllBytes(file, bytes);
							o = PrefabReader.Read(file, g => { });
						}
						else if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") o = Texture2D.FromBytes(bytes, name);
						else if (ext == ".wav" || ext == ".ogg" || ext == ".mp3") o = new AudioClip { name = name };
						else if (ext == ".mat") o = new Material { name = name };
						else o = new TextAsset(name, bytes);
						if (o != null) b.assets.Add(o);
					}
			}
			catch (Exception e)
			{
				Debug.LogError("The asset bundle '" + source + "' can't be loaded: " + e.Message);
				return null;
			}
			finally { if (Directory.Exists(dir)) Directory.Delete(dir, true); }
			return b;
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}
}
