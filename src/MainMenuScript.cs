/*
 * Gives subclasses a hook that by default hides the game-over panel's new-high-score and unlock
 * header texts.
 */
using UnityEngine;

public class MainMenuScript : MonoBehaviour {
		
	public GameOverScript gameOverPanel;

	public virtual void PostActivationHook()
	{
		gameOverPanel.newHSText.gameObject.active = false;
		gameOverPanel.nowUnlockedHeaderText.gameObject.active= false;
	}
}
