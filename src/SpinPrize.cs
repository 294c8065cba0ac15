/*
 * Spin-wheel prizes: the abstract SpinPrize holds shared settings, counts and logs each award,
 * then hands off to a subclass's SpecificallyAward, and availability is the available flag plus a
 * subclass check. Consumable prizes add inventory and present a popup, trial prizes equip a store
 * item, and the gem multiplier stores its multiplier instead of equipping. Prizes order by
 * sortOrder.
 */
using System;
using UnityEngine;

public abstract class SpinPrize : MonoBehaviour, IComparable<SpinPrize>
{
	public string prizeTag;
	public bool featured;
	public int symbolCountRequrement = 3;
	public bool available;

	public int weight = 20;
	public string description;
	
	public ReelSymbol reelSymbol;
	public SpinPrizeCharacteristic prizeCharacteristic;
    public int valueLevel;
	
	public int sortOrder;
	
    public void Start()
	{
	}

    /// <summary>
    /// The per-prize win count lives under PrefsKey, so two prizes with the same prizeTag share one
    /// count.
    /// </summary>
    public void Award()
	{
		int timesWon = KeychainPrefs.GetInt(PrefsKey(), 0);
		timesWon++;
		SpinnerManager.GetInstance.totalSpins++;
		KeychainPrefs.SetInt(PrefsKey(), timesWon);
		
		
		StatsTracking.logEvent("Spin Prize", "Prize Name", prizeTag);
		StatsTracking.CommitLogTransaction();
		
		SpecificallyAward();
	}

	public string PrefsKey()
    {
		return "SpinPrize."+prizeTag;
	}

	public abstract void SpecificallyAward();

    /// <summary>
    /// A cleared available flag makes the prize unavailable without asking the subclass.
    /// </summary>
    public bool Unavailable()
    {
        if (available == false)
            return true;

        return SpecificallyUnavailable();
    }

    public abstract bool SpecificallyUnavailable();
	
	public int CompareTo(SpinPrize other)
	{
		return this.sortOrder.CompareTo(other.sortOrder);
	}
}

internal class SpinPrizeConsumable : SpinPrize
{
   public StoreItem consumableStoreItem;
   public AudioClip prizeSound;
   public int consumableCount;
   public InventoryManager.ComsumableType comsumableType = InventoryManager.ComsumableType.Spins;

    public override void SpecificallyAward()
    {
        var spinner = SpinnerManager.GetInstance;
        spinner.PresentPrize(this.description, "OK", spinner.gameObject, "PrizeBack", this.valueLevel);

        // A store item takes precedence: its count is added by product key with a sound, and the
        // type-and-count path runs only when there is no store item and consumableCount is
        // nonzero.
        if (consumableStoreItem != null)
        {
            var soundManager = SoundManager.GetInstance;
            soundManager.PlaySoundNoSource(prizeSound, soundManager.GetGuiSoundVol(), SoundManager.SoundType.GUISounds, 1.0f, 0.0f);
            if (null != InventoryManager.instance)
                InventoryManager.instance.AddItemCount(consumableStoreItem.productKey, consumableCount, false);
        }
        else if (consumableCount != 0)
        {
            InventoryManager.instance.AddItemCount(this.comsumableType, consumableCount, InventoryManager.TransactionType.Earned);
            spinner.ringer.RingUpConsumable(consumableCount, this.comsumableType, null);
        }
    }

    public override bool SpecificallyUnavailable()
    {
        return false;
    }
}

internal class SpinPrizeGemMultiplier : SpinPrizeTrial
{
    public const string MULTIPLIER_KEY = "SpinPrizeGemMultiplier.multiplier";
	public int multiplier = 2;

    /// <summary>
    /// Overrides the trial award, so no item is equipped; only the multiplier is written and the
    /// popup shown.
    /// </summary>
    public override void SpecificallyAward()
    {
        KeychainPrefs.SetInt(MULTIPLIER_KEY, multiplier);
        ShowPrize();
    }

    public override bool SpecificallyUnavailable()
    {
        return false;
    }
}

internal class SpinPrizeTrial : SpinPrize
{
	public StoreItem storeItem;

    public override void SpecificallyAward()
    {
        InventoryManager.instance.SetEquipChangeDelegate(GameHud.GetInstance.EquipmentMayHaveChanged);
        InventoryManager.instance.EquipItem(storeItem, true);
        ShowPrize();
    }

    public void ShowPrize()
    {
        // Passes this object with the name "StartPlaying", matching the method below.
        SpinnerManager.GetInstance.PresentPrize(this.description, "streak_now", this.gameObject, "StartPlaying", this.valueLevel);
    }

    void StartPlaying()
    {
        SpinnerManager.GetInstance.Deactivate();
        GameHud.GetInstance.BeginPlaying();
    }

    /// <summary>
    /// A trial is offered only while its store item is not yet owned.
    /// </summary>
    public override bool SpecificallyUnavailable()
    {
        return InventoryManager.instance.OwnsItem(this.storeItem.productKey);
    }
}
