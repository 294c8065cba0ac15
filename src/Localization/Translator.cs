/*
 * Looks up translated strings by key in per-language tables. Bundled text assets under
 * Resources/Localizations and downloaded .txt files are parsed into Tables grouped by file name,
 * with downloaded ones searched first, and lookups try the device language before English. Reload
 * rebuilds everything and then raises DataReloaded.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

namespace Localization {
	
public class Translator {
	private const string DEFAULT_LANGUAGE = "English";
	
	private static Translator instance;
	public static Translator Instance {
		get {
			if(instance == null) {
				instance = new Translator();
			}
			
			return instance;
		}
	}
	
	/// <summary>
	/// Starts as an empty delegate so Reload can invoke it with no subscribers.
	/// </summary>
	public static Action DataReloaded = delegate { };
	private Dictionary<string, List<Table>> languages;
	
	private enum TablePriority {
		High,
		Low
	}
	
	private Translator() {
		Reload();
	}
	
	public static string DownloadedPath() {
		return Application.persistentDataPath + "/Localizations/Localizations/";
	}
	
	public void Reload() {
		languages = new Dictionary<string, List<Table>>();
		LoadDefaults();
		
		// If the download folder is missing, GetFiles throws and only the bundled tables remain.
		try {
			LoadDownloaded();
		} catch {}
		DataReloaded();
	}
	
	private void LoadDefaults() {		
		var defaultResources = Resources.LoadAll("Localizations", typeof(TextAsset));
		
		foreach(var resource in defaultResources) {
			var textAsset = (TextAsset)resource;
			try {
				var newTable = new Table(textAsset.text);				
				AddTable(textAsset.name, newTable, TablePriority.Low);
			} catch(Exception e) {
				UtilScript.LogError("** Error loading bundled localization: " + e.ToString());
			}
		}
	}
	
	private void LoadDownloaded() {
		var dataPath = DownloadedPath();
		var downloadedConfigs = Directory.GetFiles(dataPath, "*.txt");
		
		foreach(var localeConfigPath in downloadedConfigs) {
			// The last segment is taken as the language, so a path ending in French.txt is filed
			// under French.
			var localeFullPathList = localeConfigPath.Split('/', '\\');
			var localeFileName = localeFullPathList[localeFullPathList.Length-1];
			var localeFileNameWithoutExt = localeFileName.Replace(".txt", string.Empty);
			
			try {				
				string rawConfig;
				using(var readFile = new FileStream(
						localeConfigPath, FileMode.OpenOrCreate, FileAccess.Read)) {
					using(var textReader = new StreamReader(readFile)) {
						rawConfig = textReader.ReadToEnd();
					}
				}
				
				AddTable(localeFileNameWithoutExt, new Table(rawConfig), TablePriority.High);
			} catch(Exception e) {
				UtilScript.Log("Error loading downloaded localization: " + e.ToString());
			}
		}
	}
	
	private void AddTable(string language, Table table, TablePriority priority) {
		List<Table> availableTables;
		if(!languages.TryGetValue(language, out availableTables)) {
			availableTables = new List<Table>(1);
			languages[language] = availableTables;
		}
		
		// Downloaded tables go to the front and bundled ones to the back; among several downloaded
		// tables for one language, the one added last is searched first.
		if(priority == TablePriority.High) {
			availableTables.Insert(0, table);
		} else {
			availableTables.Add(table);
		}
	}
	
	/// <summary>
	/// Throws wherever TryGetString would return false.
	/// </summary>
	public string GetString(string name) {
		string str;
		if(!TryGetString(name, out str)) {
			throw new Exception("Translation string not found!!");
		}
		
		return str;
	}
	
	public bool TryGetString(string name, out string str) {
		// The enum name of the system language must match a table name, e.g. SystemLanguage.German
		// looks in German, then falls back to English.
		var currentSystemLanguage = Application.systemLanguage.ToString("G");
		
		if(TryGetString(name, currentSystemLanguage, out str)) {
			return true;
		}
		
		return TryGetString(name, DEFAULT_LANGUAGE, out str);
	}
	
	public bool TryGetString(string name, string language, out string str) {
		str = null;
		
		List<Table> availableTables;
		if(!languages.TryGetValue(language, out availableTables)) {
			return false;
		}
		
		// The first table holding the key wins, even if a later table holds it too.
		foreach(var translationTable in availableTables) {
			if(translationTable.HasString(name)) {
				str = translationTable.GetString(name);
				return true;
			}
		}
		
		return false;
	}	
}

}
