// Stand-in for the PlayHaven (Upsight) plugin's PHManager. Rewards and virtual-goods promotions come from the
// network, so the host raises them (RaiseReward, RaiseVGP); the game's VGP results are recorded.
using System;
using System.Collections.Generic;

public class PHManager
{
	public enum VGPResult { SUCCESS, CANCELLED, UNLOCK }

	public static PHManager GetInstance { get; private set; }
	public static event Action<string, int> RewardHandler;
	public static event Action<string> VGPHandler;
	public static readonly List<VGPResult> VGPResults = new List<VGPResult>();

	static PHManager() { GetInstance = new PHManager(); }

	public void ReportVGPResult(VGPResult result) { VGPResults.Add(result); }

	public static void RaiseReward(string name, int quantity) { if (RewardHandler != null) RewardHandler(name, quantity); }

	public static void RaiseVGP(string productIdentifier) { if (VGPHandler != null) VGPHandler(productIdentifier); }

	internal static void ResetState() { VGPResults.Clear(); RewardHandler = null; VGPHandler = null; }
}
