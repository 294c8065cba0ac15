/*
 * Keeps a local content folder in step with a remote index. CheckForNewContent downloads index.txt
 * into a temp folder, and OnIndexDownloaded parses it against the saved local index.
 * BuildDownloadList then picks the entries whose version is newer. FetchItems downloads them one
 * by one through the shared DownloadService, and OnItemDownloaded checks each file's SHA-1 before
 * moving it into the content folder and recording it in currentItems. Handlers on downloadService
 * are added for the index phase and removed before the item handlers are added, so the two phases
 * never receive each other's callbacks. Callers learn the outcome only through the four events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class ContentDownloader : IDisposable {
	
	public delegate void DownloadingHandler(float progress);
	public delegate void FailedHandler(string error);
	public delegate void NewContentHandler();
	public delegate void NoNewContentHandler();

	public event DownloadingHandler Downloading;
	public event NewContentHandler NewContent;
	public event NoNewContentHandler NoNewContent;
	public event FailedHandler Failed;

	/// <summary>
	/// One index line: a file name that may contain spaces, a hex SHA-1 hash or "-" for a removed
	/// file, and an integer version.
	/// </summary>
	private class ContentItem {
		public string fileName;
		public string hash;
		public int version;
	}
	
	private const string baseURL = "https://s3.amazonaws.com/";
	private const string contentDirName = "Content";
	private const string tempDirName = "ContentTmp";
	private const string indexFileName = "index.txt";
	
	private string bucket;
	private DownloadService downloadService;
	private Dictionary<string, ContentItem> currentItems;
	/// <summary>
	/// The item being downloaded right now; the DownloadService callbacks only pass a path, so they
	/// read the hash and name from here.
	/// </summary>
	private ContentItem currentFetch;
	
	public ContentDownloader(GameObject go, string bucket) {
		this.bucket = bucket;
		// destroyWhenFinished is false because this one component is reused for the index and for
		// every item download; Dispose destroys it.
		this.downloadService = (DownloadService) go.AddComponent("DownloadService");
		this.downloadService.destroyWhenFinished = false;
	}
	
	public void CheckForNewContent() {
		// The temp folder must exist before the index download, because the index is written into
		// it.
		string tempDir = Application.persistentDataPath + "/" + tempDirName;
		if(!Directory.Exists(tempDir)) {
			Directory.CreateDirectory(tempDir);
		}
		string indexURL = GetItemURL(indexFileName);
		if(indexURL != null) {
			// These handlers belong to the index phase only; whichever of the two callbacks fires
			// removes both.
			downloadService.Failed += new FLU.Service.FailedHandler(OnIndexDownloadFailed);
			downloadService.Downloaded += new DownloadService.DownloadedHandler(OnIndexDownloaded);
			downloadService.download(indexURL, tempDir + "/" + indexFileName);
		} else {
			UtilScript.Log("Platform " + Application.platform.ToString() + " not supported for content downloading");
			OnNoNewContent();
		}
	}

	/// <summary>
	/// With the saved index gone, the next check starts from an empty current set, so every remote
	/// entry is downloaded again.
	/// </summary>
	public void Reset() {
		string idx = Application.persistentDataPath + "/" + indexFileName;
		if(File.Exists(idx)) {
			File.Delete(idx);
		}
		string dlcPath = GetContentPath();
		if(Directory.Exists(dlcPath)) {
			Directory.Delete(dlcPath, true);
		}
	}
	
	public static string GetContentPath() {
		return Application.persistentDataPath	 + "/" + contentDirName;
	}
	
	public void Dispose() {
		UnityEngine.Object.Destroy(downloadService);
		downloadService = null;
	}
	
	/// <summary>
	/// Each path segment is escaped separately so the '/' separators survive; e.g.
	/// "sprites/hero.png" on Android gives baseURL + bucket + "/Android/" + app version +
	/// "/sprites/hero.png".
	/// </summary>
	private string GetItemURL(string fileName) {
		string[] paths = fileName.Split('/');
		string url = baseURL + bucket + "/" + GetPlatformName() + "/" + FLU.Platform.getAppVersion();
		for(int i = 0; i < paths.Length; i++) {
			url += "/" + WWW.EscapeURL(paths[i]);
		}
		UtilScript.Log("DLC url: " + url);
		return url;
	}
	
	/// <summary>
	/// Both editors share the "Editor" folder, and every platform not listed falls back to
	/// "Standalone".
	/// </summary>
	public static string GetPlatformName() {
		switch(Application.platform) {
		case RuntimePlatform.Android:
			return "Android";
		case RuntimePlatform.IPhonePlayer:
			return "iOS";
		case RuntimePlatform.OSXEditor:
		case RuntimePlatform.WindowsEditor: 
			return "Editor";
		default:
			return "Standalone";
		}
	}
	
	private void OnIndexDownloadFailed(string error) {
		UtilScript.Log("Index download failed: " + error);
		downloadService.Failed -= new FLU.Service.FailedHandler(OnIndexDownloadFailed);
		downloadService.Downloaded -= new DownloadService.DownloadedHandler(OnIndexDownloaded);
		OnFailed(error);
	}
	
	/// <summary>
	/// A null result means the remote index is malformed, so the method fails before it touches
	/// local state or currentItems.
	/// </summary>
	private void OnIndexDownloaded(string path) {
		downloadService.Failed -= new FLU.Service.FailedHandler(OnIndexDownloadFailed);
		downloadService.Downloaded -= new DownloadService.DownloadedHandler(OnIndexDownloaded);

		Dictionary<string, ContentItem> newItems = LoadItems(path);
		if(newItems == null) {
			OnFailed("Invalid content index");
			return;
		}
		string currentIdx = Application.persistentDataPath + "/" + indexFileName;
		// With no saved index (first run or after Reset), every remote entry counts as new.
		if(File.Exists(currentIdx)) {
			currentItems = LoadItems(currentIdx);
		} else {
			currentItems = new Dictionary<string, ContentItem>();
		}
		List<ContentItem> downloadList = BuildDownloadList(newItems);
		if(downloadList.Count > 0) {
			// The coroutine runs on the DownloadService component, because this class is not a
			// MonoBehaviour.
			downloadService.StartCoroutine(FetchItems(downloadList));
		} else {
			OnNoNewContent();
		}
	}

	/// <summary>
	/// The last token is the version and the one before it is the hash; any tokens in front are
	/// joined with single spaces into the name. E.g. "My File.png ab12 3" gives name "My File.png",
	/// hash "ab12", version 3. A line with fewer than three tokens, or a version that isn't an
	/// integer, rejects the whole index with null. A duplicate name makes Dictionary.Add throw.
	/// </summary>
	private static Dictionary<string, ContentItem> LoadItems(string path) {
		UtilScript.Log("Loading index from " + path);
		Dictionary<string, ContentItem> items = new Dictionary<string, ContentItem>();
		StreamReader reader = new StreamReader(path);
		string line;
		while((line = reader.ReadLine()) != null) {
			line = line.Trim();
			if(line.Length == 0) {
				continue;
			}
			string[] tokens = line.Split(null);
			if(tokens.Length < 3) {
				reader.Close();
				return null;
			} else {
				ContentItem item = new ContentItem();
				item.fileName = tokens[0];
				for(int i = 1; i < tokens.Length - 2; i++) {
					item.fileName += " " + tokens[i];
				}
				item.hash = tokens[tokens.Length - 2];
				try {
					item.version = Convert.ToInt32(tokens[tokens.Length - 1]);
				} catch (FormatException) {
					reader.Close();
					return null;
				}
				items.Add(item.fileName, item);
			}
		}
		reader.Close();
		return items;
	}
	
	/// <summary>
	/// An entry is chosen only when it is absent locally or its version is strictly higher; an
	/// equal or lower version is ignored.
	/// </summary>
	private List<ContentItem> BuildDownloadList(Dictionary<string, ContentItem> newItems) {
		List<ContentItem> downloadList = new List<ContentItem>();
		foreach(KeyValuePair<string, ContentItem> kvp in newItems) {
			ContentItem newItem = kvp.Value;
			ContentItem currentItem;
			bool present = currentItems.TryGetValue(newItem.fileName, out currentItem);
			bool newVersion = !present || currentItem.version < newItem.version;
			if(newVersion) {
				// The name is later joined to both the content folder and the temp folder, so it
				// must stay inside each of them.
				if(!IsInsideFolder(GetContentPath(), newItem.fileName)
					|| !IsInsideFolder(Application.persistentDataPath + "/" + tempDirName, newItem.fileName)) {
					UtilScript.Log("Skipping invalid content file name " + newItem.fileName);
					continue;
				}
				// A "-" hash marks a removal: the local file is deleted and nothing is downloaded.
				if(newItem.hash.Equals("-")) {
					UtilScript.Log(newItem.fileName + " was deleted");
					string file = GetContentPath() + "/" + newItem.fileName;
					if(File.Exists(file)) {
						File.Delete(file);
					}
					continue;
				}
				
				UtilScript.Log("Found new version (" + newItem.version + ") of " + newItem.fileName);
				downloadList.Add(newItem);
			}
		}
		return downloadList;
	}
	
	/// <summary>
	/// GetFullPath resolves "..", so for base "/data/Content" the name "../x" becomes "/data/x" and
	/// fails the prefix test. The separator added to basePath stops a sibling such as
	/// "/data/ContentX" from matching.
	/// </summary>
	private static bool IsInsideFolder(string baseDir, string fileName) {
		string basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
		return fullPath.StartsWith(basePath, StringComparison.Ordinal);
	}
	
	/// <summary>
	/// Downloads run one at a time, and each is polled every frame. Progress is (finished files +
	/// progress of the current file) / count; e.g. 2 of 4 done with the third at 0.5 gives 2.5/4 =
	/// 0.625. Afterwards the temp folder is deleted and the index is rewritten from currentItems,
	/// which holds only files that passed the hash check.
	/// </summary>
	private IEnumerator FetchItems(List<ContentItem> list) {
		int count = list.Count;
		int current = 0;
		UtilScript.Log("Downloading " + count + " content files");
		downloadService.Failed += new FLU.Service.FailedHandler(OnItemDownloadFailed);
		downloadService.Downloaded += new DownloadService.DownloadedHandler(OnItemDownloaded);
		Downloading(0);
		foreach(ContentItem newItem in list) {
			// Set before the download starts so that the callbacks know which item they belong to.
			currentFetch = newItem;
			// The temp path mirrors any subfolders in the name, so the directory has to exist
			// before the download writes there.
			string path = Application.persistentDataPath + "/" + tempDirName + "/" + newItem.fileName;
			string dir = Path.GetDirectoryName(path);
			if(!Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			}
			downloadService.download(GetItemURL(newItem.fileName), path);
			while(downloadService.IsRunning()) {
				Downloading((current + downloadService.progress) / count);
				yield return 0;
			}
			current++;
		}
		Downloading(1);
		downloadService.Failed -= new FLU.Service.FailedHandler(OnItemDownloadFailed);
		downloadService.Downloaded -= new DownloadService.DownloadedHandler(OnItemDownloaded);
		Directory.Delete(Application.persistentDataPath + "/" + tempDirName, true);
		writeIndex();
		OnNewContent();
	}
	
	private void OnItemDownloadFailed(string error) {
		UtilScript.Log(currentFetch.fileName + " download failed: " + error);
		currentFetch = null;
	}
	
	/// <summary>
	/// ToHexString produces lowercase hex and Equals is case-sensitive, so the index hashes must be
	/// lowercase for a match. On a mismatch the file stays in the temp folder, which FetchItems
	/// deletes later, and currentItems is left unchanged, so the next check tries that item again.
	/// </summary>
	private void OnItemDownloaded(string path) {
		string hash = ComputeHash(path);
		if(hash.Equals(currentFetch.hash)) {
			string destPath = GetContentPath() + "/" + currentFetch.fileName;
			string dir = Path.GetDirectoryName(destPath);
			if(!Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			}

			// File.Move refuses to overwrite an existing file, so the older copy is deleted first.
			if(File.Exists(destPath)) {
				File.Delete(destPath);
			}
			File.Move(path, destPath);
			
			// update in-memory index
			currentItems[currentFetch.fileName] = currentFetch;
			UtilScript.Log(currentFetch.fileName + " downloaded successfully");
		} else {
			UtilScript.Log("Hash mismatch for " + currentFetch.fileName + ", file hash is " + hash + ", should be " + currentFetch.hash);
		}
	}
	
	/// <summary>
	/// Hashes the whole file as a stream with SHA-1.
	/// </summary>
	private string ComputeHash(string path) {
		SHA1 sha1 = new SHA1Managed();
		FileStream file = new FileStream(path, FileMode.Open);
		byte[] hash = sha1.ComputeHash(file);
		file.Close();
		return ToHexString(hash);
	}

	/// <summary>
	/// Two lowercase hex digits per byte, so a 20-byte SHA-1 becomes 40 characters.
	/// </summary>
	private string ToHexString(byte[] data) {
		StringBuilder builder = new StringBuilder(data.Length * 2);
		for(int i = 0; i < data.Length; i++) {
			builder.AppendFormat("{0:x2}", data[i]);
		}
		return builder.ToString();
	}

	/// <summary>
	/// Writes the same "name hash version" format that LoadItems reads; names with spaces come back
	/// intact because LoadItems takes the last two tokens as hash and version.
	/// </summary>
	private void writeIndex() {
		StreamWriter writer = new StreamWriter(Application.persistentDataPath + "/" + indexFileName);
		foreach(KeyValuePair<string, ContentItem> kvp in currentItems) {
			writer.WriteLine(kvp.Value.fileName + " " + kvp.Value.hash + " " + kvp.Value.version.ToString());
		}
		writer.Close();		
	}

	/// <summary>
	/// Each event is raised only when it has subscribers.
	/// </summary>
	private void OnNewContent() {
		UtilScript.Log("New content downloaded!");
		if(NewContent != null) {
			NewContent();
		}
	}
	
	private void OnNoNewContent() {
		UtilScript.Log("No new content available");
		if(NoNewContent != null) {
			NoNewContent();
		}
	}
	
	private void OnFailed(string error) {
		UtilScript.Log("Content downloading failed: " + error);
		if(Failed != null) {
			Failed(error);
		}
	}
}
