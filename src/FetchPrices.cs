/*
 * Loads the store's price and tuning data from a JSON file and publishes it through static
 * members. The overrides name the key, remote file, cache file and resources path used by the
 * FetchService base, and Parse turns the contents into a product table keyed by product name, a
 * list of sections flagged for sale, resurrect cost settings and per-mode GameModeDetails. Parse
 * rebuilds the product and sale collections on each call, so readers see only the last parsed
 * file. The Awake override keeps the first instance as the singleton that GetInstance returns.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;

public class FetchPrices : FetchService
{
	/// <summary>
	/// Holds one game mode's tuning values. ParseGameMode fills every field, using 1 for a missing
	/// integer and -1 for a missing float.
	/// </summary>
	public class GameModeDetails
	{
		public int startDistance;
		public float multiplier;
		public float startSpeed;
		public float speedIncrease;
		public float speedMax;
		public float stumbleReduction;
		public float stumbleRecovery;
		public int yardMin;
		public int yardMax;
		public int roofMin;
		public int roofMax;
		public int carMin;
		public int carMax;
		public int trenchMin;
		public int trenchMax;
		
		public GameModeDetails( int distanceArg, float multiplierArg, float startSpeedArg, float speedIncreaseArg, float speedMaxArg, float stumbleReductionArg,
							    float stumbleRecoveryArg, int yardMinArg, int yardMaxArg, int roofMinArg, int roofMaxArg , int carMinArg, int carMaxArg, int trenchMinArg , int trenchMaxArg)
		{
			startDistance = distanceArg;
			multiplier = multiplierArg;
			startSpeed = startSpeedArg;
			speedIncrease = speedIncreaseArg;
			speedMax = speedMaxArg;
			stumbleReduction = stumbleReductionArg;
			stumbleRecovery = stumbleRecoveryArg;
			yardMin = yardMinArg;
			yardMax = yardMaxArg;
			roofMin = roofMinArg;
			roofMax = roofMaxArg;
			carMin = carMinArg;
			carMax = carMaxArg;
			trenchMin = trenchMinArg;
			trenchMax = trenchMaxArg;
		}
	}
	/// <summary>
	/// Filled by Parse from the GameModes section. It is cleared only when that section is present,
	/// so a file without it leaves the earlier entries in place.
	/// </summary>
	public static Dictionary<GameModeItem.GameMode, GameModeDetails> gameModeDetails = new Dictionary<GameModeItem.GameMode, GameModeDetails>();
	
	/// <summary>
	/// One store entry. Leveled products (those with a regPriceArray) fill the level arrays,
	/// defaultAmount and maxDescription. Other products fill regPrice, currency, salePrice, the
	/// descriptions and totalAmount.
	/// </summary>
	public class CloudProduct
	{
		public string productName;
		public string priceString;
		public int regPrice;
		public InventoryManager.ComsumableType currency;
		public int salePrice;
		public bool isSaleActive;
		public bool isFeatured;
		public int totalAmount = 1; //default amount of item to be added when purchased

		public float[] levelAmounts;
		public float defaultAmount;
		public int[] levelPrices;
		public InventoryManager.ComsumableType[] levelCurrencies;
		public int[] levelSalePrices;

		public string[] levelDescriptions;
		public string maxDescription;
		public string lockedDescription;
		public string description;
		public string saleDesc;
		public bool   saleActive;
		public string appleProdId;
		public string googleProdId;

		/// <summary>
		/// Also defaults to true when parsing finds no isVisible key.
		/// </summary>
		public bool isVisible = true;
		
		public int gems;
		public int bucks;
		
		public string[] awardKey;
		public int[]   awardCount;
	}

	private static FetchPrices myInstance;

	public static FetchPrices GetInstance
	{
		get
		{
			return myInstance;
		}
	}

	/// <summary>
	/// Replaced with a new dictionary at the start of every Parse, before the JSON is checked. It
	/// stays null until the first Parse.
	/// </summary>
	private static Dictionary<string, CloudProduct> prodNameToPrice;
	public static Dictionary<string, CloudProduct> GetProdNameToPrice
	{
		get
		{
			return prodNameToPrice;
		}
	}

	private static List<string> sectionsWithSales;
	private static bool anySales = false;
	public static bool AnySales
	{
		get { return anySales; }
	}

	/// <summary>
	/// Returns false before any Parse has run. After that it is true only for section keys whose
	/// SaleIcons value was 1.
	/// </summary>
	public static bool SectionHasSale(string name)
	{
		if(sectionsWithSales == null)
		{
			return false;
		}
		return sectionsWithSales.Contains(name);
	}

	protected override string BaseKeyString()
	{
		return "FetchPrices";
	}


	protected override string RemoteFile()
	{
		return "prices.txt";
	}

	protected override string LocalCacheFile()
	{
		return "prices.txt";
	}

	protected override string ResourcesPath()
	{
		return "prices";
	}
	
	/// <summary>
	/// Editor defaults. A Resurrects section overwrites all four, using 1 or -1.0 for keys it lacks
	/// rather than these values.
	/// </summary>
	public int resurrectMaxCost = 500;
	public float resurrectInitDist = 250.0f;
	public float resurrectInGameCost = 10.0f;
	public float resurrectMultiplier = 0.5f;

	/// <summary>
	/// A second instance destroys its GameObject and returns before base.Awake. Only the first
	/// instance runs the base setup and survives scene loads.
	/// </summary>
	protected override void Awake()
	{
		// Crappy and brute-force but as long as it's used as a singleton it should prevent the multiinstance issue.
		if (myInstance != null)
		{
			Destroy(gameObject);
			return;
		}

		myInstance = this;
		DontDestroyOnLoad(gameObject);

		base.Awake();
	}
	
	/// <summary>
	/// Finds the first "*name*=" marker and returns the text after it up to the next newline. For
	/// example, "*price*=50\n*x*=1" with name "price" gives "50". Only the last-line case is
	/// trimmed, so a carriage return before the newline stays in the value.
	/// </summary>
	private string getProperty(string contents, string name)
	{
		string propertyString = "*" + name + "*=";   // '*' formatting corresponds to the cloud settings file it's looking to parse
		int startIndx = contents.IndexOf(propertyString);

		if (startIndx >= 0)
		{
			int valueStart = startIndx + propertyString.Length;

			int valueEnd = contents.IndexOf( "\n", valueStart );

			if (valueEnd < 0) // the end of the file
				return contents.Substring(valueStart).Trim();
			else // return a single line
				return contents.Substring(valueStart, valueEnd - valueStart);
		}
		else // file is malformed
			return null;
	}

	/// <summary>
	/// Any exception in the steps below is caught and logged, and whatever was added before it
	/// stays in place.
	/// </summary>
	protected override void Parse(string contents)
	{
		try
		{
			prodNameToPrice = new Dictionary<string, CloudProduct>();
			sectionsWithSales = new List<string>();

			Dictionary<string, object> dict = Json.Deserialize(contents) as Dictionary<string, object>;

			// Content that is not a JSON object ends parsing here. The product and sale
			// collections are left empty, while resurrect and game mode values keep their earlier
			// contents.
			if(dict == null)
			{
				UtilScript.LogError("Possible error parsing cloud prices file");
				return;
			}

			// Sale Sections

			if(dict.ContainsKey("SaleIcons"))
			{
				Dictionary<string, object> salesDict = dict["SaleIcons"] as Dictionary<string, object>; 
				// Keys are copied out first. The loop then marks a section for sale only when its
				// value converts to exactly 1.
				string[] keys = new string[salesDict.Keys.Count];
				salesDict.Keys.CopyTo(keys, 0);
				foreach(string jsonKey in keys)
				{
					object cur_val = salesDict[jsonKey];

					if(System.Convert.ToInt32(cur_val) == 1)
					{
						sectionsWithSales.Add(jsonKey);
					}
				}
			}

			// All three sections feed one dictionary. A product name repeated across them makes
			// Add throw, which stops parsing of everything after it.
			if(dict.ContainsKey("SoftProducts"))
			{
				ParseAndAddProduct("SoftProducts",dict);
			}

			if(dict.ContainsKey("HardProducts"))
			{
				ParseAndAddProduct("HardProducts",dict);
			}

			if(dict.ContainsKey("Bundles"))
			{
				ParseAndAddProduct("Bundles",dict);
			}

			if(dict.ContainsKey("Resurrects"))
			{
				Dictionary<string, object> resurrectDict = dict["Resurrects"] as Dictionary<string,object>;
				resurrectMaxCost = ParseJsonInt(resurrectDict, "maxCost", 1);
				resurrectMultiplier = ParseJsonFloat(resurrectDict, "multiplier", -1.0f);
				resurrectInitDist = ParseJsonFloat(resurrectDict, "initialDistance", -1.0f);
				resurrectInGameCost = ParseJsonFloat(resurrectDict, "inGameCost", -1.0f);
			}
		
			if(dict.ContainsKey("GameModes"))
			{
				// Cleared first because ParseGameMode uses Add, which would throw on a mode
				// already present from an earlier Parse.
				gameModeDetails.Clear();
				Dictionary<string, object> gameModesDict = dict["GameModes"] as Dictionary<string,object>;
				// Each mode is looked up by its enum name, and modes missing from the file get no
				// entry.
				ParseGameMode(gameModesDict, GameModeItem.GameMode.Experienced);
				ParseGameMode(gameModesDict, GameModeItem.GameMode.Normal);
				ParseGameMode(gameModesDict, GameModeItem.GameMode.Hard);
				ParseGameMode(gameModesDict, GameModeItem.GameMode.Insane);
			}

		}
		catch
		{
			UtilScript.LogError("Error occured while parsing price file");
		}
	}

	private void ParseGameMode(Dictionary<string,object> gameModesDict, GameModeItem.GameMode mode)
	{
		if(gameModesDict.ContainsKey(mode.ToString()))
		{
			Dictionary<string,object> gameModeDict = gameModesDict[mode.ToString()] as Dictionary<string,object>;

			// Argument order must match the GameModeDetails constructor.
			GameModeDetails details = new GameModeDetails ( 
				ParseJsonInt(gameModeDict, "startDistance", 1),
				ParseJsonFloat(gameModeDict, "multiplier", -1.0f),
				ParseJsonFloat(gameModeDict, "startSpeed", -1.0f),
				ParseJsonFloat(gameModeDict, "speedIncrease", -1.0f),
				ParseJsonFloat(gameModeDict, "speedMax", -1.0f),
				ParseJsonFloat(gameModeDict, "stumbleReduction", -1.0f),
				ParseJsonFloat(gameModeDict, "stumbleRecovery", -1.0f),
				ParseJsonInt(gameModeDict, "yardMin", 1),
				ParseJsonInt(gameModeDict, "yardMax", 1),
				ParseJsonInt(gameModeDict, "roofMin", 1),
				ParseJsonInt(gameModeDict, "roofMax", 1),
				ParseJsonInt(gameModeDict, "carMin", 1),
				ParseJsonInt(gameModeDict, "carMax", 1),
				ParseJsonInt(gameModeDict, "trenchMin", 1),
				ParseJsonInt(gameModeDict, "trenchMax", 1)
			);
			gameModeDetails.Add(mode, details);
		}
	}



	/// <summary>
	/// Builds a CloudProduct for every key in the named section and stores it under that key, not
	/// under its name field.
	/// </summary>
	private void ParseAndAddProduct(string prodTypeKey, Dictionary<string, object> dict)
	{
		Dictionary<string, object> prodDict = dict[prodTypeKey] as Dictionary<string, object>;

		foreach (string prodName in prodDict.Keys)
		{
			Dictionary<string, object> curProductJSON = prodDict[prodName] as Dictionary<string,object>;

			CloudProduct cpObj = new CloudProduct();

			// The presence of regPriceArray alone selects the leveled layout. The arrays are read
			// independently, so their lengths need not match.
			if (curProductJSON.ContainsKey("regPriceArray"))
			{
				// leveled product
				cpObj.levelAmounts = ParseJsonFloatArray(curProductJSON, "amountArray");
				cpObj.defaultAmount = ParseJsonFloat(curProductJSON, "defaultAmount", -1);
				cpObj.levelPrices = ParseJsonIntArray(curProductJSON, "regPriceArray");
				cpObj.levelCurrencies = ParseJsonCurrencyArray(curProductJSON, "currencyArray");
				cpObj.levelSalePrices = ParseJsonIntArray(curProductJSON, "salePriceArray");
				cpObj.maxDescription = ParseJsonString(curProductJSON, "maxdescription");
				cpObj.levelDescriptions = ParseJsonStringArray(curProductJSON, "descriptionArray");
			}
			else
			{
				// non leveled product
				cpObj.regPrice = ParseJsonInt(curProductJSON, "regPrice", 1);
				// Only the string "bucks", in any letter case, selects Bucks. Any other value, or
				// a missing key, gives Coins.
				cpObj.currency = ParseJsonCurrency(curProductJSON, "currency", InventoryManager.ComsumableType.Coins);
				cpObj.salePrice = ParseJsonInt(curProductJSON, "salePrice", 1);
				cpObj.lockedDescription = ParseJsonString(curProductJSON, "lockedDescription");
				cpObj.description = ParseJsonString(curProductJSON, "description");
				cpObj.totalAmount = ParseJsonInt(curProductJSON, "totalAmount", 1);
			}

			cpObj.productName = ParseJsonString(curProductJSON, "name");
			cpObj.isSaleActive = ParseJsonBool(curProductJSON, "saleActive");
			cpObj.isFeatured = ParseJsonBool(curProductJSON, "isFeatured");
			cpObj.priceString = ParseJsonString(curProductJSON, "priceText");
			cpObj.saleDesc = ParseJsonString(curProductJSON, "saleDesc");
			cpObj.appleProdId = ParseJsonString(curProductJSON, "appleProdId");
			cpObj.googleProdId = ParseJsonString(curProductJSON, "googleProdId");
			cpObj.isVisible = ParseJsonBool(curProductJSON, "isVisible", true);
			
			// Bundle fields are read only when productsArray exists. Otherwise gems and bucks stay
			// 0 and the award arrays stay null.
			if (curProductJSON.ContainsKey("productsArray"))
			{
				cpObj.gems = ParseJsonInt(curProductJSON, "Gems", 1);
				cpObj.bucks = ParseJsonInt(curProductJSON, "Bucks", 1);
				cpObj.awardCount = ParseJsonIntArray(curProductJSON, "productsCount");
				cpObj.awardKey = ParseJsonStringArray(curProductJSON, "productsArray");
			}

			prodNameToPrice.Add (prodName, cpObj);
		}
	}

	private InventoryManager.ComsumableType ParseJsonCurrency(Dictionary<string, object> dict, string key, InventoryManager.ComsumableType dflt = default(InventoryManager.ComsumableType))
	{
		if (dict.ContainsKey(key) )
		{
			string value = System.Convert.ToString(dict[key]);
			if(value.ToLower() == "bucks" )
			{
				return InventoryManager.ComsumableType.Bucks;
			}
		}
		
		return dflt;
	}


	/// <summary>
	/// Maps each string entry to Bucks if it equals "bucks" ignoring case, and to Coins otherwise.
	/// Non-string entries are dropped, so the result can be shorter than the JSON array. A key
	/// whose value is not an array returns dflt.
	/// </summary>
	private InventoryManager.ComsumableType[] ParseJsonCurrencyArray(Dictionary<string, object> dict, string key, InventoryManager.ComsumableType[] dflt = null )
	{
		if (dict.ContainsKey(key))
		{
			List<InventoryManager.ComsumableType> list = new List<InventoryManager.ComsumableType>();

			List<object> ja = dict[key] as List<object>;
			if (ja == null) return dflt;
			for (int i = 0; i < ja.Count; ++i)
			{
				string str = ja[i] as string;
				if (str != null)
				{
					if( str.ToLower() == "bucks" )
					{
						list.Add(InventoryManager.ComsumableType.Bucks);
					}
					else
					{
						list.Add( InventoryManager.ComsumableType.Coins);
					}
				}
			}
			return list.ToArray();
		}
		return dflt;
	}
	
	/// <summary>
	/// Convert.ToInt32 rounds a fractional JSON number to the nearest integer, with halves going to
	/// the even one, so 2.5 gives 2.
	/// </summary>
	private int ParseJsonInt(Dictionary<string, object> dict, string key, int dflt = 1 )
	{
		if (dict.ContainsKey(key) )
		{
			return  System.Convert.ToInt32(dict[key]);
		}
		return dflt;
	}
	
	private float ParseJsonFloat(Dictionary<string, object> dict, string key, float dflt = -1)
	{
		if (dict.ContainsKey(key) )
		{
			// Converts through decimal before narrowing to float. A number outside decimal's range
			// throws, and Parse catches it.
			return (float)System.Convert.ToDecimal(dict[key]);
		}
		return dflt;
	}
	
	/// <summary>
	/// Only a value that converts to exactly 1 is true, so 0, 2 or -1 give false.
	/// </summary>
	private bool ParseJsonBool(Dictionary<string, object> dict, string key, bool dflt = false)
	{
		if (dict.ContainsKey(key) )
		{
		    return System.Convert.ToInt32(dict[key]) == 1;
		}
		return dflt;
	}
	
	private string ParseJsonString(Dictionary<string, object> dict, string key, string dflt = null)
	{
		if (dict.ContainsKey(key) )
		{
			return System.Convert.ToString(dict[key]);
		}
		return dflt;
	}
	
	private string[] ParseJsonStringArray(Dictionary<string, object> dict, string key, string[] dflt = null)
	{
		if (dict.ContainsKey(key))
		{
			List<string> list = new List<string>();
			List<object> ja = dict[key] as List<object>;
			if (ja == null) return dflt;
			for (int i = 0; i < ja.Count; ++i)
			{
				string str = ja[i] as string;
				if (str != null)
				{
					list.Add(str);
				}
			}
			return list.ToArray();
		}
		return dflt;
	}
	
	private float[] ParseJsonFloatArray(Dictionary<string, object> dict, string key, float[] dflt = null)
	{
		float[] farr;
		if (dict.ContainsKey(key))
		{
			List<float> list = new List<float>();
			List<object> ja = dict[key] as List<object>;
			if (ja == null) return dflt;
			for (int i = 0; i < ja.Count; ++i)
			{
				// Entries for which NumberConverter returns null are skipped, so later values
				// shift to earlier positions than in the JSON array.
				object num = NumberConverter.Convert(ja[i], typeof(float));
				if (num != null)
				{
					list.Add((float)num);
				}
			}
			farr = list.ToArray();
		}
		else farr = dflt;
		
		return farr;
	}
	
	/// <summary>
	/// Works like ParseJsonFloatArray but converts each entry to int.
	/// </summary>
	private int[] ParseJsonIntArray(Dictionary<string, object> dict, string key, int[] dflt = null)
	{
		int[] farr;
		if (dict.ContainsKey(key))
		{
			List<int> list = new List<int>();
			List<object> ja = dict[key] as List<object>;
			if (ja == null) return dflt;
			for (int i = 0; i < ja.Count; ++i)
			{
				object num = NumberConverter.Convert(ja[i], typeof(int));
				if (num != null)
				{
					list.Add((int)num);
				}
			}
			farr = list.ToArray();
		}
		else farr = dflt;
		
		return farr;
	}
}
