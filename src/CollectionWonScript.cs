/*
 * Trophy popup held as a single static instance whose close button sends CloseTrophyButtonOnClick
 * to GameHud's object; enabling and disabling are logged.
 */
using UnityEngine;

public class CollectionWonScript : MonoBehaviour 
{
	public UIButton closeTrophyButton;
	public UITexture loadingImage;
	public UILabel description;
	
	public static CollectionWonScript instance = null;

	#region Initialization
	void Awake()
	{
		// A later copy destroys its own object, leaving the first one in instance.
		if(instance != null)
		{
			Destroy(gameObject);
			return;
		}
		
		instance = this;
	}
	
	void Start()
	{
		UIButtonMessage CloseTrophyButtonMessage = closeTrophyButton.gameObject.AddComponent<UIButtonMessage>();
		CloseTrophyButtonMessage.target = GameHud.GetInstance.gameObject;
		CloseTrophyButtonMessage.functionName = "CloseTrophyButtonOnClick";
		CloseTrophyButtonMessage.trigger = UIButtonMessage.Trigger.OnClick;
	}
	#endregion
	
	void OnEnable()
	{
		UtilScript.Log("Enabling collection won");
	}
	
	void OnDisable()
	{
        UtilScript.Log("Disabling collection won");
	}
}

//END Class
