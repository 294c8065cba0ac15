/*
 * Keeps a single persistent localization fetcher whose Parse override unpacks a text bundle with
 * SimpleTar, deletes the .txt files in the translator's download folder, writes each bundled file
 * there and then reloads the translator. Files whose names resolve outside that folder are
 * skipped.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class FetchLocalizations : FetchService
{
	private static FetchLocalizations myInstance;
    
	protected override string BaseKeyString() { return "FetchLocalizations"; }
	protected override string RemoteFile() { return "Localizations.txt"; }
	
    protected override void Awake()
    {
		// A second instance destroys itself and returns before base.Awake, so only the first one
		// survives scene changes.
		if (myInstance != null)
		{
			Destroy(gameObject);
			return;
		}

		myInstance = this;
		DontDestroyOnLoad(gameObject);
		
		base.Awake();
	}
	
	protected override void Parse(string contents)
	{
		SimpleTar tar = new SimpleTar(contents);
		
		List<string> fileNames = tar.GetFileNames();
		// An empty bundle returns here, so the files already downloaded are not deleted.
		if (fileNames.Count == 0)
		{
			return;
		}
		
		Directory.CreateDirectory(Localization.Translator.DownloadedPath());
		string[] filesToDelete = Directory.GetFiles(Localization.Translator.DownloadedPath(), "*.txt");
		for (int i = 0; i<filesToDelete.Length; i++)
		{
			File.Delete(filesToDelete[i]);
		}
		
		foreach (string fileName in fileNames)
		{
			string filePath = Localization.Translator.DownloadedPath()+fileName;
			if (!IsInsideFolder(Localization.Translator.DownloadedPath(), filePath))
			{
				continue;
			}
			WriteFile(filePath, tar.GetFile(fileName));
		}
		
		Localization.Translator.Instance.Reload();
	}
	
	private static bool IsInsideFolder(string folder, string path)
	{
		string folderPath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
		if (!folderPath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !folderPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
		{
			folderPath += Path.DirectorySeparatorChar;
		}
		string fullPath = Path.GetFullPath(path);
		// The trailing separator added above keeps a sibling folder such as "texts2" from matching
		// "texts", and the length test rejects the folder path itself.
		return fullPath.Length > folderPath.Length && fullPath.StartsWith(folderPath, System.StringComparison.Ordinal);
	}
	
	private void WriteFile(string path, string contents)
	{
		using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
		{
			using (StreamWriter clearStreamWriter = new StreamWriter(fs))
			{
				clearStreamWriter.Write(contents);
			}
		}
	}
}
