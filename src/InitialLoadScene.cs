/*
 * Shows a loading screen while the "Game" scene loads additively, and keeps this object alive
 * across scene loads so other code can reach it through the static instance. UpdateVisibility ORs
 * two flags: one held true only while the load runs, and one set by Show and Hide. It then loads
 * or releases the background texture and turns the whole object on or off. While the object is
 * active, Update animates the loading label on real time.
 */
using UnityEngine;
using System.Collections;

public class InitialLoadScene : MonoBehaviour {

	private static InitialLoadScene s_Instance = null;
	public static InitialLoadScene instance {
		get { return s_Instance; }
	}

	public UILabel loadingText;
	public Renderer loadImageRenderer;
	private Texture2D bgTexture;
	private Texture2D dummyTex;

	void Awake() {
		s_Instance = this;
		// Local user sign-in starts here; ProcessAuthentication only logs the outcome.
		Social.localUser.Authenticate (ProcessAuthentication);
	}

	static readonly string[] TextStates = {"Loading.", "Loading..", "Loading..."};
	int textState = 0;
	float lastTextUpdate = 0.0f;
	const float TextUpdateInterval = 0.2f;

	IEnumerator KillApp() {
		loadingText.text = "Killing to purge old version";
		loadingText.transform.localPosition = new Vector3(-2.0f, -5, 8.8600006f);
		yield return new WaitForSeconds(4.0f);
		
		Application.Quit();
	}
	
	void LoadBG()
	{
		// The 1x1 placeholder is made once and kept so UnloadBG has something to swap in; if
		// LoadBG never ran, UnloadBG assigns null instead.
		if (!dummyTex)
		{
			dummyTex = new Texture2D(1,1);
		}
		bgTexture = (Texture2D) Resources.Load("Textures/Loading1", typeof(Texture2D));
		loadImageRenderer.material.mainTexture = bgTexture;
	}
	
	void UnloadBG()
	{
		// Swapping in the placeholder and dropping the field leaves the background texture
		// unreferenced, so UnloadUnusedAssets can release it.
		loadImageRenderer.material.mainTexture = dummyTex;
		bgTexture = null;
		Resources.UnloadUnusedAssets();
	}

	void ProcessAuthentication(bool success){
			if (success) 
				UtilScript.Log("Social authentication succeeded in load scene....");
			else 
				UtilScript.Log("Social authentication FAILED in load scene....");
		}

	// Use this for initialization
	void Start () 
	{
		DontDestroyOnLoad(gameObject);
		
		StartCoroutine(Load());
	}
	
	IEnumerator Load()
	{
		if( killingApp )
		{
			yield break;		
		}
		gameObject.tag = "Untagged";
		this.name = "LoadingScreenCamera";
		showingInternally = true;
		AsyncOperation async = Application.LoadLevelAdditiveAsync("Game"); 
		yield return async;
		showingInternally = false;

		if (KeychainPrefs.GetInt("StartupCount", 0) == 0)
		{
			Invoke("UpdateVisibility", 0.02f); // Set to zero if you dont want to see the load screen at all
		}
		else
		{
			Invoke("UpdateVisibility", 1.4f);
		}
		
	}

	private bool showingInternally = false;
	private bool showingExternally = false;

	private bool killingApp = false;
	
	void UpdateVisibility()
	{
		// The screen stays up while either the scene load or an external Show holds it, so a Hide
		// during a load leaves it visible until the load ends.
		bool visible = (showingExternally || showingInternally);

		if (visible)
		{
			LoadBG();
		}
		else
		{
			UnloadBG();
		}
		gameObject.SetActiveRecursively(visible);
	}
	
	public void Show()
	{
		showingExternally = true;
		UpdateVisibility();
	}

	public void Hide()
	{
		showingExternally = false;
		UpdateVisibility();
	}
	
	void Update()
	{
		if( killingApp )
		{
			return;
		}

		// Real time keeps the dots moving whatever the time scale; with textState starting at 0,
		// the first tick shows "Loading..", then "Loading...", then wraps to "Loading.".
		if (Mathf.Abs(Time.realtimeSinceStartup - lastTextUpdate) > TextUpdateInterval)
		{
			textState++;
			if (textState >= TextStates.Length)
			{
				textState = 0;
			}
			loadingText.text = TextStates[textState];
			lastTextUpdate = Time.realtimeSinceStartup;
		}
	}
}
