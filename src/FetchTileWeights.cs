/*
 * Loads tile weight tables from a text file and publishes them as public per-section dictionaries
 * for other code to read. At startup, Start builds an enum-name lookup and parses any cached
 * contents before the base service's Start runs. Parse splits the text into brace-named sections
 * and hands each section to handleLine. handleLine pulls *name* and [value] tokens from each line,
 * fills a weight or variable dictionary, and assigns both to the field pair named by the section.
 * If any exception occurs during parsing, the weights bundled in Resources are loaded instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FetchTileWeights : FetchService
{
   
   	/// <summary>
   	/// Holds the single surviving instance; Awake sets it, so GetInstance returns null until some
   	/// instance has woken.
   	/// </summary>
   	private static FetchTileWeights myInstance;
   
   
	/// <summary>
	/// Each numbered weights/variables pair is replaced as a whole when a section with that exact
	/// name, such as "0" or "250", is parsed. Entries whose name matches a TileType go into the
	/// weights dictionary, and all other names go into the variables dictionary.
	/// </summary>
	public Dictionary<TileType, int> weights0;
	public Dictionary<string, int> variables0;
	
	public Dictionary<TileType, int> weights250;
	public Dictionary<string, int> variables250;
	
	public Dictionary<TileType, int> weights500;
	public Dictionary<string, int> variables500;
	
	public Dictionary<TileType, int> weights750;
	public Dictionary<string, int> variables750;

	public Dictionary<TileType, int> weights1000;
	public Dictionary<string, int> variables1000;
	
	public Dictionary<TileType, int> weights1500;
	public Dictionary<string, int> variables1500;
	
	public Dictionary<TileType, int> weights2000;
	public Dictionary<string, int> variables2000;
	
	public Dictionary<TileType, int> weights2500;
	public Dictionary<string, int> variables2500;
	
	public Dictionary<TileType, int> weights3000;
	public Dictionary<string, int> variables3000;
	
	public Dictionary<TileType, int> weights4000;
	public Dictionary<string, int> variables4000;
	
	public Dictionary<TileType, int> weights5000;
	public Dictionary<string, int> variables5000;

    public Dictionary<TileType, int> weightsYard;
    public Dictionary<string, int> variablesYard;
	
	public Dictionary<TileType, int> weightsRoof;
	public Dictionary<string, int> variablesRoof;
	
	/// <summary>
	/// Maps each TileType name to its value; handleLine uses it to decide whether an entry is a
	/// tile weight or a variable.
	/// </summary>
	public Dictionary<string, TileType> typeNames;
	
	/// <summary>
	/// Key/value pairs from the "Header" section, swapped in only after every section has parsed
	/// without an exception.
	/// </summary>
	public Dictionary<string, string> weightHeader;


	public FetchTileWeights()
	{
	}
	
	public static FetchTileWeights GetInstance {
		get {
			return myInstance;
		}
	}
	
	protected override string BaseKeyString()
	{
		return "FetchTileWeights";
	}
	
	protected override string RemoteFile() {
		return "weights.txt";
	}
	
	protected override string ResourcesPath() {
		return "weights";
	}

	protected override string LocalCacheFile()
	{
		return "weights.txt";
	}

	/// <summary>
	/// Always false here, so downloads stay enabled and ReadCachedContents defers to the base cache
	/// rather than the bundled asset.
	/// </summary>
	private bool ForceDefaultWeights()
	{
		return false;
	}
	
	protected override bool DisableDownload()
	{
		return ForceDefaultWeights();
	}
	
	protected override string ReadCachedContents() {
		if (ForceDefaultWeights())
		{
			//Weights bundled with the app are used immediately on app launch.
			var textFile = Resources.Load(ResourcesPath(), typeof(TextAsset)) as TextAsset;
			return textFile.text;
		}

		return base.ReadCachedContents();
	}

	/// <summary>
	/// Keeps the first instance alive across scene loads and destroys any later copy, so the static
	/// instance always points at one object.
	/// </summary>
	protected override void Awake() {

		if (myInstance != null)
		{
			Destroy(gameObject);
			return;
		}

		myInstance = this;
		DontDestroyOnLoad(gameObject);
	}

	protected override void Start()
	{
		// Must be filled before Parse, because handleLine looks up every entry name in it.
		typeNames = new Dictionary<string, TileType>();
		foreach (TileType tileType in Enum.GetValues(typeof(TileType)))
		{
			typeNames.Add(tileType.ToString(), tileType);
		}

		weightHeader = new Dictionary<string, string>();
		
		var saved = ReadCachedContents();
		
		// A null cache skips parsing, leaving the weight fields unset until some later Parse call.
		if (saved != null)
		{
			Parse(saved);
		}
			
		base.Start();
	}

	//Reloads the weights bundled with the app
	public void ApplyDefaultWeights() {
		UtilScript.LogError( "Reverting to default weights, likely because cached or network weights are broken!");

		var textAsset = Resources.Load(ResourcesPath(), typeof(TextAsset)) as TextAsset;
		Parse(textAsset.text);
	}

	/// <summary>
	/// Finds the first "*name*=" marker and returns the rest of that line. For example,
	/// "*Version*=3\n" gives "3". The text is trimmed only when no newline follows, so a trailing
	/// "\r" is kept on CRLF text. Returns null when the marker is absent.
	/// </summary>
	private string getProperty(string contents, string name)
	{
		string searchfor = "*" + name + "*=";
		int propertyIndex = contents.IndexOf(searchfor);
		if (propertyIndex >= 0)
		{
			int start = propertyIndex + searchfor.Length;
			int end = contents.IndexOf("\n", start);
			if (end < 0)
			{
				return contents.Substring(start).Trim();
			}
			else
			{
				return contents.Substring(start, end - start);
			}
		}
		return null;
	}
	
	protected override void Parse(string contents) {
		// Cleared only after every section and the header swap succeed, so an exception anywhere
		// leads to the fallback below.
		bool error = true;
		try
		{
			Dictionary<string, string> templateHeader = new Dictionary<string, string>();
		
			// Section names sit inside braces, so names land at odd indices and each body at the
			// following index. For example, "{Header}x{0}y" splits into ["", "Header", "x", "0",
			// "y"]. An odd number of braces makes i+1 run past the end, which throws and is
			// handled by the fallback.
			String[] splittedText = contents.Split(new char[] {'{','}'});
					
			for (int i = 1; i < splittedText.Length; i += 2)
			{
				Dictionary<TileType, int> templateWeights = new Dictionary<TileType, int>();
				Dictionary<string, int> templateVariables = new Dictionary<string, int>();

				string sectionName = splittedText[i];
				string sectionBody = splittedText[i+1];

				handleLine(templateHeader, templateWeights, templateVariables, sectionName, sectionBody);
			}

			// Sections handled before a failure have already replaced their fields, but the header
			// is replaced only here, once all sections are done.
			weightHeader = templateHeader;
			error = false;

			if (VersionNo.GetInstance != null)
			{
				VersionNo.GetInstance.SetText();
			}

		}
		catch
		{
		}
		if (error)
		{
			UtilScript.LogError("Error while trying to apply weights");
			ApplyDefaultWeights();
		}
	}
	
	/// <summary>
	/// Reads one section's body. Text inside '*'...'*' or '['...']' becomes an entry, and '!' ends
	/// the line. Only lines with exactly two entries are kept. Every section gets its own new
	/// dictionaries, which replace the matching fields at the end. Dictionary.Add throws on a
	/// repeated name within a section, and Int32.Parse throws on a non-numeric value; both end up
	/// in Parse's fallback.
	/// </summary>
	private void handleLine(Dictionary<string, string> tmpHeader, Dictionary<TileType, int> weightDict, Dictionary<string, int> variableDict, string sectionName, string sectionBody)
	{
		// Declared outside the line loop, so a token left open at the end of a line continues on
		// the next line.
		string name = string.Empty;
		bool read = false;
		
		string[] lines = sectionBody.Split(new Char[] {'\n', '\r'});
		
		foreach (string line in lines)
		{
			char[] cs = line.ToCharArray();
		
			List<string> entries = new List<string>();
			for (int i = 0; i < line.Length; i++)
			{
				// An opener is honoured only when not already reading, so a '*' inside a token
				// acts as the closer below.
				if (cs[i] == '*' || cs[i] == '[')
				{
					if (!read)
					{
						read = true;
						name = string.Empty;
						continue;
					}
				}
				
				if (cs[i] == '*' || cs[i] == ']')
				{
					if (read)
					{
						read = false;
						entries.Add(name);
						name = string.Empty;
						continue;
					}
				}

                // Checked after the token markers but before appending, so a '!' cuts the line
                // even inside an open token.
                if( cs[ i ] == '!' ) {
                    //it's a space/comment! we don't want anything after this!
                    break;
                }
				
				if (read)
				{
					name += cs[i];
				}
			}
			// For example, "*Straight* [12] ! note" gives ["Straight", "12"]; if "Straight" is a
			// TileType, the weights get Straight → 12. Lines with one or three entries are
			// ignored.
			if (entries.Count == 2 && sectionName != "Header")
			{
				// Exclude marks "not a tile type", so the else branch stores the entry as a
				// variable.
				TileType tileType = TileType.Exclude;
				string stringName = string.Empty;
				if (typeNames.ContainsKey(entries[0]))
				{	//Named Tile Type
					tileType = typeNames[entries[0]];
				}
				else 	//String name, like "Center Left V2"
				{
					stringName = entries[0];
				}
		
				int amount = Int32.Parse(entries[1]);
				
				if (tileType != TileType.Exclude)
				{
					weightDict.Add(tileType, amount);
				}
				else
				{
					variableDict.Add(stringName, amount);
				}
			}
			else if (sectionName == "Header" && entries.Count == 2)
			{
				tmpHeader.Add(entries[0], entries[1]);
			}
		}
		
		// Any other section name, including "Header", assigns no fields, so its dictionaries are
		// dropped.
		if (sectionName == "0")
		{
			weights0 = weightDict;
			variables0 = variableDict;
		}
		else if (sectionName == "250")
		{
			weights250 = weightDict;
			variables250 = variableDict;
		}
		else if (sectionName == "500")
		{
			weights500 = weightDict;
			variables500 = variableDict;
		}
		else if (sectionName == "750")
		{
			weights750 = weightDict;
			variables750 = variableDict;
		}
		else if (sectionName == "1000")
		{
			weights1000 = weightDict;
			variables1000 = variableDict;
		}
		else if (sectionName == "1500")
		{
			weights1500 = weightDict;
			variables1500 = variableDict;
		}
		else if (sectionName == "2000")
		{
			weights2000 = weightDict;
			variables2000 = variableDict;
		}
		else if (sectionName == "2500")
		{
			weights2500 = weightDict;
			variables2500 = variableDict;
		}
		else if (sectionName == "3000")
		{
			weights3000 = weightDict;
			variables3000 = variableDict;
		}
		else if (sectionName == "4000")
		{
			weights4000 = weightDict;
			variables4000 = variableDict;
		}
		else if (sectionName == "5000")
		{
			weights5000 = weightDict;
			variables5000 = variableDict;
		}
		else if (sectionName == "Roof")
		{
			weightsRoof = weightDict;
			variablesRoof = variableDict;
		}
        else if (sectionName == "Yard")
        {
            weightsYard = weightDict;
            variablesYard = variableDict;
        }
	}
	
}
