/*
 * Runs a slot-machine style prize spinner. It keeps stored counts of spins and free spins, grants
 * free spins on a timer measured against network time, picks a weighted prize, lays out three
 * reels that show it, and opens the win dialog. Awake loads the prize assets and registers
 * ParsePrizes, which replaces the default rates, prices and messages with server data and then
 * recalculates spins. A spin runs StartSpin, DeterminePrize, ReelSet.BeginSpin, then FinishSpin
 * and FinishSpinRoutine; isSpinning and spinClickCounter block overlapping spins until that
 * routine ends. Counts and the last grant time live in KeychainPrefs and are re-read before each
 * decision.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MiniJSON;

public class SpinnerManager : MonoBehaviour {

	/// <summary>
	/// Keys for the free-spin count and the last grant time. The time is stored as UTC in the "u"
	/// sortable format so DateTime.Parse can read it back.
	/// </summary>
	const string FREE_SPIN_KEY="SpinnerManager.freeSpinCount";
	const string LAST_REWARDED_KEY="SpinnerManager.lastRewarded";
	const string CONSECUTIVE_DAYS_KEY="SpinnerManager.consecutiveDays";
	public UIButton leaveButton;
	public UIButton spinButton;
	public UIButton noSpinButton;
	public UIButton buyBucksButton;
	public UIButton buyCurrencyButton;
	public GameObject WidgetDisabler;
	public UIButton prizeListingButton;
	public UIButton prizeListingBackButton;
	public UIButton winAcceptanceButton;
	public ReelSet reelSet;
	public UILabel currencyCountLabel;
	public UILabel gemsCountLabel;
	public UILabel maxPrizeLabel;
	public UILabel freeSpinCountdownLabel;
	public UILabel spinsLeftLabel;
	public UILabel buySpinButtonLabel;
	public UILabel spinLabel;
	public GameObject payoutDialog;
	public GameObject winDialog;
	public GameObject spinArrows;
	public UILabel prizeDescription;
	public ConsumableRinger ringer;
	public UILabel spinDisclaimerLabel;
	public SpinToWinLights spinToWinLights;
	public SpinToWinLights prizesPanelLeft;
	public SpinToWinLights prizesPanelRight;
	public ParticleSystem starFlareParticles;
	public ParticleSystem starBurstParticles;
	/// <summary>
	/// Set by Activate, cleared by Deactivate and reported through IsSpinnerForegroundPanel.
	/// </summary>
	private bool isForeground=false;

	public Material spinnerAtlas;
	public Material spinnerBGAtlas;
	public Material spinnerTitleAtlas;
	public Material winDialogAtlas;

	public delegate void FreeSpinEarnedDelegate();
	public delegate void SpinCountDelegate(int spinCount);
	public delegate void SpinerDeactivateDelegate();
	private FreeSpinEarnedDelegate freeSpinEarnedDelegate;
	private SpinCountDelegate spinCountDelegate;
	private SpinerDeactivateDelegate spinerDeactivateDelegate;
	
	/// <summary>
	/// Filled in Awake from every SpinPrize asset under Resources/Prizes. ParsePrizes updates these
	/// same objects in place from server data.
	/// </summary>
	public List<SpinPrize> spinPrizes=new List<SpinPrize>();
	private SpinPrize winningPrize;
	/// <summary>
	/// Defaults used until ParsePrizes succeeds. Each free-spin rate is the hours between grants
	/// and pairs with an award count: 24 hours gives 1 spin, 120 gives 3 and 336 gives 5. No grant
	/// is made while free spins are at or above maxFreeSpinsAwarded.
	/// </summary>
	private double trialProb=1.0;
	private int freeSpinRate=24;
	private int freeSpinAwarded=1;
	private int maxFreeSpinsAwarded=1;
	private int freeSpinCount;
	private string notifyMessage="You've earned a Free Spin";
	private string maxPrizeDesc="1000 "+"[";
	/// <summary>
	/// spinlessPlays is only stored and returned here. spinCount is the whole total of spins, and
	/// freeSpinCount is the free share of it.
	/// </summary>
	private int spinlessPlays=3;
	private int spinCount;

	private int freeSpinRate2=120;
	private int freeSpinAwarded2=3;
	private string notifyMessage2="You've earned three free spins";
	private int freeSpinRate3=336;
	private int freeSpinAwarded3=5;
	private string notifyMessage3="You've earned five free spins";
	private string localizedBucks="[";
	/// <summary>
	/// Price of one spin in spinCurrency when none are left. Prizes of valueLevel 2 or more are
	/// withheld while totalSpins is below bigWinBlackOut.
	/// </summary>
	private int spinPrice=15;
	private InventoryManager.ComsumableType spinCurrency=InventoryManager.ComsumableType.Bucks;
	private int bigWinBlackOut=25;
	/// <summary>
	/// The spin total is stored under the Spins consumable type's name, not under a
	/// SpinnerManager-prefixed key.
	/// </summary>
	private static string SPIN_COUNT_KEY=InventoryManager.ComsumableType.Spins.ToString();

	/// <summary>
	/// Only the time of day of these is used. UpdateNotifications moves them onto each
	/// notification's date.
	/// </summary>
	private DateTime dndStart;
	private DateTime dndEnd;
	private bool isSpinning=false;
	/// <summary>
	/// Holds the three notifications built by UpdateNotifications, or null when nothing should be
	/// scheduled. ScheduleNotifications reads it.
	/// </summary>
	private List<AndroidNotification> localSpinNotifications;

	private static SpinnerManager myInstance;
	/// <summary>
	/// Returns the instance set in Awake. If it is read before any Awake has run, it searches the
	/// scene for one.
	/// </summary>
	public static SpinnerManager GetInstance
	{
		get
		{
			if(null==myInstance)
			{
				myInstance=FindObjectOfType(typeof(SpinnerManager))as SpinnerManager;
			}
			return myInstance;
		}
	}

	/// <summary>
	/// The first instance to wake becomes the singleton. totalSpins becomes the sum of the counts
	/// stored under every prize's PrefsKey.
	/// </summary>
	void Awake()
	{
		if(null==myInstance)
		{
			myInstance=this;
		}

		UnityEngine.Object[] prizes=UnityEngine.Resources.LoadAll("Prizes",typeof(SpinPrize));	
		foreach(UnityEngine.Object p in prizes)
		{
			SpinPrize spinp=(SpinPrize)p;
			spinp.Start();
			spinPrizes.Add(spinp);
			totalSpins+=KeychainPrefs.GetInt(spinp.PrefsKey());
		}
		// Refreshes the countdown label once a second, starting after one second.
		InvokeRepeating("UpdateSpinCountDown",1,1);
		Connect();
		// Notifications reach Android only when LocalNotificationsManager raises this event.
		// OnDestroy removes the handler.
		LocalNotificationsManager.ScheduleNotificationEvent+=ScheduleNotifications;
	}

	void OnEnable()
	{
		// Each enable starts with the input blocker off. StartSpin turns it on and EnableButtons
		// turns it off again.
		WidgetDisabler.SetActiveRecursively(false);
	}

	void Start()
	{
		// Back resets the win dialog and the button states before the click handlers are attached.
		Back();

		// UIButtonMessage calls its target method by the name in functionName. Renaming any method
		// named in these strings breaks its button without a compile error.
		UIButtonMessage message=spinButton.gameObject.AddComponent<UIButtonMessage>();
		message.target=gameObject;
		message.functionName="StartSpin";
		message.trigger=UIButtonMessage.Trigger.OnClick;

		message=noSpinButton.gameObject.AddComponent<UIButtonMessage>();
		message.target=gameObject;
		message.functionName="StartNoSpin";
		message.trigger=UIButtonMessage.Trigger.OnClick;

		message=winAcceptanceButton.gameObject.AddComponent<UIButtonMessage>();
		message.target=gameObject;
		message.functionName="AcceptanceButtonOnClick";
		message.trigger=UIButtonMessage.Trigger.OnClick;

		message=prizeListingButton.gameObject.AddComponent<UIButtonMessage>();
		message.target=gameObject;
		message.functionName="ViewAvailablePrizes";
		message.trigger=UIButtonMessage.Trigger.OnClick;

		message=prizeListingBackButton.gameObject.AddComponent<UIButtonMessage>();
		message.target=gameObject;
		message.functionName="PrizeBack";
		message.trigger=UIButtonMessage.Trigger.OnClick;
	}

	/// <summary>
	/// Called from Activate, so the labels use the price and description from the latest
	/// ParsePrizes. The blackout threshold comes from remote settings, with 25 passed as the
	/// default.
	/// </summary>
	private void InitSpinProduct()
	{		
		if(null!=maxPrizeLabel)
		{
			maxPrizeLabel.text=this.maxPrizeDesc;
		}
		buySpinButtonLabel.text="SPIN FOR "+localizedBucks+ spinPrice;

		bigWinBlackOut=FetchSettings.GetInstance.GetSetting(25,"bigWinBlackOut");
	}

	void OnDestroy()
	{
		LocalNotificationsManager.ScheduleNotificationEvent-=ScheduleNotifications;
	}

	/// <summary>
	/// Registers ParsePrizes to receive prize data, then computes spins at once with the default
	/// rates so the spinner works before any server response.
	/// </summary>
	public void Connect()
	{
		FetchPrizes.GetInstance.SetPrizeDataDelegate(ParsePrizes);
		CalculateConsumables();
	}

	/// <summary>
	/// Runs every second. It shows the time until the next grant, due freeSpinRate hours after the
	/// last one, but only while the countdown label is visible and no spins remain.
	/// </summary>
	private void UpdateSpinCountDown()
	{
		if(!freeSpinCountdownLabel.gameObject.active || 0<spinCount)
		{
			return;
		}
		DateTime lastRewarded=new DateTime();
		if(KeychainPrefs.HasKey(LAST_REWARDED_KEY))
		{
			lastRewarded=DateTime.Parse(KeychainPrefs.GetString(LAST_REWARDED_KEY));
			DateTime nextReward=lastRewarded.Add(new TimeSpan(freeSpinRate,0,0));
			// Both times are cut to whole seconds so the TimeSpan prints without fractions; for
			// example, 23:59:59.7 becomes 23:59:59.
			nextReward=new DateTime(nextReward.Ticks-(nextReward.Ticks%TimeSpan.TicksPerSecond), nextReward.Kind);
			DateTime currentNTP=FetchTime.GetInstance().GetNtpTime();

			// DateTime.MinValue means network time is unavailable. The countdown is blanked and
			// the disclaimer shown, instead of falling back to the device clock.
			if(DateTime.MinValue==currentNTP)
			{
				UpdateCountLabels();
				freeSpinCountdownLabel.text=string.Empty;
				NGUITools.SetActive(spinDisclaimerLabel.gameObject,true);
				return;
			}
			else
			{
				NGUITools.SetActive(spinDisclaimerLabel.gameObject,false);

				currentNTP=new DateTime(currentNTP.Ticks-(currentNTP.Ticks%TimeSpan.TicksPerSecond), currentNTP.Kind);
				TimeSpan timeToGo=nextReward.Subtract(currentNTP);
				freeSpinCountdownLabel.text="Next Free Spin in "+timeToGo;
				// Once the grant time has passed, CalculateConsumables decides the award. It keeps
				// running every second for as long as the time stays past.
				if(0>timeToGo.TotalSeconds)
				{
					CalculateConsumables();
					ringer.RingUpConsumable(0,InventoryManager.ComsumableType.Coins,null);
				}
			}
		}
		else
		{
			UpdateCountLabels();
			freeSpinCountdownLabel.text=string.Empty;
		}
	}

	/// <summary>
	/// Recomputes spins from the stored counts and network time. With no stored grant time, a first
	/// grant of freeSpinAwarded happens at once. Otherwise the longest elapsed interval wins: with
	/// default rates and a last grant 130 hours ago, 336 fails, 120 passes and 3 spins are awarded.
	/// Nothing is granted while network time is unavailable.
	/// </summary>
	public void CalculateConsumables()
	{
		GetSpinCount();
		DateTime today=FetchTime.GetInstance().GetNtpTime();
		if(DateTime.MinValue!=today)
		{
			NGUITools.SetActive(spinDisclaimerLabel.gameObject,false);
			DateTime lastRewarded=new DateTime();
			if(KeychainPrefs.HasKey(LAST_REWARDED_KEY))
			{
				lastRewarded=DateTime.Parse(KeychainPrefs.GetString(LAST_REWARDED_KEY));
			}

			// A missing key leaves lastRewarded as new DateTime(), which equals DateTime.MinValue.
			if(DateTime.MinValue==lastRewarded)
			{
				RewardFreeSpin(today,freeSpinAwarded);
			}
			else
			{
				// The intervals are ordered longest first so that a long absence earns the bigger
				// award. The break stops the loop after one grant.
				int[]hours={freeSpinRate3,freeSpinRate2,freeSpinRate};
				int[]spins={freeSpinAwarded3,freeSpinAwarded2,freeSpinAwarded};
				for(int i=0;i<3;i++)
				{
					TimeSpan ts=new TimeSpan(hours[i],0,0);
					DateTime timeSinceLastSpin=today.Subtract(ts);
					if(DateTime.Compare(timeSinceLastSpin,lastRewarded)>=0)
					{
						RewardFreeSpin(today,spins[i]);
						break;
					}
				}
			}

			// Notifications are dropped, then rebuilt only while free spins are below the cap.
			// ForceReschedule is then requested from the manager.
			localSpinNotifications=null;
			if(null!=notifyMessage && freeSpinCount<this.maxFreeSpinsAwarded)
			{
				UpdateNotifications(lastRewarded);
			}
			if(null!=LocalNotificationsManager.Instance)
			{
				LocalNotificationsManager.Instance.ForceReschedule();
			}
		}
		else
		{
			NGUITools.SetActive(spinDisclaimerLabel.gameObject,true);
		}
		// Runs in both branches so the buttons match the stored counts even without network time.
		UpdateSpinButtons();
	}

	/// <summary>
	/// Delegates are combined, so each call adds one more subscriber. Remove a subscriber by
	/// passing the same delegate to UnsetSpinEarnedDelegate.
	/// </summary>
	public void SetSpinEarnedDelegate(FreeSpinEarnedDelegate del)
	{
		this.freeSpinEarnedDelegate+=del;
	}

	public void UnsetSpinEarnedDelegate(FreeSpinEarnedDelegate del)
	{
		this.freeSpinEarnedDelegate-=del;
	}

	/// <summary>
	/// Reloads the counts first so the cap check uses stored values. The cap is tested before
	/// adding, so with maxFreeSpinsAwarded 1 and no free spins, an award of 5 leaves 5. The UTC
	/// grant time and both counts are persisted before listeners are told.
	/// </summary>
	private void RewardFreeSpin(DateTime today,int amount)
	{
		GetSpinCount();
		if(freeSpinCount>=this.maxFreeSpinsAwarded)
		{
			return;
		}
		spinCount+=amount;
		freeSpinCount+=amount;
		KeychainPrefs.SetString(LAST_REWARDED_KEY,today.ToUniversalTime().ToString("u"));
		KeychainPrefs.SetInt(SPIN_COUNT_KEY,spinCount);
		KeychainPrefs.SetInt(FREE_SPIN_KEY,freeSpinCount);
		if(null!=freeSpinEarnedDelegate)
		{
			freeSpinEarnedDelegate();
		}
	}

	public int GetSpinlessPlays()
	{
		return spinlessPlays;
	}

	/// <summary>
	/// Uses the cached count, which is current only after GetSpinCount. HasFreeSpinsStatic reads
	/// storage directly and needs no instance.
	/// </summary>
	public bool HasFreeSpins()
	{
		return 0<freeSpinCount;
	}

	public static bool HasFreeSpinsStatic()
	{
		return 0<KeychainPrefs.GetInt(FREE_SPIN_KEY);
	}

	/// <summary>
	/// Refreshes both cached counts from KeychainPrefs, overwriting any change to the fields that
	/// was not yet stored.
	/// </summary>
	public int GetSpinCount()
	{
		spinCount=KeychainPrefs.GetInt(SPIN_COUNT_KEY);
		freeSpinCount=KeychainPrefs.GetInt(FREE_SPIN_KEY);
		return spinCount;
	}

	/// <summary>
	/// Applies server prize data: a "meta" object with rates, awards, do-not-disturb times,
	/// messages and spinlessPlays, plus one object per prize tag. Meta keys read without
	/// ContainsKey throw KeyNotFoundException when absent. spinPrice, maxFreeSpinsAwarded and
	/// maxPrizeDesc are optional. Empty or unparsable data is logged and leaves the current values
	/// in place.
	/// </summary>
	private void ParsePrizes(string dataString)
	{
		if(string.IsNullOrEmpty(dataString))
		{
			UtilScript.LogError("unable to extract prizing data from network");
			return;
		}
		Dictionary<string,object> dict=Json.Deserialize(dataString)as Dictionary<string,object>;
		if(null==dict)
		{
			UtilScript.LogError("Network prizes parsing error");
			return;
		}
		else
		{
//make a table of the languages we'll employ for localized text and descriptions
string lang=Application.systemLanguage.ToString();

//extract the meta data
Dictionary<string,object> metaData=dict["meta"]as Dictionary<string,object>;
this.trialProb=Convert.ToDouble(metaData["trialProb"]);
this.freeSpinRate=Convert.ToInt32(metaData["freeSpinRate"]);
this.freeSpinAwarded=Convert.ToInt32(metaData["freeSpinAwarded"]);
freeSpinRate2=Convert.ToInt32(metaData["freeSpinRate2"]);
freeSpinAwarded2=Convert.ToInt32(metaData["freeSpinAwarded2"]);
this.freeSpinRate3=Convert.ToInt32(metaData["freeSpinRate3"]);
this.freeSpinAwarded3=Convert.ToInt32(metaData["freeSpinAwarded3"]);
if(metaData.ContainsKey("spinPrice"))
{
	this.spinPrice=Convert.ToInt32(metaData["spinPrice"]);
}
if( metaData.ContainsKey("maxFreeSpinsAwarded"))
{
	this.maxFreeSpinsAwarded=Convert.ToInt32(metaData["maxFreeSpinsAwarded"]);
}
this.dndStart=DateTime.Parse((string)metaData["dndStart"]);
this.dndEnd=DateTime.Parse((string)metaData["dndEnd"]);
if(metaData.ContainsKey("maxPrizeDesc"))
{
	this.maxPrizeDesc=Convert.ToString(metaData["maxPrizeDesc"]);
}
// Each message is a map from Application.systemLanguage names, such as "English", to text.
// "default" is used for any other language.
Dictionary<string,object> notifyMessage=metaData["notifyMessage"]as Dictionary<string,object>;
if(notifyMessage.ContainsKey(lang))
{
	this.notifyMessage=(string)notifyMessage[lang];
}
else
{
	this.notifyMessage=(string)notifyMessage["default"];
}

		Dictionary<string,object> notifyMessage2=metaData["notifyMessage2"]as Dictionary<string,object>;
		if(notifyMessage2.ContainsKey(lang))
		{
			this.notifyMessage2=(string)notifyMessage2[lang];
		}
		else
		{
			this.notifyMessage2=(string)notifyMessage2["default"];
		}
		
		Dictionary<string,object> notifyMessage3=metaData["notifyMessage3"]as Dictionary<string,object>;
		if(notifyMessage3.ContainsKey(lang))
		{
			this.notifyMessage3=(string)notifyMessage3[lang];
		}
		else
		{
			this.notifyMessage3=(string)notifyMessage3["default"];
		}
		
spinlessPlays=Convert.ToInt32(metaData["spinlessPlays"]);
	


			//update prizes database
			foreach(SpinPrize p in spinPrizes)
			{
				// Prizes with no entry keep their current settings. For the others, any of
				// available, featured, weight and amount that are present are applied;
				// descriptions is read in every case and localized like the messages.
				if(!dict.ContainsKey(p.prizeTag))
				{
					UtilScript.LogError("Network prizes missing entry for "+p.prizeTag);
					continue;
				}

				UtilScript.Log("Network prizes DOES have entry for "+p.prizeTag);
				Dictionary<string,object> entry=dict[p.prizeTag]as Dictionary<string,object>;
				// --- network flags
				if(entry.ContainsKey("available"))
				{
				p.available=(bool)entry["available"];
				}
				if(entry.ContainsKey("featured"))
				{
					p.featured=(bool)entry["featured"];
				}
				if(entry.ContainsKey("weight"))
				{
					p.weight=Convert.ToInt32(entry["weight"]);
				}
				// amount is applied through a SpinPrizeConsumable cast, so it belongs only on
				// entries for consumable prizes.
				if(entry.ContainsKey("amount"))
				{
					((SpinPrizeConsumable)p).consumableCount=Convert.ToInt32(entry["amount"]);
				}

				Dictionary<string,object> descDict=entry["descriptions"]as Dictionary<string,object>;


				if(descDict.ContainsKey(lang))
				{
					p.description=(string)descDict[lang];
				}
				else
				{
					p.description=(string)descDict["default"];
				}


			}


		}		
		// Recalculates with the new rates and cap, which can grant spins at once.
		CalculateConsumables();
	}

	/// <summary>
	/// Counts clicks since the last completed spin. Only the first click starts a spin;
	/// FinishSpinRoutine, or a purchase without enough currency, resets the counter to 0.
	/// </summary>
	private int spinClickCounter;



	public void StartSpin()
	{
		spinClickCounter++;
		if(1!=spinClickCounter)
		{
			return;
		}
		StartSpin(false);
	}


	/// <summary>
	/// Buys one spin with spinCurrency when none are left. Without enough currency, the store opens
	/// and the counter resets so the button works again. Otherwise the purchase is reported, the
	/// price is deducted and the spin starts with boughtOnTheFly true, so no stored spin is
	/// consumed.
	/// </summary>
	public void StartNoSpin()
	{
		spinClickCounter++;
		if(1!=spinClickCounter)
		{
			return;
		}
		if(InventoryManager.GetConsumableCount(spinCurrency)<spinPrice)
		{
			GameHud.GetInstance.ShowInAppStoreBucks("No Spins",false);
			spinClickCounter=0;
		}
		else
		{
			FLIPCurrencyValues cur=new FLIPCurrencyValues();
			cur.SetAmount((int)InventoryManager.CurrencyType.Bucks,spinPrice);
			FLIPHandler.ReportVirtualItemPurchase("Spin",cur);

			InventoryManager.instance.AddItemCount(spinCurrency,-spinPrice,InventoryManager.TransactionType.Spent);

			StartSpin(true);
		}
	}


	/// <summary>
	/// Locks the UI, picks the prize, then builds three reel outcomes that show it.
	/// </summary>
	public void StartSpin(bool boughtOnTheFly)
	{
		if(isSpinning)
		{
			return;
		}
		isSpinning=true;

		spinButton.isEnabled=false;
		noSpinButton.isEnabled=false;
		leaveButton.isEnabled=false;
		WidgetDisabler.SetActiveRecursively(true);
		prizeListingButton.isEnabled=false;
		DeterminePrize();


		NGUITools.SetActive(spinArrows,false);

		List<ReelOutcome> reelConfiguration=new List<ReelOutcome>(3);
		// A losing spin gets three fillers. The first is requested with the prize's own symbol
		// name and each later one with the previous reel's symbol name.
		if(SpinPrizeCharacteristic.NOTHING==winningPrize.prizeCharacteristic)
		{
			ReelOutcome lastOutcome=null;
			for(int i=0; i<3; i++)
			{
				if(0==i)
				{
					lastOutcome=new ReelOutcome(reelSet.midReel.RandomFiller(winningPrize.reelSymbol.name),false);
				}
				else
				{
					lastOutcome=new ReelOutcome(reelSet.midReel.RandomFiller(lastOutcome.symbolName),false);
				}
				reelConfiguration.Add(lastOutcome);
			}
		}
		else
		{
			// A winning spin puts the prize symbol, marked as matching, in the first
			// symbolCountRequrement slots and fillers in the rest. For a one-symbol prize, the
			// prize's own symbol name is passed to RandomFiller.
			ReelOutcome outcome;
			for(int i=0;i<3;i++)
			{
				if(i<winningPrize.symbolCountRequrement)
				{
					string symbol=winningPrize.reelSymbol.name;

					if(1==winningPrize.symbolCountRequrement)//free not jackpot has one required symbol
					{
						outcome=new ReelOutcome(symbol,true);
					}
					//this is one of the forced matching symbols
					else if(0==i || 0<UnityEngine.Random.Range(0,reelSet.midReel.symbols.Count))
					{
						outcome=new ReelOutcome(symbol,true);
					}
					else
					{
						outcome=new ReelOutcome(symbol,true);
					}
				}
				//adding nonmatching reel symbols
				else
				{
					if(1==winningPrize.symbolCountRequrement)
					{
						outcome=new ReelOutcome(reelSet.midReel.RandomFiller(winningPrize.reelSymbol.name),false);
					}
					else
					{
						outcome=new ReelOutcome(reelSet.midReel.RandomFiller(string.Empty),false);				
					}
				}
				reelConfiguration.Add(outcome);
			}
			// Fisher-Yates shuffle of the slots. With a requirement of 2, the list [W, W, F] can
			// end as [F, W, W] or [W, F, W].
			for(int n=reelConfiguration.Count;n>1;n--)
			{
				int selected=UnityEngine.Random.Range(0,n);
				ReelOutcome value=reelConfiguration[n-1];
				reelConfiguration[n-1]=reelConfiguration[selected];
				reelConfiguration[selected]=value;
			}
		}
		// by the time we get here, we should have already bought the spin
// unless we're buying one on the fly, nyeh
		if(false==boughtOnTheFly)
		{
			// The spin is consumed only after DeterminePrize, which checks HasFreeSpins to choose
			// its draw, so the spin being used still counts as free.
			UseUpASpin();
		}

		reelSet.BeginSpin(reelConfiguration);
		SoundManager.GetInstance.PlaySoundNoSource(startSpinSound,SoundManager.GetInstance.GetGuiSoundVol(),SoundManager.SoundType.GUISounds, 1, 0);
		// The looping sound starts 0.1 seconds after the start clip ends. FinishSpinRoutine stops
		// it.
		Invoke("DeferLoopAudio",startSpinSound.length+0.1f);
	}

	public AudioClip startSpinSound;
	public AudioClip spinLoopSound;
	AudioSource spinLoopSource;

	public void DeferLoopAudio()
	{
		spinLoopSource=SoundManager.GetInstance.PlaySoundLoopingNoSource(spinLoopSound,SoundManager.GetInstance.GetGuiSoundVol(),SoundManager.SoundType.GUISounds,false);
	}
	
	public void FinishSpin()
	{
		//roll the lights everywhere
		reelSet.ActivateHighlights();
		//then wait on animation
		StartCoroutine(FinishSpinRoutine());
	}

	/// <summary>
	/// Waits a second for the highlight animation, then shows and awards the prize. Only then are
	/// isSpinning and spinClickCounter cleared, so a new spin can start; the dialog's button is
	/// wired to PrizeBack.
	/// </summary>
	private IEnumerator FinishSpinRoutine()
	{
		yield return new WaitForSeconds(1.0f);
		spinLoopSource.Stop();
		StartCoroutine(spinToWinLights.AwardPrize());
		PresentPrize(winningPrize.description,"Ok",gameObject,"PrizeBack",winningPrize.valueLevel);

		winningPrize.Award();

		isSpinning=false;
		spinClickCounter=0;
	}	

	/// <summary>
	/// Takes one spin, counting free spins first. Spending a free spin restarts the grant clock at
	/// the current network time, so the next grant comes a full freeSpinRate later, and
	/// notifications are rebuilt while below the cap. Both counts are then persisted.
	/// </summary>
	private void UseUpASpin()
	{
		spinCount-=1;
		if(HasFreeSpins())
		{
			freeSpinCount-=1;
			DateTime now=FetchTime.GetInstance().GetNtpTime();
			localSpinNotifications=null;
			if(DateTime.MinValue!=now && null!=notifyMessage && freeSpinCount<maxFreeSpinsAwarded)
			{
				KeychainPrefs.SetString(LAST_REWARDED_KEY,now.ToUniversalTime().ToString("u"));
				UpdateNotifications(now);
			}
			if(null!=LocalNotificationsManager.Instance)
			{
				LocalNotificationsManager.Instance.ForceReschedule();
			}
		}
		KeychainPrefs.SetInt(SPIN_COUNT_KEY,spinCount);
		KeychainPrefs.SetInt(FREE_SPIN_KEY,freeSpinCount);
		UpdateCountLabels();
	}

	/// <summary>
	/// Shows the spin button when spins remain and the buy button otherwise. Elements are switched
	/// on only while this object is active, but the other set is switched off in every case.
	/// </summary>
	private void UpdateSpinButtons()
	{
		GetSpinCount();
		UpdateCountLabels();

		if(0<spinCount)
		{
			if(gameObject.active)
			{
				NGUITools.SetActive(spinButton.gameObject,true);
				spinsLeftLabel.gameObject.active=true;
				spinButton.isEnabled=true;
				spinLabel.gameObject.active=true;
			}
			NGUITools.SetActive(noSpinButton.gameObject,false);
			freeSpinCountdownLabel.gameObject.active=false;
			buySpinButtonLabel.gameObject.active=false;
		}
		else
		{
			if(gameObject.active)
			{
				NGUITools.SetActive(noSpinButton.gameObject,true);
				noSpinButton.isEnabled=true;
				freeSpinCountdownLabel.gameObject.active=true;
				buySpinButtonLabel.gameObject.active=true;
			}
			NGUITools.SetActive(spinButton.gameObject,false);
			spinsLeftLabel.gameObject.active=false;
			spinLabel.gameObject.active=false;
		}
	}

	/// <summary>
	/// Re-enables input after a spin or dialog, including the spin or buy button that StartSpin
	/// disabled.
	/// </summary>
	private void EnableButtons()
	{
		UpdateSpinButtons();
		if(0<spinCount)
		{
			spinButton.isEnabled=true;
		}
		else
		{
			noSpinButton.isEnabled=true;
		}
		leaveButton.isEnabled=true;
		WidgetDisabler.SetActiveRecursively(false);
		prizeListingButton.isEnabled=true;
	}


	/// <summary>
	/// Zero and negative counts both read "0 SPINS LEFT"; a count of 1 uses the singular.
	/// </summary>
	private void UpdateCountLabels()
	{
		if(0>=spinCount)
		{
			spinsLeftLabel.text="0 SPINS LEFT";
		}
		else if(1==spinCount)
		{
			spinsLeftLabel.text="1 SPIN LEFT";
		}
		else
		{
		spinsLeftLabel.text=spinCount.ToString()+" SPINS LEFT";
		}
	}

	/// <summary>
	/// Builds one notification per grant tier, timed freeSpinRates[i] hours after lastRewarded and
	/// moved out of that day's do-not-disturb window. With dndEnd 08:00 and dndStart 22:00, 03:00
	/// becomes 08:00 the same day and 23:00 becomes 08:00 the next day.
	/// </summary>
	private void UpdateNotifications(DateTime lastRewarded)
	{
		this.localSpinNotifications=new List<AndroidNotification>();

		string[]notifyStrings={notifyMessage,notifyMessage2,notifyMessage3};
		int[]freeSpinRates=new int[]{freeSpinRate,freeSpinRate2,freeSpinRate3};
		int[]freeSpinAmounts=new int[]{freeSpinAwarded,freeSpinAwarded2,freeSpinAwarded3};

		for(int i=0;i<3;i++)
		{
			DateTime notifyDate=lastRewarded.AddHours(freeSpinRates[i]);
			
			// dndStart and dndEnd are overwritten with the notification's date on each pass; only
			// their time of day carries over.
			dndStart=new DateTime(notifyDate.Year,notifyDate.Month,notifyDate.Day, 
				dndStart.Hour,dndStart.Minute,dndStart.Second);
			dndEnd=new DateTime(notifyDate.Year,notifyDate.Month,notifyDate.Day, 
				dndEnd.Hour,dndEnd.Minute,dndEnd.Second);
			
			if(DateTime.Compare(notifyDate,dndEnd)<0)
			{
				UtilScript.Log("notification before dndEnd "+dndEnd);
				notifyDate=dndEnd;
			}
			else if(DateTime.Compare(notifyDate,dndStart)>0)
			{
				UtilScript.Log("notification after dndStart "+dndEnd);
				notifyDate=dndEnd.AddDays(1);
			}
				
			// Debug builds fire the three notifications 0, 1 and 2 minutes after lastRewarded
			// instead.
			if(Application.isDebugBuild)
			{//quick comparitive for testing notifications
				notifyDate=lastRewarded.AddMinutes(i);
			}
			
			notifyDate=notifyDate.ToUniversalTime();
			AndroidNotification notification=new AndroidNotification();
			notification.notificationId=1;
			notification.title="Snow Surfers!";
			notification.tickerText=notifyStrings[i];
			notification.notifyTime=(long)UtilScript.UnixTime(notifyDate)*1000;
			notification.alertBody=notifyStrings[i];
			this.localSpinNotifications.Add(notification);
		}
	}

	/// <summary>
	/// Handler for LocalNotificationsManager's event. It adds and commits the three prepared
	/// notifications only when a list exists, network time is valid and free spins are below the
	/// cap. Indexes 0 to 2 match the three entries UpdateNotifications builds.
	/// </summary>
	private void ScheduleNotifications()
	{
		bool isValidTime=(DateTime.MinValue!=FetchTime.GetInstance().GetNtpTime());
		if(null!=this.localSpinNotifications && 
			isValidTime &&
			this.freeSpinCount<this.maxFreeSpinsAwarded)
		{//we should only ever be alerted to notify by the LocalNotificationManager
			for(int i=0;i<3;i++)
			{
				AndroidNotification notification=localSpinNotifications[i];
				AndroidNotificationBinding.AddNotification(notification);
			}
			AndroidNotificationBinding.CommitNotifications();
		}
	}

	/// <summary>
	/// With free spins, a roll in [0, 1] above trialProb uses the full weighted draw; otherwise the
	/// least-won draw is used. The roll never exceeds 1, so the default trialProb of 1.0 always
	/// takes the least-won draw. Spins that are not free always use the full weighted draw.
	/// </summary>
	private void DeterminePrize()
	{
		if(HasFreeSpins())
		{
			//determine free or not
			float roll=UnityEngine.Random.Range(0f,1f);
			if(roll>trialProb)
			{
				DeterminePrize(true);
			}
			else
			{
				DeterminePrize(false);//this uses freeload algorithm
			}
			
		}
		else
		{
			DeterminePrize(true);//standard weight treatment
		}
	}

	/// <summary>
	/// Characteristic of the last prize won by the weighted roll. It keeps a free spin or a mount
	/// from being won twice in a row.
	/// </summary>
	SpinPrizeCharacteristic lastPrizeCharacteristic=SpinPrizeCharacteristic.NOTHING;

	/// <summary>
	/// Filters the prizes, then picks one by weight. It excludes: a free spin or mount right after
	/// one of the same kind; the Skateboard, PogoStick, Mower or Tricycle prize once its upgrade
	/// value is 3 or more; unavailable prizes; consumables when isConsumables is false; and prizes
	/// of valueLevel 2 or more while totalSpins is under bigWinBlackOut.
	/// </summary>
	private void DeterminePrize(bool isConsumables)
	{
		int totalWeight=0;
		int lowestPrizeWonCount=int.MaxValue;

		//sift out the available prizes,and the lowest count won of them
		List<SpinPrize>available=new List<SpinPrize>();
		foreach(SpinPrize p in spinPrizes)
		{
			float skateboard=InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.SkateboardUpgrade);
			float pogo=InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.PogoUpgrade);
			float mower=InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.MowerUpgrade);
			float tricycle= InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.TricycleUpgrade);

			
			//do not run again prizes that are already in the hopper
			
			if(p.prizeCharacteristic==SpinPrizeCharacteristic.FREE_SPIN
				&& lastPrizeCharacteristic==SpinPrizeCharacteristic.FREE_SPIN) {continue;}

			if(p.prizeCharacteristic==SpinPrizeCharacteristic.MOUNT//mount
		   		&& (lastPrizeCharacteristic==SpinPrizeCharacteristic.MOUNT)){continue;}
			//only equip your current mainline mount,don't rerun another
			//already in the hopper,don't rerun a downgrade
			if( p.prizeTag=="Skateboard" && skateboard>=3){continue;}
			if( p.prizeTag=="PogoStick" && pogo>=3){continue;} 
			if( p.prizeTag=="Mower" && mower >=3){continue;}  
			if( p.prizeTag=="Tricycle" && tricycle >=3){continue;} 
			if( p.Unavailable()){continue;}

			if(p is SpinPrizeConsumable && false==isConsumables) {continue;}

			//this prize is within the blackout range, skip it
			if(this.totalSpins<this.bigWinBlackOut && 2<=p.valueLevel){continue;}

			//add it to the list of available prizes
			available.Add(p);
			//size of the roulette wheel
			totalWeight+=p.weight;
			

			//compute average a spin
			int currentCount=KeychainPrefs.GetInt(p.PrefsKey());
			// lowestPrizeWonCount ends as the smallest stored win count among the kept prizes, or
			// int.MaxValue if none were kept.
			if(currentCount<lowestPrizeWonCount)
			{
				lowestPrizeWonCount=currentCount;
			}
		}

		

		UtilScript.LogWarning("bigWinBlackOut : "+bigWinBlackOut+" totalSpins : "+totalSpins+"totalWeight :"+totalWeight);

		//remove prizes won with greater than lowest_won_count
		List<SpinPrize>mostWanted;
		// The least-won draw keeps only the prizes tied at that lowest count and re-sums their
		// weight, so less-won prizes come up first. If none qualify, it falls back to the full
		// draw.
		if(false==isConsumables)
		{
			totalWeight=0;
			mostWanted=new List<SpinPrize>();		
			foreach(SpinPrize p in available)
			{
				int currentCount=KeychainPrefs.GetInt(p.PrefsKey());
				if(currentCount==lowestPrizeWonCount)
				{
					mostWanted.Add(p);
					totalWeight+=p.weight;
				}
			}

			if(0==mostWanted.Count)
			{
				DeterminePrize(true);
				return;
			}
		}
		else
		{
			mostWanted=available;
		}

		//roll dice,award that prize
		int place=UnityEngine.Random.Range(0,totalWeight);
		
		// Roulette walk with place in [0, totalWeight). With weights 10, 30 and 60 and place 35,
		// the first prize is passed (35 becomes 25) and 25 < 30 picks the second. A featured prize
		// reached before the hit wins outright and does not update lastPrizeCharacteristic.
		this.winningPrize=null;
		foreach(SpinPrize prize in mostWanted)
		{
			if(prize.featured)
			{
				this.winningPrize=prize;
				return;//return early for featured prize
			}

			if(place<prize.weight)
			{//we hit the bucket, meaning we won the prize
				this.winningPrize=prize;
				lastPrizeCharacteristic=winningPrize.prizeCharacteristic;
				break;
			}
			place-=prize.weight;
		}
		
	}


	/// <summary>
	/// Fills the win dialog and points its button at clickMethodName on the given object, reusing
	/// an existing UIButtonMessage. valueLevel 3 or more plays the star burst, 2 plays the flare,
	/// and lower levels show neither.
	/// </summary>
	public void PresentPrize(string description, string buttonText, GameObject clickBehaviourScript,string clickMethodName,int valueLevel)
	{
		prizeDescription.text=description;
		NGUITools.SetActive(winDialog,true);
		winAcceptanceButton.gameObject.GetComponentInChildren<UILabel>().text=buttonText;
		UIButtonMessage message=winAcceptanceButton.gameObject.GetComponent<UIButtonMessage>();
		if(null!=message)
		{

		}
		else
		{
			message=winAcceptanceButton.gameObject.AddComponent<UIButtonMessage>();
		}
		message.target=clickBehaviourScript;
		message.functionName=clickMethodName;

		starBurstParticles.Clear();
		starFlareParticles.Clear();
		if(3<=valueLevel)
		{
			starBurstParticles.Clear();
			starBurstParticles.Play();
			starFlareParticles.gameObject.SetActiveRecursively(false);
		}
		else if(2==valueLevel)
		{
			starFlareParticles.Clear();
			starFlareParticles.Play();
			starBurstParticles.gameObject.SetActiveRecursively(false);
		}
		else
		{
			starBurstParticles.gameObject.SetActiveRecursively(false);
			starFlareParticles.gameObject.SetActiveRecursively(false);
		}
	}

	/// <summary>
	/// Starts the light coroutines by name so that PrizeBack can stop them with StopCoroutine using
	/// the same name.
	/// </summary>
	public void ViewAvailablePrizes()
	{
		GameHud.GetInstance.PlayButtonSound();
		payoutDialog.gameObject.SetActiveRecursively(true);
		if(prizesPanelLeft)
			prizesPanelLeft.StartCoroutine("Lights");
		if(prizesPanelRight)
			prizesPanelRight.StartCoroutine("Lights");
	}

	/// <summary>
	/// Closes both dialogs and the particles, then Back restores the reels and the buttons.
	/// </summary>
	public void PrizeBack()
	{
		Debug.Log("win dialog turned off");
		GameHud.GetInstance.PlayButtonSound();
		if(prizesPanelLeft )
			prizesPanelLeft.StopCoroutine("Lights");
		if(prizesPanelRight)
			prizesPanelRight.StopCoroutine("Lights");
		winDialog.gameObject.SetActiveRecursively(false);
		payoutDialog.gameObject.SetActiveRecursively(false);
		starBurstParticles.Stop();
		starFlareParticles.Stop();
		starBurstParticles.gameObject.SetActiveRecursively(false);
		starFlareParticles.gameObject.SetActiveRecursively(false);
		Back();
	}


	public void Back()
	{
		ActivateSpinnerElements();
	}

	private void ActivateSpinnerElements()
	{		
		NGUITools.SetActive(winDialog,false);
		NGUITools.SetActive(spinArrows,true);

		EnableButtons();
		reelSet.DeactivateHighlights();
	}

	public bool IsSpinnerForegroundPanel()
	{
		return this.isForeground;
	}

	/// <summary>
	/// Loads the atlas textures that OnDisable releases and listens for consumable changes so spins
	/// are recalculated. InitSpinProduct runs before CalculateConsumables so the labels and the
	/// blackout threshold are current.
	/// </summary>
	public void Activate(bool slide=true)
	{
		spinnerAtlas.mainTexture=Resources.Load("Atlases/Spinner Atlas")as Texture;
		spinnerBGAtlas.mainTexture=Resources.Load("Atlases/SpinnerBGAtlas")as Texture;
		spinnerTitleAtlas.mainTexture=Resources.Load("Atlases/SpinnerTitle Atlas")as Texture;
		winDialogAtlas.mainTexture=Resources.Load("Atlases/WinDialog Atlas")as Texture;
		if(null!=InventoryManager.instance)
		{
			InventoryManager.instance.AddConsumableChangeDelegate(CalculateConsumables);
		}

		NGUITools.SetActive(gameObject,true);
		InitSpinProduct();
		CalculateConsumables();
		ActivateSpinnerElements();
		StartCoroutine(spinToWinLights.Lights());
		StartCoroutine(spinToWinLights.Title());
		reelSet.LoadReels();
		isForeground=true;
		SoundManager.GetInstance.MuteGameSound();
	}

	/// <summary>
	/// Calls the new delegate once with the current count before adding it, so it starts in sync.
	/// </summary>
	public void SetSpinCountDelegate(SpinCountDelegate del)
	{
		del(this.spinCount);
		this.spinCountDelegate+=del;
	}
	public void UnsetSpinCountDelegate(SpinCountDelegate del)
	{
		this.spinCountDelegate-=del;
	}

	public void Leave()
	{
		//note: delegates will be handled by worldmap state
	}

	/// <summary>
	/// Reports the final spin count, then hides the panel through a coroutine that undoes Activate:
	/// it unmutes the sound, unloads the reels, calls the deactivate listeners and removes the
	/// consumable listener.
	/// </summary>
	public void Deactivate()
	{
		isForeground=false;
		if(null!=spinCountDelegate)		
		{
			spinCountDelegate(this.spinCount);
		}
		StartCoroutine("DeactivateWithUnload");
	}

	public void SetSpinerDeactivateDelegate(SpinerDeactivateDelegate del)
	{
		this.spinerDeactivateDelegate+=del;
	}
	public void UnsetSpinerDeactivateDelegate(SpinerDeactivateDelegate del)
	{
		this.spinerDeactivateDelegate-=del;
	}

	private IEnumerator DeactivateWithUnload()
	{
		SoundManager.GetInstance.UnmuteGameSound();

		reelSet.UnLoadReels();
		if(null!=spinerDeactivateDelegate)
		{
			spinerDeactivateDelegate();
		}
		if(null!=InventoryManager.instance)
		{
			InventoryManager.instance.RemoveConsumableChangeDelegate(CalculateConsumables);
		}
		NGUITools.SetActive(gameObject,false);
		yield return new WaitForSeconds(0.1f);
	}


	/// <summary>
	/// Clears the atlas textures set in Activate and unloads assets nothing references anymore, so
	/// the spinner art is freed while hidden.
	/// </summary>
	private void OnDisable()
	{
		spinnerAtlas.mainTexture=null;
		spinnerBGAtlas.mainTexture=null;
		spinnerTitleAtlas.mainTexture=null; 
		winDialogAtlas.mainTexture=null;
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Clears the texture references on quit without unloading assets.
	/// </summary>
	private void OnApplicationQuit()
	{
		spinnerAtlas.mainTexture=null;
		spinnerBGAtlas.mainTexture=null;
		spinnerTitleAtlas.mainTexture=null; 
		winDialogAtlas.mainTexture=null;
	}

	/// <summary>
	/// Set in Awake from the stored prize counts and compared with bigWinBlackOut in
	/// DeterminePrize.
	/// </summary>
	[HideInInspector]
	public int totalSpins;
}
