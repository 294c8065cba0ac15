/*
 * Rings a consumable balance up on screen: the label of that consumable counts from the balance
 * before the amount to the balance now, with a gem chime that rises in pitch, then the callback
 * runs. It shows an amount that the inventory already holds and credits nothing itself: game over
 * has credited the run's gems in GameHud.SaveGameQuitData, and a spinner prize is credited by the
 * prize before it rings. An amount of 0 just shows the current balance.
 */
using UnityEngine;
using System.Collections;

public class ConsumableRinger : MonoBehaviour
{
	public UILabel coinsText;
	public UILabel spinsText;
	public UILabel resurrectsText;
	public UILabel bucksText;
	public float ringSeconds = 1f;
	public int maxSteps = 30;

	public void RingUpConsumable(int amount, InventoryManager.ComsumableType type, System.Action callback = null)
	{
		int balance = InventoryManager.GetConsumableCount(type);
		UILabel label = Label(type);
		if (label != null && amount != 0 && enabled && gameObject.active)
		{
			StartCoroutine(RingUp(label, type, balance - amount, balance, callback));
			return;
		}
		if (label != null)
		{
			InventoryManager.instance.SetLabelString(label, type, balance);
		}
		if (callback != null)
		{
			callback();
		}
	}

	IEnumerator RingUp(UILabel label, InventoryManager.ComsumableType type, int from, int to, System.Action callback)
	{
		int steps = Mathf.Clamp(Mathf.Abs(to - from), 1, maxSteps);
		float pitch = 1f;
		for (int i = 1; i <= steps; i++)
		{
			label.text = (from + (to - from) * i / steps).ToString();
			SoundManager soundManager = SoundManager.GetInstance;
			if (soundManager != null && soundManager.ringAudioSources != null && soundManager.ringAudioSources.Length > 0)
			{
				soundManager.PlayRingSound(pitch);
			}
			pitch = Mathf.Clamp(pitch + 0.01f, 1f, 1.3f);
			yield return new WaitForSeconds(ringSeconds / steps);
		}
		InventoryManager.instance.SetLabelString(label, type, to);
		if (callback != null)
		{
			callback();
		}
	}

	UILabel Label(InventoryManager.ComsumableType type)
	{
		switch (type)
		{
			case InventoryManager.ComsumableType.Coins:
				return coinsText;
			case InventoryManager.ComsumableType.Spins:
				return spinsText;
			case InventoryManager.ComsumableType.Resurrects:
				return resurrectsText;
			default:
				return bucksText;
		}
	}
}
