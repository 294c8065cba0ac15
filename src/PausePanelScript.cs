/*
 * Each time the pause panel is enabled, fills its labels with the current score, distance,
 * multiplier and ring count, coloured with NGUI colour tags.
 */
using UnityEngine;

public class PausePanelScript : MonoBehaviour {
	
	public UILabel distanceText;
	public UILabel ringText;
	public UILabel scoreText;
	public UILabel multiplierText;

	public GameHud gameHud;
	public PlayerController player;
	private TileGenerator tileGenerator;

	// Use this for initialization
	void Start () 
	{
		player = Singleton<PlayerController>.GetInstance;
	}
	
	void OnEnable () 
	{
		// OnEnable can run before Start, so the player is fetched here too when Start has not set
		// it yet.
		if(player == null)
			player = Singleton<PlayerController>.GetInstance;
		
		// setup the label colors
		string yellowColorHex = "[" + NGUITools.EncodeColor(Color.yellow) + "]";
		string whiteColorHex = "[" + NGUITools.EncodeColor(Color.white) + "]";
		string blueColorHex = "[" + NGUITools.EncodeColor(new Color(0.1921569f, 0.6588235f, 1.0f, 1.0f)) + "]";
		
		// Casting to int drops the fraction, so a score of 1234.9 shows as 1234.
		scoreText.text = yellowColorHex + ((int)(gameHud.currScore)).ToString();
		distanceText.text = yellowColorHex + ((int)(player.Distance)) + "<";
		multiplierText.text = yellowColorHex + gameHud.multiplier.ToString() + "*";
		ringText.text = whiteColorHex + ">  " + blueColorHex + ((int)player.GetComponent<RingCollect>().currRings);
	}
}
