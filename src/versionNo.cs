/*
 * Keeps the latest instance in a static field on wake; SetText writes "v" plus the app version
 * into the UILabel on the same object.
 */
using UnityEngine;

public class VersionNo : MonoBehaviour {
	private UILabel text;
	
	private static VersionNo myInstance;
	public static VersionNo GetInstance
	{
		get { return myInstance; }
	}
	// Use this for initialization
	void Awake () {
		myInstance = this;	
	}
	
	void Start () {
			
	}
	
	public void SetText(){
	
		string versionText = "v" + FLU.Platform.getAppVersion();

		GetComponent<UILabel>().text = versionText;
	}
}
