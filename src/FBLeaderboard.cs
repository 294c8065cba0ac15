/*
 * Shows a friends score list whose buttons reach this component as messages. Activate clears old
 * rows, and a coroutine rebuilds them between top and bottom buffer objects and lays out the
 * table. Closing runs through a coroutine that returns to the menu behind a load screen and can
 * start a Facebook login afterwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FBLeaderboard : MonoBehaviour
{
	public UIButton closeButton;
	public UIButton inviteButton;
	public UIButton shareButton;
	public UIButton likeButton;
	public UIButton connectButton;
	public UILabel statusMessageLabel;
	public UILabel runScoreLabel;
	public UIDraggablePanel itemList;
	public FBLeaderboardListItem listItemPrefab;
	public GameObject listBuffer;

	void Start()
	{
		// Only the close button is optional; the other four must be assigned or Start fails.
		if(closeButton)
		{
			UIButtonMessage closeBtnMsg = closeButton.gameObject.AddComponent<UIButtonMessage>();
			closeBtnMsg.target = gameObject;
			closeBtnMsg.functionName = "CloseButtonOnClick";
			closeBtnMsg.trigger = UIButtonMessage.Trigger.OnClick;
		}
		
		UIButtonMessage inviteBtnMsg = inviteButton.gameObject.AddComponent<UIButtonMessage>();
		inviteBtnMsg.target = gameObject;
		inviteBtnMsg.functionName = "InviteButtonOnClick";
		inviteBtnMsg.trigger = UIButtonMessage.Trigger.OnClick;
		
		UIButtonMessage shareBtnMsg = shareButton.gameObject.AddComponent<UIButtonMessage>();
		shareBtnMsg.target = gameObject;
		shareBtnMsg.functionName = "ShareButtonOnClick";
		shareBtnMsg.trigger = UIButtonMessage.Trigger.OnClick;
		
		UIButtonMessage likeBtnMsg = likeButton.gameObject.AddComponent<UIButtonMessage>();
		likeBtnMsg.target = gameObject;
		likeBtnMsg.functionName = "LikeButtonOnClick";
		likeBtnMsg.trigger = UIButtonMessage.Trigger.OnClick;
		
		UIButtonMessage connectBtnMsg = connectButton.gameObject.AddComponent<UIButtonMessage>();
		connectBtnMsg.target = gameObject;
		connectBtnMsg.functionName = "ConnectButtonOnClick";
		connectBtnMsg.trigger = UIButtonMessage.Trigger.OnClick;
	}

	private List<FBScore> DefaultScoreList()
	{
		return SocialManager.instance.scoreManager.BuildPresentableScoreList();
	}
	
	/// <summary>
	/// Without a list, scores come from the score manager; if that also yields null, an error
	/// message replaces the list.
	/// </summary>
	public void Activate(List<FBScore> scores = null, long? runScore = null)
	{
		if (scores == null)
		{
			scores = DefaultScoreList();
		}
		
		gameObject.SetActiveRecursively(true);
		
		// Destroy takes effect at the end of the frame, so the old rows remain children for now.
		int childCount = itemList.transform.GetChildCount();
		for (int i = 0; i < childCount; i++)
		{
			Destroy(itemList.transform.GetChild(i).gameObject);
		}
		
		runScoreLabel.text = runScore.HasValue ? runScore.Value.ToString() : string.Empty;
		
		SocialManager.instance.IsConnectedToFB();
		
		connectButton.gameObject.SetActiveRecursively(false);
		
		if (scores == null)
		{
			statusMessageLabel.text = "Error loading leaderboards.";
			statusMessageLabel.gameObject.SetActiveRecursively(true);
			itemList.gameObject.SetActiveRecursively(false);
		}
		else
		{
			statusMessageLabel.gameObject.SetActiveRecursively(false);
			if (scores != null)
			{
				StartCoroutine(BuildList(scores));
			}
		}
	}
	
	private IEnumerator BuildList(List<FBScore> scores)
	{
		// Give the old items time to be destroyed
		for (int i = 0; i < 3; i++)
		{
			yield return null;
		}
		
		// Create a top buffer item
		GameObject buffer = Instantiate (listBuffer) as GameObject;
		buffer.name = "0 TopBuffer";
		buffer.transform.parent = itemList.transform;
		
		// Row names get a running count prefix, zero-padded to one width, so three scores give 0 TopBuffer,
		// rows 1 to 3 and 4 BottomBuffer and ten give rows 01 to 10, keeping name order equal to list order.
		string digits = "D" + (scores.Count + 1).ToString().Length;
		int count = 1;
		foreach (FBScore score in scores)
		{
			FBLeaderboardListItem item = (FBLeaderboardListItem) Instantiate (listItemPrefab);
			item.PopulateFields(score);
			item.transform.parent = itemList.transform;
			item.transform.localPosition = Vector3.zero;
			item.name = count.ToString(digits) + " " + item.name;
			
			count += 1;
		}
		
		// Add bottom buffer
		buffer = Instantiate (listBuffer) as GameObject;
		buffer.name = count.ToString(digits) + " BottomBuffer";
		buffer.transform.parent = itemList.transform;
		
		// With exactly one entry the status label is shown again with an invite prompt.
		if (scores.Count == 1)
		{
			statusMessageLabel.gameObject.SetActiveRecursively(true);
			statusMessageLabel.text = "Tired of Streakin' naked and alone?\nInvite your Facebook friends!";
		}
		
		// Layout runs only after all children exist; the scroll position is then reset and a
		// collider fitted to the widgets, with its center set to zero.
		itemList.GetComponent<UITable>().Reposition();
		itemList.ResetPosition();
		
		BoxCollider collider = NGUITools.AddWidgetCollider(itemList.gameObject);
		collider.center = Vector3.zero;
	}
	
	public void ShareButtonOnClick()
	{		
		GameHud.GetInstance.PlayButtonSound();
		SocialManager.instance.DoFacebookLoginOrPost();
	}
	
	public void InviteButtonOnClick()
	{
		GameHud.GetInstance.PlayButtonSound();
		SocialManager.instance.DoFacebookInvite();
	}
	
	/// <summary>
	/// Unlike the other handlers this plays no button sound; the URL comes from FetchSettings,
	/// which is passed the constant plus the socialDetails and streakerFBUrl names.
	/// </summary>
	public void LikeButtonOnClick()
	{
		FetchSettings instance = FetchSettings.GetInstance;
		string url = instance.GetSetting<string> (GameConstants.STREAKER_FB_URL,
		                                    "socialDetails", "streakerFBUrl");
		Application.OpenURL(url);
	}
	
	/// <summary>
	/// Private handlers still work because UIButtonMessage calls them by name as messages.
	/// </summary>
	private void ConnectButtonOnClick()
	{
		StartCoroutine (CloseRoutine(true));
	}

	private void CloseButtonOnClick()
	{
		StartCoroutine(CloseRoutine());
	}
	
	/// <summary>
	/// The menu panel and load screen appear at once; the teardown waits half a second.
	/// </summary>
	private IEnumerator CloseRoutine(bool connectToFBAfter = false)
	{
		GameHud.GetInstance.ShowPanel (GameHud.Panels.MenuPanel, null, true);
		GameHud.GetInstance.PlayButtonSound();
		GameHud.GetInstance.ShowLoadScreen();

		yield return new WaitForSeconds(0.5f);

		// Deactivating stops this object's coroutines, but no yield follows, so the clearing,
		// load-screen hiding and optional login still run in this step.
		this.gameObject.SetActiveRecursively(false);
		
		int childCount = itemList.transform.GetChildCount();
		for (int i = 0; i < childCount; i++)
		{
			Destroy(itemList.transform.GetChild(i).gameObject);
		}
		
		GameHud.GetInstance.HideLoadScreen();
		
		if (connectToFBAfter)
		{
			SocialManager.instance.DoFacebookLoginOrPost();
		}
	}
}
