using System.Collections.Generic;
using MiniJSON;

namespace Localization {
	public class MutableTable : Table
	{
		public MutableTable(string jsonString) : base(jsonString) {}
		
		/// <summary>
		/// Entries become {"key":{"text":..,"sound":..}}; null fields are left out, so they read
		/// back as null.
		/// </summary>
		public string ToJSON()
		{
			Dictionary<string, Dictionary<string, string>> dict = new Dictionary<string, Dictionary<string, string>>();
			foreach (KeyValuePair<string, Entry> pair in entries)
			{
				Dictionary<string, string> entryDict = new Dictionary<string, string>();
				Entry currEntry = pair.Value;
				if (currEntry.Text != null)
				{
					entryDict[JSON_TEXT_KEY] = currEntry.Text;
				}
				if (currEntry.Sound != null)
				{
					entryDict[JSON_SOUND_KEY] = currEntry.Sound;
				}
				dict[pair.Key] = entryDict;
			}
			return Json.Serialize(dict);
		}
		
		/// <summary>
		/// Adds new table entry or overwrites existing entry of the same key.
		/// </summary>
		public void AddOrUpdate(string key, string text, string sound)
		{
			Entry entry = new Entry(text, sound);
			entries[key] = entry;
		}
		
		/// <summary>
		/// Remove any entry of the same key.
		/// </summary>
		public void Remove(string key)
		{
			entries.Remove(key);
		}
		
		
		/// <summary>
		/// Add entries from the given table if they don't exist, and remove any entries that don't exist in that table.
		/// </summary>
		public void ImportOtherTable(MutableTable table)
		{
			// Add keys that we don't have.
			foreach (KeyValuePair<string, Entry> pair in table.Entries)
			{
				if (!entries.ContainsKey(pair.Key))
				{
					AddOrUpdate(pair.Key, pair.Value.Text, pair.Value.Sound);
				}
			}
			
			// Remove entries that aren't in the other table.
			List<string> removeKeys = new List<string>();
			foreach (KeyValuePair<string, Entry> pair in entries)
			{
				if (!table.Entries.ContainsKey(pair.Key))
				{
					removeKeys.Add(pair.Key);
				}
			}
			foreach (string key in removeKeys)
			{
				Remove(key);
			}
		}
	}
}
