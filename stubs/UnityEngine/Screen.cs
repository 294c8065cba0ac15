// Stand-in for UnityEngine's Screen and SystemInfo: a screen size the host sets (EngineHost.SetScreen; a 640x960 portrait phone by default)
// and a device that says it is the stand-in host (memory size from this process), with an id made once and kept under Application.persistentDataPath.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; internal set; } = 640;
		public static int height { get; internal set; } = 960;
	}

	public static class SystemInfo
	{
		static string id, idPath;

		public static string deviceUniqueIdentifier
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "DeviceId.txt");
				if (id != null && idPath == path) return id;
				idPath = path;
				id = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
				if (id.Length == 0)
				{
					id = Guid.NewGuid().ToString("N");
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					File.WriteAllText(path, id);
				}
				return id;
			}
		}

		public static string deviceModel { get { return "Stand-in host"; } }
		public static string operatingSystem { get { return "Stand-in host on " + Environment.OSVersion; } }
		// Megabytes of memory this process may use.
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }

		internal static void Forget() { id = null; }
	}
}
