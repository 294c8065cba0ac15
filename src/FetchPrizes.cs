/*
 * The spinner's prize table (JSON: meta and one entry per prize tag), fetched like the prices: the
 * bundled Prizes file at first, a newer download from the server once its version changes. The
 * spinner receives the current table when it connects and again after every good download; a
 * table that is not a JSON object keeps the one it had (at start, the bundled one).
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;

public class FetchPrizes : FetchService
{
	private static FetchPrizes myInstance;

	public static FetchPrizes GetInstance
	{
		get
		{
			return myInstance;
		}
	}

	private string prizeData;
	private Action<string> prizeDataDelegate;

	protected override string BaseKeyString()
	{
		return "FetchPrizes";
	}

	protected override string RemoteFile()
	{
		return "prizes.txt";
	}

	protected override string LocalCacheFile()
	{
		return "prizes.txt";
	}

	protected override string ResourcesPath()
	{
		return "Prizes";
	}

	protected override void Awake()
	{
		if (myInstance != null)
		{
			Destroy(gameObject);
			return;
		}

		myInstance = this;
		DontDestroyOnLoad(gameObject);

		base.Awake();
	}

	public void SetPrizeDataDelegate(Action<string> del)
	{
		prizeDataDelegate = del;
		if (prizeData != null && del != null)
		{
			del(prizeData);
		}
	}

	static bool IsTable(string contents)
	{
		try
		{
			return Json.Deserialize(contents) is Dictionary<string, object>;
		}
		catch
		{
			return false;
		}
	}

	// FetchService caches a download before Parse sees it, so a broken one can come back at start.
	protected override void Parse(string contents)
	{
		if (!IsTable(contents))
		{
			UtilScript.LogError("Error occured while parsing prizes file");
			TextAsset bundled = Resources.Load(ResourcesPath(), typeof(TextAsset)) as TextAsset;
			if (prizeData != null || bundled == null || !IsTable(bundled.text))
			{
				return;
			}
			contents = bundled.text;
		}
		prizeData = contents;
		if (prizeDataDelegate != null)
		{
			prizeDataDelegate(prizeData);
		}
	}
}
