/*
 * Holds three public strings, a product id, an app id and an API key; its lifecycle methods have
 * empty bodies.
 */
using UnityEngine;

public class GameInitialization : MonoBehaviour {

    public string PROD_ID = "YOUR_PROD_ID";
    public string APP_ID = "YOUR_APP_ID";
	public string API_KEY =  "YOUR_API_KEY";

	// Use this for initialization
	void Awake () {
	}
	
	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	}
}
