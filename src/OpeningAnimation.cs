/*
 * Runs the opening cutscene that takes the game from the menu to a running start. Start caches
 * singletons and scene objects, and BackToMenu parks the player at the menu. PlayAnimation
 * launches PlayAnimationRoutine, which picks a zombie, long or short intro, zooms and sweeps the
 * camera, and starts parallel coroutines for sounds, subtitles, smoke, the window swap and the
 * house animation, all timed off the player's intro length. While the playing flag is set, Update
 * keeps the blob shadows under the characters. Restart re-initialises the game systems and resets
 * the house and window so the intro can run again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OpeningAnimation : MonoBehaviour
{
	
	PlayerController playerScript;
	public Chaser chaserScript;
	public GameHud gameHud;
	RingCollect ringCollect;
	public Transform chaserMasterJoint;
	PauseHandler pauseHandler;
	Transform player;
	public Transform chaser;
	public Animation houseAnimation;
	public Animation animationTrigger;
	public GameObject windowNotSmash;
	public GameObject windowSmash;
	CameraArm camArm;
	public ParticleSystem fallSmoke;
	public Transform chaserShadow;
	public Transform mainCam;
	public Transform mainCamPos;
	public bool showSubtitles = true;
	public CameraArm cameraArm;
	SoundManager soundManager;
	List<string> girlSounds;
	bool skip;
	bool playing;
	int lastChaserVO;
	int lastGirlfriendVO;
	public bool inIntro;
	
	public FatGuyScript fatGuy;
	bool fatGuyActive;
	
	public Vector3 originalPosition = new Vector3( -6.740494f, 6.15772f, 3.342785f );

	//idle position
	private Vector3 streakerMenuPosition = new Vector3( 0.0f, -1.5f, 1.0f );
	/// <summary>
	/// This start spot sits behind the menu spot on z (-5 against 1). StartGame moves the player
	/// here while its renderer is off.
	/// </summary>
	private Vector3 streakerStartPosition = new Vector3( 0.0f, -1.5f, -5.0f );
	
	public bool atMenu = true;
	
	/// <summary>
	/// PlayAnimationRoutine sets this flag and playZombieIntro once per intro. PlaySounds reads
	/// both later, so they must be decided before it starts.
	/// </summary>
	private bool playLongIntro;
	/// <summary>
	/// Subtitles maps this index to a line of text for the long intro's chaser taunt.
	/// </summary>
	private int longIntroChaserVOIndex = 7;
	private int longIntroGirlfriendVOIndex = 2;
	
	private bool playZombieIntro;
	public Transform[] zombieWaypoints;
	
	/// <summary>
	/// BackToMenu runs before the fields below are filled, which is why it calls the GetInstance
	/// accessors directly. References left empty in the inspector are looked up through
	/// ObjectFinder.
	/// </summary>
	public void Start()
	{
		BackToMenu();
		
		playerScript = PlayerController.GetInstance;
		ringCollect = RingCollect.GetInstance;
		player = playerScript.gameObject.transform;
		soundManager = SoundManager.GetInstance;
		pauseHandler = PauseHandler.GetInstance;
		
		camArm = FindObjectOfType( typeof( CameraArm ) ) as CameraArm;
		
		if(!houseAnimation)
			houseAnimation = ObjectFinder.mapping[ ObjectFinder.ObjectName.HouseAnimation ].GetComponent<Animation>();
		if(!windowNotSmash)
			windowNotSmash = ObjectFinder.mapping[ ObjectFinder.ObjectName.WindowNotSmash ];
		
		LoadSounds();
	}
	
	/// <summary>
	/// Detaches the game camera and shows the player running in place at the menu spot. Any
	/// equipped mount is shown in front at z 12.
	/// </summary>
	public void BackToMenu()
	{
		atMenu = true;
		GameHud.GetInstance.GameCamera.transform.parent = null;
		PlayerController.GetInstance.PlayRunAnimation();
		PlayerController.GetInstance.playerRenderer.enabled = true;
		PlayerController.GetInstance.transform.position = streakerMenuPosition;
		
		PowerupControl mount = PowerupManager.instance.GetCurrentMount();
		if (mount != null)
		{
			mount.Renderers( true );
			// A Pogo mount stands at y 0; every other mount is lifted to y 1.
			float yValue = mount.powerupType == PowerupManager.PowerupType.Pogo ? 0f : 1f;
			mount.transform.position = new Vector3( 0, yValue, 12 );
		}
	}
	
	/// <summary>
	/// Hides the player at the start spot, so it stays unseen until PlayAnimationRoutine re-enables
	/// the renderer after the camera zoom.
	/// </summary>
	public void StartGame()
	{
		atMenu = false;
		
		cameraArm.SetCameraPositionRotation();
		
		PlayerController.GetInstance.playerRenderer.enabled = false;
		PlayerController.GetInstance.transform.position = streakerStartPosition;
	}
	
	/// <summary>
	/// Stores a Resources path (folder plus clip name) for each AudioClip found, so clips can later
	/// be played by path. An empty folder gives an empty list.
	/// </summary>
	public void LoadSounds()
	{
		girlSounds = new List<string>();
		Object[] soundResources = Resources.LoadAll( "Sounds/VO/GirlfriendStart", typeof( AudioClip ) );
		for (int n = 0; n < soundResources.Length; n++)
		{
			girlSounds.Add( "Sounds/VO/GirlfriendStart/" + soundResources[ n ].name );
		}
	}
	
	/// <summary>
	/// Restart calls this to re-fetch mainCam from the HUD camera, reset the arm's rotation and
	/// clear gem particles.
	/// </summary>
	public void Init()
	{
		mainCam = GameHud.GetInstance.GameCamera.transform;
		cameraArm.transform.rotation = Quaternion.identity;
		GemParticleManager.instance.Reset();
	}
	
	public void PlayAnimation()
	{
		StartCoroutine( PlayAnimationRoutine() );
		NGUITools.SetActive( gameHud.inGameHud.pauseButton.gameObject, false );
	}
	
	/// <summary>
	/// Marks the long intro as seen, then chains the taunt, stairs, door and player line.
	/// WaitForSeconds runs on scaled time, so multiplying by Time.timeScale makes each wait last
	/// the clip's real length: a 2 s clip at timeScale 1.5 waits 3 scaled seconds, which is 2 real
	/// seconds.
	/// </summary>
	IEnumerator PlayLongIntro()
	{
		KeychainPrefs.SetInt( "SeenLongMaleIntro", 1 );
		float chaserTime = soundManager.PlaySoundFromResources( "Sounds/VO/Chaser/Male/09SndVO_MaleChaser_taunt9", SoundManager.SoundType.VO, 1, 1, 0 );
		StartCoroutine( Subtitles( chaserTime + 0.15f, longIntroChaserVOIndex, true ) );
		yield return new WaitForSeconds( (chaserTime + 0.15f) * Time.timeScale );
		
		float stairsTime = soundManager.PlaySoundFromResources( "Sounds/Game/SndGame_Stairs", SoundManager.SoundType.GameSounds, 1.0f, 1, 0 );
		yield return new WaitForSeconds( stairsTime * Time.timeScale );
		
		float doorTime = soundManager.PlaySoundFromResources( "Sounds/Game/SndGame_DoorOpen", SoundManager.SoundType.GameSounds, 1.0f, 1, 0 );
		// The door wait is cut 0.2 s short so the player line starts just before the door sound
		// ends.
		yield return new WaitForSeconds( (doorTime - 0.2f) * Time.timeScale );
		
		soundManager.PlaySoundFromResources( "Sounds/VO/Player/SndVO_MalePlayer_beehive", SoundManager.SoundType.VO, 1, 1, 0 );
	}
	
	/// <summary>
	/// Sets the camera to pitch 25 and yaw 160. The chaser walks from waypoint 0 to 1 over 3 s,
	/// turns from yaw 180 to 90 over 0.3 s, then walks to waypoint 2 over 2 s while the camera pans
	/// to yaw 145. This needs at least three waypoints.
	/// </summary>
	IEnumerator ZombieIntro()
	{
		KeychainPrefs.SetInt( "SeenLongZombieIntro", 1 );
		
		Quaternion rotation = Quaternion.identity;
		rotation.eulerAngles = new Vector3( 25, 160, 0 );
		mainCam.rotation = rotation;
		
		chaser.position = zombieWaypoints[0].position;
		chaser.rotation = zombieWaypoints[0].rotation;
		chaserScript.myRenderer.enabled = true;
		chaserScript.LoadAndPlayAnimation( "chaserzombierun", 1 );
		
		float startTime = Time.time;
		while (Time.time - startTime < 3)
		{
			chaser.position = Vector3.Lerp( zombieWaypoints[0].position, zombieWaypoints[1].position, (Time.time - startTime) / 3 );
			yield return new WaitForEndOfFrame();
		}
		// The last loop frame stops short of t = 1, so the position is snapped to the exact
		// endpoint.
		chaser.position = zombieWaypoints[1].position;
		
		startTime = Time.time;
		while (Time.time - startTime < 0.3f)
		{
			rotation.eulerAngles = new Vector3( 0, Mathf.Lerp( 180, 90, (Time.time - startTime) / 0.3f ), 0 );
			chaser.rotation = rotation;
			yield return new WaitForEndOfFrame();
		}
		chaser.rotation = zombieWaypoints[1].rotation;
		
		startTime = Time.time;
		while (Time.time - startTime < 2)
		{
			rotation.eulerAngles = new Vector3( 25, Mathf.Lerp( 160, 145, (Time.time - startTime) / 2 ), 0 );
			mainCam.rotation = rotation;
			
			chaser.position = Vector3.Lerp( zombieWaypoints[1].position, zombieWaypoints[2].position, (Time.time - startTime) / 2 );
			yield return new WaitForEndOfFrame();
		}
		
		// Hides the chaser and parks it at its start spot, so the regular intro can take over from
		// there.
		chaserScript.myRenderer.enabled = false;
		chaser.position = new Vector3( 0f, -1.5f, -7.667566f );
		chaser.rotation = Quaternion.identity;
		rotation.eulerAngles = new Vector3( 25, 145, 0 );
		mainCam.rotation = rotation;
		
		float doorCrashTime = soundManager.PlaySoundFromResources( "Sounds/Game/SndGame_DoorCrash", SoundManager.SoundType.GameSounds, 1.0f, 1, 0 );
		
		yield return new WaitForSeconds( doorCrashTime );
		
		// Integer Random.Range excludes its upper bound, so this picks taunt 1, 2 or 3.
		soundManager.PlaySoundFromResources( "Sounds/VO/Chaser/Zombie/Taunt/SndVO_ZombieChaser_taunt" + UnityEngine.Random.Range( 1, 4 ), SoundManager.SoundType.VO, 1, 1, 0 );
		StartCoroutine( gameHud.ShowMessage( "Braaaaaaains!", GameHud.ChaseFaceType.zombie, 2 ) );
		
		yield return new WaitForSeconds( 1.5f );
	}
	
	public IEnumerator PlayAnimationRoutine()
	{
		inIntro = true;
		gameHud.inMainMenu = false;
		
		// Unparenting lets the zoom move the camera in world space, independent of the camera arm.
		mainCam.parent = null;
		
		if (UtilScript.isShittyDevice())
			chaserScript.MakeShittyShader();
		
		// The subtitle option is read again at the start of each intro.
		showSubtitles = gameHud.optionsPanelScript.IsSubtitlesActive;
		
		StartGame();
		soundManager.StopMusic();
		
		PowerupManager.instance.InitMountAndPowerups( false );

		var playerScript = player.GetComponent<PlayerController>();
		
		playerScript.playingOpenAnim = true;
		playerScript.BeforeIntro();
		
		// The fat guy appears in about 10% of runs, only once StartupCount is at least 5, and
		// never with the zombie chaser.
		fatGuyActive = Random.value < 0.1f && !(KeychainPrefs.GetInt( "StartupCount" ) < 5);
		if (chaserScript.zombieChaser)
			fatGuyActive = false;
		fatGuy.Enable( fatGuyActive );
		
		if (mainCam == null)
		{
			mainCam = UnityEngine.Camera.main.transform;
		}
		
		// Loads the house intro clip and rewinds it to its first frame before the cutscene begins.
		StartCoroutine( LoadAndResetHouseAnimation() );
		
		// The long intro plays on the tutorial or the first time, and only for a default,
		// non-zombie chaser. The zombie intro follows the same rule for the zombie chaser, so the
		// two never both apply.
		playLongIntro = ( Singleton<TileGenerator>.GetInstance.tutorialActive || KeychainPrefs.GetInt( "SeenLongMaleIntro", 0 ) == 0 ) && chaserScript.defaultChaser && !chaserScript.zombieChaser;
		playZombieIntro = chaserScript.zombieChaser && (Singleton<TileGenerator>.GetInstance.tutorialActive || KeychainPrefs.GetInt( "SeenLongZombieIntro", 0 ) == 0);
		
		if (playZombieIntro)
			yield return StartCoroutine( ZombieIntro() );
		
		if (playLongIntro)
		{
			StartCoroutine( PlayLongIntro() );
		}
		else if (!chaserScript.zombieChaser)
		{
			int numClipsToPlay = 5;
			if (playerScript.currStreaker.Contains( "HotBlonde" ))
				numClipsToPlay = 5;
			// The stored value is passed back in on the next intro. The taunt index counts from
			// the end of tauntSounds: with 12 taunts and a value of 2, index 9 is used.
			lastChaserVO = playerScript.GetRandomVO( numClipsToPlay, lastChaserVO );
			int randomIndex = chaserScript.tauntSounds.Count - lastChaserVO - 1;
			string startSound = chaserScript.tauntSounds[ randomIndex ];
			if (chaserScript.defaultChaser)
			{
				float length = soundManager.PlaySoundFromResources( startSound, SoundManager.SoundType.VO, 1, 1, 0 );
				StartCoroutine( PlayIntroVO( length ) );
			}
		}
		
		if( playLongIntro )
		{
			// The long zoom takes 150 steps of 1/60 (2.5 units) about 0.075 s apart. The short
			// zoom takes 50 steps (about 0.83 units), then hands 100 more steps to
			// FinishCameraZoom, which runs alongside the cutscene.
			for (int n = 0; n < 150; ++n)
			{
				yield return new WaitForSeconds( 0.075f );
				mainCam.Translate( ( 1f / 60f ) * Vector3.forward );
			}
		}
		else
		{	
			for (int n = 0; n < 50; ++n)
			{
				yield return new WaitForSeconds( 0.02f );
				mainCam.Translate( ( 1f / 60f ) * Vector3.forward );
			}	

			StartCoroutine( FinishCameraZoom() );
		}
		
		// This flag turns on the shadow placement in Update.
		playing = true;
		
		chaserScript.IntroAnimation();
		chaserScript.dead = false;
		// The returned intro length is the base time for PlaySounds, the gnome voice line and the
		// wait below.
		float timeToWait = playerScript.IntroAnimation();
		
		StartCoroutine( WaitForSmoke() );
		StartCoroutine( PlayHouseAnimation() );
		
		playerScript.playerRenderer.enabled = true;
		chaserScript.ActivateRenderers( true );
		
		StartCoroutine( PlaySounds( timeToWait ) );
		if (!chaserScript.defaultChaser)
			StartCoroutine( PlayIntroGnomeVO( timeToWait ) );
		
		yield return new WaitForSeconds( timeToWait );
		
		if( playLongIntro )
			yield return new WaitForSeconds( 0.1f * timeToWait );
		
		playerScript.RunAfterIntro();
		chaserScript.RunAfterIntro();
		// Stays -1 until step 120, then flips to 1, which reverses the direction of the per-step
		// pitch change.
		float turnDir = -1f;
		{
			float originalTimeScale = Time.timeScale;
			// This is a 160-step run-out. Steps 0 to 79 slide the camera and chaser forward 0.08
			// per step. From step 80 the camera's yaw turn grows until step 139 and then eases to
			// zero at 160, while the chaser moves 0.1 per step. The player always moves 0.09 per
			// step.
			for (int i = 0; i < 160; i++)
			{
				if (i < 61)
				{
					// Ramps time scale from half the original toward the full value: at i = 60,
					// 0.5 + 60/120 = 1.0 times the original. Later steps keep that value.
					Time.timeScale = (originalTimeScale / 2f) + ((i / 120f) * originalTimeScale);
				}
				
				// From step 120 the camera closes on mainCamPos. The step size rises to 0.47 ×
				// 29/40 ≈ 0.34 at step 148, then falls to 0.47 × 1/14 at step 159.
				if (i > 119)
				{
					turnDir = 1f;
					if (i < 149)
					{
						mainCam.position = Vector3.MoveTowards( mainCam.position, mainCamPos.position, 
							0.47f * ( ( (float)i - 119 ) / 40 ) );
					}
					else
					{
						mainCam.position = Vector3.MoveTowards( mainCam.position, mainCamPos.position, 
							0.47f * ( ( 160f - i ) / 14 ) );
					}
					
				}

				if (i > 79)
				{
					Quaternion tempRot = mainCam.rotation;
					if (i < 139)
					{
						tempRot.eulerAngles -= new Vector3( turnDir * 0.8f, 4.7f * ( ( (float)i - 79 ) / 80 ), 0 );
					}
					else
					{
						tempRot.eulerAngles -= new Vector3( turnDir * 0.8f, 4.7f * ( ( 160f - i ) / 24 ), 0 );
					}
					
					mainCam.rotation = tempRot;
					chaser.Translate( 0, 0, 0.1f );
				}
				else
				{
					mainCam.Translate( 0, 0, 0.08f, Space.World );
					chaser.Translate( 0, 0, 0.08f );
				}
				player.Translate( 0, 0, 0.09f );
				
				// The routine waits every second step, or every fourth when skip is set, so a skip
				// halves the number of waits.
				if (!skip)
				{
					if (i % 2 == 0)
						yield return new WaitForSeconds( 0.01f );
				}
				else
				{
					if (i % 4 == 0)
						yield return new WaitForSeconds( 0.01f );
				}
			}
		}
		
		//skip to exact end camera position
		mainCam.position = mainCamPos.position;
		// The per-step moves only approximate the target, so the camera is snapped to mainCamPos.
		// It is then parented to the arm, and the arm is aligned with the player on x and z while
		// keeping its height.
		mainCam.rotation = mainCamPos.rotation;
		mainCam.parent = cameraArm.transform;
		cameraArm.transform.position = new Vector3( player.position.x, cameraArm.transform.position.y, player.position.z );
		playerScript.SetStartVars();
		// This overrides the ramped value with the fixed speed used for the run.
		Time.timeScale = 1.5f;
		skip = false;
		playerScript.dead = false;
		
		
		StartCoroutine( gameHud.FinishStarting() );
		
		
		playing = false;
		playerScript.playingOpenAnim = false;
		playerScript.lastTutorialPosition = new Vector3( 0f, -1.5f, 20f );
		playerScript.lastTutorialState = 1;
		player.GetComponent<InputHandler>().CancelInputFromIntro(); //cancel input that was queued from the intro
		// Uses real time, so the run timer ignores the time-scale changes above.
		gameHud.runStartTime = Time.realtimeSinceStartup;
		TruckAdControl.instance.trucksActuallySeen = 0;
		ringCollect.currRings = 0; //pickup
		gameHud.inGameHud.UpdateGemText( 0 );
		
		inIntro = false;
		cameraArm.SetInitialCameraPos();
		
		fatGuy.Enable( false );
	}
	
	/// <summary>
	/// Behind z -6.4 each shadow projector is raised to y -1; elsewhere it sits at -1.45. Each
	/// projector follows its master joint on x and z.
	/// </summary>
	void Update()
	{
		if (playing)
		{
			//fix shadow scale so it doesnt go >4
			float yVal = playerScript.playerMasterJoint.position.z < -6.4f ? -1 : -1.45f;
			playerScript.blobShadowProjector.position = new Vector3(
			  playerScript.playerMasterJoint.position.x,
			  yVal,
			  playerScript.playerMasterJoint.position.z
			);
			
			playerScript.blobShadowProjector.renderer.enabled = true;
			
			yVal = chaserMasterJoint.position.z < -6.4f ? -1 : -1.45f;
			
			chaserShadow.renderer.enabled = true;
			chaserShadow.position = new Vector3( chaserMasterJoint.position.x, yVal, chaserMasterJoint.position.z );
		}
	}
	
	IEnumerator PlayIntroVO( float timeToWait )
	{
		// Waits the taunt's real length plus half a second before starting the music.
		yield return new WaitForSeconds( (timeToWait + 0.5f) * Time.timeScale );
		soundManager.PlayMusic( gameHud.musicIntro, gameHud.musicLoop );
		//wait until voice clip has ended to play dialog bubble
		yield return new WaitForSeconds( 1 );//clip length
		playerScript.lookBackTimer = -1000;
	}
	
	/// <summary>
	/// Chooses the text by index, with separate tables for the HotBlonde streaker and other
	/// streakers. An index with no entry leaves the text empty. Nothing is shown unless chaser is
	/// true.
	/// </summary>
	IEnumerator Subtitles( float waitTime, int index, bool chaser )
	{
		if (!showSubtitles) yield break;
		
		string subText = string.Empty;
		
		bool female = playerScript.currStreaker.Contains( "HotBlonde" );
		if (chaser && female)
		{
			if (index == 0)
			{
				subText = "Come back here, sweet buns!";
			}
			
			if (index == 1)
			{
				subText = "I'm gonna squish you like a bug!";
			}
			
			if (index == 4)
			{
				subText = "I'll teach you to mess with my snookums!";
			}
			
			if (index == 5)
			{
				subText = "These boots are made for stompin'!";
			}
			
			if (index == 8)
			{
				subText = "Hey! Those aren't your panties!";
			}
			
			if (index == 9)
			{
				subText = "You said you were clam diggin'!";
			}
			
			if (index == 10)
			{
				subText = "Where is that home wrecker?";
			}
			
			if (index == 11)
			{
				subText = "I'm home!";
			}
			
			if (index == 12)
			{
				subText = "Hey! Why do I hear the bed squeakin'?";
			}
		}
		
		if (chaser && !female)
		{
			if (index == 0)
			{
				subText = "That bread cost me 5 bucks";
			}
			
			if (index == 4)
			{
				subText = "That was my breakfast";
			}
			
			if (index == 5)
			{
				subText = "Give me back my bread";
			}
			
			if (index == 7)
			{
				subText = "Hey What You're doing in my kitchen";
			}
			
			if (index == 8)
			{
				subText = "My mom will be mad at me";
			}
			
			if (index == 9)
			{
				subText = "I don't have any food left";
			}
			
			if (index == 10)
			{
				subText = "Ok... where is he?";
			}
			
			if (index == 11)
			{
				subText = "Hey! Why are there clothes\non the stairs?";
			}
		}
		
		if (chaser)
		{
			StartCoroutine( gameHud.ShowMessage( subText, GameHud.ChaseFaceType.male, waitTime ) );
		}
	}

	/// <summary>
	/// Adds 100 forward steps of 1/60 (about 1.67 units) at 0.02 s intervals, about 2 scaled
	/// seconds in all.
	/// </summary>
	IEnumerator FinishCameraZoom()
	{
		for( int i = 0; i < 100; ++i )
		{
			mainCam.Translate( ( 1f / 60f ) * Vector3.forward );
			yield return new WaitForSeconds( 0.02f );
		}
	}
	
	/// <summary>
	/// Adds the trigger clips to animationTrigger, then uses their lengths as chained timers for
	/// the window swap, the landing smoke and the run smoke. Dividing by 0.75 stretches each wait
	/// by a third, so a 1.5 s clip waits 2 s. The waits add up in sequence.
	/// </summary>
	IEnumerator WaitForSmoke()
	{
		
		Animation animationsToLoad = (Animation)Resources.Load("Animations/AnimationTriggers", typeof( Animation ) );
		foreach (AnimationState state in animationsToLoad)
		{
			animationTrigger.AddClip( state.clip, state.clip.name );
		}
		
		yield return new WaitForSeconds( animationTrigger["windowSmash"].length / 0.75f );//enough time for character to smash through
		if(windowNotSmash)
			windowNotSmash.SetActiveRecursively( false );
		if(windowSmash)
			windowSmash.SetActiveRecursively( true );
		yield return new WaitForSeconds( animationTrigger["landingPoof"].length / 0.75f );//2.33 / 0.75 is approx when looks right and doesnt skip past frames when the timescale is adjusted
		fallSmoke.Emit( 10 );
		yield return new WaitForSeconds( animationTrigger["runningPoof"].length / 0.75f );
		animationsToLoad = null;
		StartCoroutine( playerScript.PlayParticleAndDie( playerScript.runSmoke, 10 ) );
		
	}
	
	/// <summary>
	/// Each wait is a fraction of animationTime. With 4 s and the short path: window smash at 0.4
	/// s, thud at 1.2 s, door slam at 1.6 s, chaser line at 3.2 s. The long path adds 0.4 s more
	/// before the thud.
	/// </summary>
	IEnumerator PlaySounds( float animationTime )
	{
		if( playZombieIntro )
			soundManager.PlaySoundFromResources( playerScript.yellSoundPath , SoundManager.SoundType.GameSounds, 1, 1, 0 );
		
		yield return new WaitForSeconds( 0.1f * animationTime );
		
		soundManager.PlaySoundFromResources( "Sounds/Game/SndGame_WindowSmash", SoundManager.SoundType.GameSounds, 1.0f, 1, 0 );
		if (fatGuyActive)
			fatGuy.animation.Play( "startled" );
		
		yield return new WaitForSeconds( 0.1f * animationTime );
		
		if( playLongIntro )
		{
			float stairsTime = soundManager.PlaySoundFromResources( "Sounds/Game/SndGame_StairsDown", SoundManager.SoundType.GameSounds, 1.5f, 1, 0 );
			
			// The long path slows the house, player and chaser intro clips together to keep them
			// in step, then raises all three to 0.7.
			houseAnimation["intro"].speed = 0.35f;
			playerScript.modelOffset.animation["intro"].speed = 0.35f;
			chaserScript.animation["intro"].speed = 0.35f;
			
			yield return new WaitForSeconds( 0.2f * animationTime );
			
			houseAnimation["intro"].speed = 0.7f;
			playerScript.modelOffset.animation["intro"].speed = 0.7f;
			chaserScript.animation["intro"].speed = 0.7f;
		}
		else
		{
			yield return new WaitForSeconds( 0.1f * animationTime );
		}
		
		// Random.Range(0, 3) gives 0 to 2, so thudIndex is 1 to 3.
		int thudIndex = 1 + Random.Range( 0, 3 );
		soundManager.PlaySoundFromResources( "Sounds/Game/SndGame_Thud" + thudIndex, SoundManager.SoundType.GameSounds, 0.8f, 1, 0 );
		
		yield return new WaitForSeconds( 0.1f * animationTime );
		
		// The long intro never runs PlayIntroVO, so its music starts here instead.
		if ( playLongIntro )
			soundManager.PlayMusic( gameHud.musicIntro, gameHud.musicLoop );
		
		SoundManager.GetInstance.PlaySoundFromResources( "Sounds/Game/SndGame_DoorSlam", SoundManager.SoundType.GameSounds, 0.5f, 1, 0 );
		
		yield return new WaitForSeconds( 0.4f * animationTime );
		
		if (chaserScript.zombieChaser)
		{
			soundManager.PlaySoundFromResources( "Sounds/VO/Chaser/Zombie/Taunt/SndVO_ZombieChaser_taunt" + UnityEngine.Random.Range( 1, 4 ), SoundManager.SoundType.VO, 1, 1, 0 );
			StartCoroutine( gameHud.ShowMessage( "Braaaaaaains!", GameHud.ChaseFaceType.zombie, 2 ) );
			yield return new WaitForSeconds( 0.1f );
			soundManager.PlayMusic( gameHud.musicIntro, gameHud.musicLoop );
		}
		else if (chaserScript.defaultChaser)
		{
			SoundManager.GetInstance.PlaySoundFromResources( "Sounds/VO/Chaser/SndVO_MaleChaser_growl", SoundManager.SoundType.VO, 0.5f, 0.9f, 0 );
		}
	}
	
	/// <summary>
	/// Runs only for non-default chasers. The fourth sound argument and the subtitle text both
	/// depend on gnomeHerd. Both durations are multiplied by Time.timeScale, so they match the
	/// clip's real length before the music starts.
	/// </summary>
	IEnumerator PlayIntroGnomeVO( float animationTime )
	{
		yield return new WaitForSeconds( 0.6f * animationTime );
		float gnomeTime = SoundManager.GetInstance.PlaySoundFromResources( "Sounds/Game/SndGame_GnomeCheer", SoundManager.SoundType.VO, 1, chaserScript.gnomeHerd ? 1 : 0.3f, 0 );
		if (showSubtitles)
			StartCoroutine( gameHud.ShowMessage( chaserScript.gnomeHerd ? "He he he he he..." : "Haw haw hawwww...", GameHud.ChaseFaceType.gnome, gnomeTime * Time.timeScale ) );
		yield return new WaitForSeconds( gnomeTime * Time.timeScale );
		soundManager.PlayMusic( gameHud.musicIntro, gameHud.musicLoop );
	}
	
	IEnumerator LoadAndResetHouseAnimation()
	{
		//load intro animation for the house
		Animation animationToLoad = (Animation)Resources.Load("Animations/House/intro", typeof( Animation ) );
		// Each call adds the clip again under its own name. PlayHouseAnimation later removes it.
		houseAnimation.AddClip( animationToLoad.clip, animationToLoad.clip.name );
		
		houseAnimation.Play( "intro" );
		yield return new WaitForEndOfFrame(); //need to wait one frame for animation to start before we can stop it
		// Stopping after one frame leaves the house posed at the clip's first frame.
		houseAnimation.Stop();
	}
	
	/// <summary>
	/// The tutorial state is reset before TileGenerator.Init runs. The player, chaser, HUD, rings,
	/// this object and the pause handler are then re-initialised, and the house, window, shadows
	/// and chaser renderers are put back to their pre-intro state.
	/// </summary>
	public void Restart( bool cleanSounds = true, bool resetCam = true )
	{
		Singleton<TileGenerator>.GetInstance.tutorialState = 0;
		camArm.StopShaking();
		Singleton<TileGenerator>.GetInstance.Init();
		playerScript.Init();
		chaserScript.Init();
		gameHud.Init();
		playerScript.GetComponent<RingCollect>().Init();
		Init();
		pauseHandler.Init();
		if( cleanSounds ) soundManager.CleanAllSources();
		StartCoroutine( LoadAndResetHouseAnimation() );
		if(windowNotSmash)
			windowNotSmash.SetActiveRecursively( true );
		if(windowSmash)
			windowSmash.SetActiveRecursively( false );
		
		playerScript.blobShadowProjector.renderer.enabled = false;
		chaserShadow.renderer.enabled = false;
		
		chaserScript.ActivateRenderers( false );
	}
	
	IEnumerator PlayHouseAnimation()
	{	
		Animation animationToLoad = (Animation)Resources.Load("Animations/House/intro", typeof( Animation ) );
		houseAnimation.AddClip( animationToLoad.clip, animationToLoad.clip.name );
		
		houseAnimation[ "intro" ].speed = 0.7f;
		houseAnimation.Play( "intro" );
		
		// Length is measured at speed 1, and at 0.7 speed playback takes about 1.43 times as long.
		// A 3 s clip therefore plays for about 4.29 s, and the clip is removed at 6 s.
		yield return new WaitForSeconds( houseAnimation["intro"].length * 2 );
		houseAnimation.RemoveClip( animationToLoad.clip );
	}
}
