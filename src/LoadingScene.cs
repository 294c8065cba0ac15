/*
 * Frees unused assets on wake, then swaps the loading panel for the menu panel on the game HUD;
 * with a time scale above 1.5 the swap is split across a yield.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LoadingScene : MonoBehaviour {

	public Transform loadingText;
	public GameHud gameHud;

	void Awake()
	{
		Singleton<BatchAssetUnloader>.GetInstance.UnloadUnusedAssets( 1.0f );
	}
	
	// Use this for initialization
	void Start () 
	{
		if(Time.timeScale > 1.5f)
		{
			StartCoroutine( RetryLoad() );
		}
		else
		{
			StartCoroutine( Load() );
		}
	}
	
	IEnumerator Load()
	{
		 gameHud.HidePanel(GameHud.Panels.LoadingPanel);
		 gameHud.ShowPanel(GameHud.Panels.MenuPanel, null, true);
		 yield break;
	}
	
	IEnumerator RetryLoad()
	{
		gameHud.HidePanel(GameHud.Panels.LoadingPanel);
		// A zero-second wait still yields, so the menu panel appears on a later frame than the
		// hide.
		yield return new WaitForSeconds(0.0f);
		gameHud.ShowPanel(GameHud.Panels.MenuPanel, null, true);
	}
}
