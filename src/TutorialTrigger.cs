/*
 * Runs a one-shot tutorial step when the Player-tagged collider enters. It can record a respawn
 * checkpoint, then drives the HUD tutorial panel from the words found in data.messageText: either
 * a message with matching arrows, or a single moving arrow. The collider is then disabled. The
 * pool hooks re-enable it when the tile is reused and disable it when the tile is returned.
 * TutorialTriggerData carries the per-trigger settings edited in the inspector.
 */
using UnityEngine;
using QUAVITO.Managers;


public class TutorialTrigger : TileAccessory 
{
	public TutorialTriggerData data;
	
	//trigger arrows, text and main functions
	void OnTriggerEnter(Collider other)
	{
		//if we hit the player
		if (other.CompareTag("Player"))
		{
			if (data.respawnHere)
			{
				// Stores the generator's current tutorial state and the player's position at
				// entry, so PlayerController can later restore from this point.
				PlayerController.GetInstance.lastTutorialState = TileGenerator.GetInstance.tutorialState;
				PlayerController.GetInstance.lastTutorialPosition = PlayerController.GetInstance.transform.position;
			}

			//show text
			var tutorialManager = GameHud.GetInstance.tutorialPanel;
			// Keyword checks use case-sensitive substring matching and are independent, so one
			// text can fire several: "Turn then Jump" shows the left, right and up arrows before
			// the message.
			if (data.visibleText)
			{
				//handle turn
				if (data.messageText.Contains("Turn"))
				{
					PrintDebug("TRYING TO SHOW TURN MESSAGES");
					
					//set arrow positions
					tutorialManager.SetArrowPositions();
					
					//move right or left
					tutorialManager.ShowAndFadeArrow(data, tutorialManager.arrowLeft);
					tutorialManager.ShowAndFadeArrow(data, tutorialManager.arrowRight);
					
				}
				
				//handle jump (up)
				if(data.messageText.Contains("Jump"))
				{
					//set arrow positions
					tutorialManager.SetArrowPositions();
					//jump up
					tutorialManager.ShowAndFadeArrow(data, tutorialManager.arrowUp);
				}
				
				//handle slide (down)
				if(data.messageText.Contains("Slide"))
				{
					//set arrow positions
					tutorialManager.SetArrowPositions();
					//slide down
					tutorialManager.ShowAndFadeArrow(data, tutorialManager.arrowDown);
				}
				
				//handle tilt
				if (data.messageText.Contains("Tilt"))
				{
					// Tilt shows the phone image without resetting arrow positions first, unlike
					// the directional cases.
					tutorialManager.ShowAndFadeArrow(data, tutorialManager.phone);
					tutorialManager.TiltPhone(data);

				}

				if (data.messageText.Contains("Fill Meter"))
				{
					tutorialManager.ShowAndFadeArrow(data, tutorialManager.arrowGems);
				}

				//finally show our message
				tutorialManager.DisplayMessage(data);
			}
			else   //don't show text, just move one direction arrow
			{
				PrintDebug("MOVE ARROW");
				// Without text, messageText names arrow directions instead, and each word is
				// checked separately, so "UpLeft" moves both the up and the left arrows.
				if (data.messageText.Contains("Up"))
				{
					tutorialManager.MoveArrow(data, tutorialManager.arrowUp);
				}
				if (data.messageText.Contains("Down"))
				{
					tutorialManager.MoveArrow(data, tutorialManager.arrowDown);
				}
				if (data.messageText.Contains("Left"))
				{
					tutorialManager.MoveArrow(data, tutorialManager.arrowLeft);
				}
				if (data.messageText.Contains("Right"))
				{
					tutorialManager.MoveArrow(data, tutorialManager.arrowRight);
				}
			}

			//disable this trigger so we can't use it again
			collider.enabled = false;
		}

	}

    public void OnPoolRemoval()
    {
        collider.enabled = true;
    }

    public void OnPoolReturn()
    {
        collider.enabled = false;
    }
}

[System.Serializable]
public class TutorialTriggerData
{
	public string messageText;
	public float messageDuration;
	public float messageDelay;
	public bool visibleText;
	public bool visbleArrow;
	public bool visbleCountdown;
	public bool respawnHere;

	public TutorialTriggerData()
	{
		messageText = string.Empty;
	}

	public TutorialTriggerData(string messageText, float messageDuration, float messageDelay = 0.0f, bool visibleText = false, bool visbleArrow = false, bool visbleCountdown = false, bool respawnHere = false)
	{
		this.messageText = messageText;
		this.messageDuration = messageDuration;
		this.messageDelay = messageDelay;
		this.visibleText = visibleText;
		this.visbleArrow = visbleArrow;
		this.visbleCountdown = visbleCountdown;
		this.respawnHere = respawnHere;
	}
}
