/*
 * Keyed lookup of localized text and sound names, built from a JSON object that maps each key to
 * an object with optional "text" and "sound" strings. Entries whose value is not an object are
 * dropped, and JSON that does not parse to an object gives an empty table.
 */
using System.Collections.Generic;
using MiniJSON;

namespace Localization {
	public class Table
	{
		public const string JSON_TEXT_KEY = "text";
		public const string JSON_SOUND_KEY = "sound";

		public class Entry
		{
			public string Text;
			public string Sound;

			public Entry(string text, string sound)
			{
				Text = text;
				Sound = sound;
			}
						
			public Entry(Dictionary<string, object> jsonData)
			{
				object textObj;
				if (jsonData.TryGetValue(JSON_TEXT_KEY, out textObj))
				{
					// The "as string" cast leaves Text null when the value is a number or another
					// non-string, the same as when the field is absent.
					Text = textObj as string;
				}
				
				object soundObj;
				if (jsonData.TryGetValue(JSON_SOUND_KEY, out soundObj))
				{
					Sound = soundObj as string;
				}
			}
		}
		
		protected Dictionary<string, Entry> entries;
		
		public Table(string jsonString)
		{
			Dictionary<string, object> jsonData = Json.Deserialize(jsonString) as Dictionary<string, object>;
			entries = new Dictionary<string, Entry>();
			
			if (jsonData != null)
			{
				foreach (KeyValuePair<string, object> pair in jsonData)
				{
					Dictionary<string, object> entry = pair.Value as Dictionary<string, object>;
					if (entry != null)
					{
						entries[pair.Key] = new Entry(entry);
					}
				}
			}
		}
		
		public Dictionary<string, Entry> Entries
		{
			get { return entries; }
		}
		
		public List<string> GetAllKeys()
		{
			// Returns a sorted copy, so callers get a fixed order that does not depend on
			// dictionary enumeration.
			List<string> allKeys = new List<string>(entries.Keys);
			allKeys.Sort();
			return allKeys;
		}
		
		/// <summary>
		/// True only when the key exists and its Text is non-null; GetString returns null in both
		/// of those failing cases, so it cannot tell them apart.
		/// </summary>
		public bool HasString(string key)
		{
			Entry entry;
			if (entries.TryGetValue(key, out entry) && entry.Text != null)
			{
				return true;
			}

			return false;
		}
		
		public string GetString(string key)
		{
			Entry entry;
			if (entries.TryGetValue(key, out entry))
			{
				return entry.Text;
			}
			
			return null;
		}
		
		public bool HasSound(string key)
		{
			Entry entry;
			if (entries.TryGetValue(key, out entry) && entry.Sound != null)
			{
				return true;
			}

			return false;
		}
		
		public string GetSound(string key)
		{
			Entry entry;
			if (entries.TryGetValue(key, out entry))
			{
				return entry.Sound;
			}
			
			return null;
		}
	}
}
