#define GLOBAL_DEBUGGING_ENABLED
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System.Linq;



/// <summary>
/// Single instance reached through Singleton&lt;PlayerController&gt;; Awake returns early through
/// SingletonFailure, so a rejected duplicate never loads animation data.
/// </summary>
public class PlayerController : Singleton<PlayerController> 
{
    public const string PLAYER_TAG = "Player";
    /// <summary>
    /// Blend rate for CheckTilt: each physics step the filtered tilt moves tiltFilter × deltaTime
    /// of the way toward the new reading, so with a 0.02 s step it closes 10% of the gap.
    /// </summary>
    private const float tiltFilter = 5f;
    /// <summary>
    /// Scales raw device x acceleration into lane units before filtering; a 0.25 g lean becomes
    /// 1.5, which is already the edge of the clamp in CheckTilt.
    /// </summary>
    private const float tiltAccelScale = 6f;

    public UILabel highScoreText;
    /// <summary>
    /// While true, GradualShift stops moving the body sideways. Pit and car-top deaths set it so
    /// the body stays where the death clip expects it; Init, TutorialReset, GameOverTimeOut and
    /// GameOver clear it.
    /// </summary>
    public bool pauseShift;
    /// <summary>
    /// Interstitial created and first requested in Awake; GameOver shows it when it has loaded and
    /// otherwise asks for a new load with the same request.
    /// </summary>
    public GoogleMobileAds.Api.InterstitialAd interstatialAD;
    public GoogleMobileAds.Api.AdRequest request;
    /// <summary>
    /// Streaker resource folder name; it selects the mesh, material, voice folder, bra offset and
    /// chaser sounds, and LoadStreaker falls back to SkinnyGuy when it is null.
    /// </summary>
    public string currStreaker;
    private GameHud gameHud;
    private InputHandler inputHandler;
    private SoundManager soundManager;
    private PauseHandler pauseHandler;
    private CameraArm myCam;
    /// <summary>
    /// Slides started since the last jump or butt-fire finish; when a third one in a row is
    /// running, Slide lights the butt fire.
    /// </summary>
    [HideInInspector] public int slideCount;
    public Chaser originalChaser;
    [HideInInspector] public bool dead;
    /// <summary>
    /// True while a shove or stumble is moving the body: CheckTilt ignores tilt and GradualShift
    /// uses its shorter smoothing time.
    /// </summary>
    [HideInInspector] public bool tripping;
    [HideInInspector] public bool restarting;
    /// <summary>
    /// When true, FlameButtOn and FlameButtAnimation do nothing; OnCollisionEnter also reads it to
    /// decide whether a new powerup may be taken.
    /// </summary>
    [HideInInspector] public bool anyPowerUpActive;
    public ParticleEmitter boostFlames;
    public Transform modelOffset;
    public Transform headEndJoint;
    public Transform braPrefab;
    /// <summary>
    /// Bra left on the head by a clothesline hit; while it exists GetCurrentRunAnim picks
    /// beehiveStumble.
    /// </summary>
    [HideInInspector] public Transform braInstantiated;
    public Transform headJoint;
    public Transform beehivePrefab;
    /// <summary>
    /// Beehive stuck on the head by OnHitBeehive; while it exists LateUpdate can shrink the head
    /// joint and GetCurrentRunAnim picks beehiveStumble.
    /// </summary>
    [HideInInspector] public Transform beehiveInstantiated;
    private bool bigHead;
    [HideInInspector] public bool beehiveHead;
    /// <summary>
    /// Beehive hat from the equipped fun item, parented under the head joint's parent; unlike
    /// beehiveInstantiated it lasts the whole run and is removed only by LoadStreaker or
    /// UnloadHeadModes.
    /// </summary>
    private Transform permanentBeehive;
    private bool afroHead;
    private bool smallHead;
    /// <summary>
    /// Set during HeadStuckInFence so LateUpdate stretches the neck tenfold and squashes the head
    /// to compensate.
    /// </summary>
    private bool stretchNeck;
    public Renderer fenceHole;
    public Transform spineBottom;
    private Transform bananaPeel;
    public Transform bananaPrefab;
    public Transform footJoint;
    private Transform paintBucket;
    public Transform paintBucketPrefab;
    public Transform kneeJoint;
    public Animation _animation;
    /// <summary>
    /// World z of the model, captured in Init.
    /// </summary>
    [HideInInspector] public float originalPosition;
    /// <summary>
    /// Added to runSpeed every physics step once Distance passes 500, until maxSpeed is reached;
    /// taken from the equipped game mode in Init.
    /// </summary>
    private float runSpeedIncrease;
    [HideInInspector] public float verticalSpeed;
    /// <summary>
    /// Last filtered tilt value; CheckTilt blends from it, so one noisy reading moves the lane only
    /// a little.
    /// </summary>
    private float prevAccel;
    /// <summary>
    /// Desired sideways offset from the tile centre line in lane units, positive to the player's
    /// right. Tilt keeps it within ±1.5, wall scrapes and shoves set it straight to ±1.5, and
    /// GradualShift chases it.
    /// </summary>
    public float targetShift;
    /// <summary>
    /// Velocity state owned by Vector3.SmoothDamp in GradualShift; Init zeroes it so a new run
    /// starts without leftover drift.
    /// </summary>
    private Vector3 tiltVelocity;
    /// <summary>
    /// Count of Slide coroutines past their entry check, 0 meaning not sliding. Jumps, stumbles,
    /// banana, paint and hydrant hits force it back to 0 after stopping the named Slide coroutine.
    /// </summary>
    [HideInInspector] public int sliding;
    public Transform playerModel;
    public ParticleEmitter buttSparks;
    public ParticleEmitter buttSmoke;
    public ParticleEmitter buttFire;
    public ParticleEmitter buttFireSmoke;
    public ParticleSystem dustParticle;
    public ParticleSystem starParticle;
    public ParticleSystem lightningParticle;
    public ParticleSystem leaveParticle;
    public ParticleSystem runSmoke;
    public ParticleSystem coinParticle;
    public ParticleSystem waterParticle;
    public ParticleSystem woodParticle;
    public ParticleSystem envelopeParticle;
    public ParticleSystem mowerSparks1Particle;
    public ParticleSystem mowerSparks2Particle;
    /// <summary>
    /// Time.time after which the next envelope puff plays for the mail streaker; each puff pushes
    /// it 5 to 15 s ahead.
    /// </summary>
    private float envelopeTimer;
    private bool playEnvelope;
    /// <summary>
    /// Values below -101 trigger a look back in FixedUpdate; below -500 it plays a run-away line
    /// instead of the yell, and the timer returns to 0 either way.
    /// </summary>
    [HideInInspector] public float lookBackTimer;
    public Transform buttFireControl;
    /// <summary>
    /// Remaining slide loop passes. Slide sets it to 2 every time it is started, even while a slide
    /// is already running, so a new swipe down stretches the current slide; FlameButtAnimation
    /// stops whenever it sees it above 0.
    /// </summary>
    [HideInInspector] public int slideTimer;
    private Vector3 originalPos;
    [HideInInspector] public RingCollect ringCollector;
    private bool censorOn;
    public Transform playerMasterJoint;
    public SkinnedMeshRenderer playerRenderer;
    public Material origMaterial;
    public Material alphaMaterial;
    public Material blackMaterial;
    public Material invisibleMaterial;
    private int best;
    [HideInInspector] public int bestDist;
    [HideInInspector] public int totalDist;
    /// <summary>
    /// Set once a Last Run tombstone has been placed so FixedUpdate does not request it again this
    /// run; bestRunShown works the same for the Best Run stone.
    /// </summary>
    [HideInInspector] public bool lastRunShown;
    [HideInInspector] public int lastRunDist;
    [HideInInspector] public bool bestRunShown;
    [HideInInspector] public int bestRunDist;
    /// <summary>
    /// Best score loaded in Init; FixedUpdate sets it to -1 after showing the new-high-score banner
    /// so the banner appears once per run.
    /// </summary>
    private float highScore;
    public int bucksCollected;
    public int spinsCollected;
    /// <summary>
    /// Offset subtracted by Distance; TutorialDelay sets runDistance to it so Distance reads 0
    /// after a tutorial retry.
    /// </summary>
    public float startDistance;
    private float runDistance;
    /// <summary>
    /// Gate for daily distance credit: the next 10 m award needs Distance above it, and each award
    /// sets it to Distance + 1 so the several physics steps sharing the same whole meter count only
    /// once.
    /// </summary>
    private float dailyDistanceTracker;
    [HideInInspector] public bool connectedToNTP;
    private float dailyDistance;
    /// <summary>
    /// When true, every daily 10 m award also feeds DailyDistanceSpins.
    /// </summary>
    [HideInInspector] public bool showFreeSpins;
    private float dailyDistanceSpins;
    private float dailyDistanceTotal;
    /// <summary>
    /// Most recent swipe, held for 0.3 s by QueueAction so a jump, slide or turn swiped slightly
    /// early still fires when the player lands or reaches the turn.
    /// </summary>
    [HideInInspector] public PlayerController.Action queuedAction;
    [HideInInspector] public TurnOrLaneOrientation lastTurn;
    /// <summary>
    /// Number of QueueAction coroutines still alive; only the last one to expire clears
    /// queuedAction.
    /// </summary>
    private int numActionsQueued;
    /// <summary>
    /// Clips that LoadAnimationEvents has already given their events.
    /// </summary>
    private HashSet<AnimationClip> clipsWithEvents = new HashSet<AnimationClip>();
    private Vector3 prevPosition;
    [HideInInspector] public int tutorialFails;
    public Transform masterJoint;
    public Transform blobShadowProjector;
    private Transform myTransform;
    /// <summary>
    /// Per-step movement history; FixedUpdate shifts the three slots each step so the last three
    /// local moves are kept.
    /// </summary>
    public Vector3 lastMovement1;
    public Vector3 lastMovement2;
    public Vector3 lastMovement3;
    private string beehiveHitSoundPath;
    private string folderNameVO;
    private List<string> runAwayVO;
    /// <summary>
    /// Index of the last run-away line; GetRandomVO avoids picking it again next time. lastSlideVO
    /// does the same for end-slide lines.
    /// </summary>
    private int lastRunAwayVO;
    private List<string> endSlideVO;
    private int lastSlideVO;
    private string bananaVOPath;
    private string manholeVOPath;
    private string buttFireVOPath;
    [HideInInspector] public string yellSoundPath;
    /// <summary>
    /// Mount currently ridden, or null; many animation and stumble paths branch on it, and
    /// KillPowerup, LoseTricycle and GameOver clear it.
    /// </summary>
    public PowerupControl currMount;
    /// <summary>
    /// Non-mount powerup currently active, or null; cleared by KillPowerup.
    /// </summary>
    public PowerupControl currPowerup;
    public Transform hipBone;
    public Transform rightWristBone;
    public Transform topSpineBone;
    public Transform handBoneForPelican;
    [HideInInspector] public bool paintBucketing;
    /// <summary>
    /// Set on takeoff and forced true while boosting, cleared on landing; it decides whether pits,
    /// trenches and cars give a jump death or a run death.
    /// </summary>
    public bool jumping;
    /// <summary>
    /// True while on a to-roof ramp: UpdateCurrentSpeed allows jumps off the floor and FixedUpdate
    /// adds a climb term to movement. Cleared when the ramp collider is left.
    /// </summary>
    public bool ramp;
    /// <summary>
    /// Set when a death clip starts; blocks further collisions, turns and returns to the run clip
    /// until GameOver, TutorialDelay or a resurrection clears it.
    /// </summary>
    public bool isPlayingDeath;
    /// <summary>
    /// Set as soon as a death begins; Update and FixedUpdate stop handling input and movement while
    /// it is true.
    /// </summary>
    public bool dying;
    public bool playingOpenAnim;
    /// <summary>
    /// Guard so overlapping stumbles do not stack slowdowns; Trip and StumbleAnimation set it and
    /// clear it when they finish.
    /// </summary>
    private bool alreadySlowed;
    /// <summary>
    /// Per-run hit counts, reset in Init and fed to the hit achievements in
    /// GameOverForRealsRoutine.
    /// </summary>
    private int hitBanana;
    private int hitBeehive;
    [HideInInspector] public int hitGnomes;
    private int hitHydrant;
    private int buttFireNum;
    /// <summary>
    /// Resurrections this run; one and two unlock the two resurrect achievements.
    /// </summary>
    private int resurrectionsUsed;
    /// <summary>
    /// Any stumble this run; once set, the no-trip achievement flags can no longer latch.
    /// </summary>
    private bool tripped;
    private bool run2500NoTrip;
    private bool run5000NoTrip;
    [HideInInspector] public bool usedPowerup;
    /// <summary>
    /// The no-gem flags latch true when their distance is reached with zero rings and stay set for
    /// the rest of the run.
    /// </summary>
    private bool run500NoGems;
    private bool run1000NoGems;
    /// <summary>
    /// Must be true for Update to execute a requested turn; Init clears it at the start of each
    /// run.
    /// </summary>
    public bool inTurnZone;
    [HideInInspector] public AudioSource beehiveLoop;
    private FBTombstoneTracker fbTombstoneTracker;
    /// <summary>
    /// Set by Resurrect and cleared in ResurrectionRoutine; while true FixedUpdate skips the floor
    /// clamp, Trip restores its starting speed and stops, and MoveAwayFromGround snaps the model to
    /// the origin.
    /// </summary>
    private bool resurrecting;
    /// <summary>
    /// Cause recorded by the death paths and logged by GameOver.
    /// </summary>
    [HideInInspector] public GameOverScript.DeathType currentDeathType;
    /// <summary>
    /// Direction for TargetShiftRoutine: true shoves to +1.5, false to -1.5. It keeps its previous
    /// value when OnHitStumbleCar cannot decide a side.
    /// </summary>
    private bool shoveRight;
    /// <summary>
    /// Physics steps since the last tombstone check; the check runs when it has reached 45 and it
    /// then restarts from 0.
    /// </summary>
    private float distanceUpdateCount;
    /// <summary>
    /// Prefab whose clips LoadMountAnimations added, so UnoadMountAnimations can remove exactly
    /// those.
    /// </summary>
    private Animation currentMountAnimations;
    private string currentMountType;
    /// <summary>
    /// True after MoveToGround lowered the model; Resurrect then lifts it back with
    /// MoveAwayFromGround.
    /// </summary>
    private bool movedTowardsGround;
    public GameModeItem gameMode;
    private bool maxSpeedReported;
    [HideInInspector] public Tile lastTripTile;
    /// <summary>
    /// Clip lengths by state name, read once from resource prefabs in Awake so coroutines can time
    /// waits even for clips not attached to _animation yet; on a duplicate name the first prefab
    /// read wins.
    /// </summary>
    public Dictionary<string, float> animationLengths;
    /// <summary>
    /// Fixed playback speeds for named clips; LoadAndPlayAnimation and LoadAndCrossFadeAnimation
    /// use these instead of their speed argument.
    /// </summary>
    private Dictionary<string, float> runAnimSpeeds;
    /// <summary>
    /// While true, LateUpdate leaves the blob shadow where it is.
    /// </summary>
    private bool playingIntro;
    private Tile currTile;
    private AudioSource pogoSlideSound;
    /// <summary>
    /// Number of TargetShiftRoutine runs still waiting; only the last one to finish may clear
    /// tripping.
    /// </summary>
    private int shiftRoutineCounter;
    private AudioSource buttFireLoop;

    /// <summary>
    /// Requested turn direction, armed by a swipe near or on a turn tile; TurnStreaker resets it
    /// after turning and FixedUpdate resets it once neither this tile nor the next is a turn.
    /// </summary>
    public TurnOrLaneOrientation turning = TurnOrLaneOrientation.BACK_OR_NONE;           
    [HideInInspector] public bool grounded = true;      // Is player standing on ground
    [HideInInspector] public float gravity = 22; // speed of gravity
    [HideInInspector] public float jumpSpeed = 10.5f; // speed player jumps
    [HideInInspector] public float runSpeed = 12.8f;    // speed player runs
    [HideInInspector] public float tiltRate = 4; // speed of tilting return to front
    [HideInInspector] public float maxSpeed = 25; //max speed of running

    private bool buttFireCheck = true;    // false while the butt fire animation is playing
    public Vector3 moveDirection = Vector3.zero;   // Direction Vector3

    /// <summary>
    /// Per-axis cap on one physics step's local move while on or next to a turn tile; it only bites
    /// when runSpeed × step time exceeds 2.5, such as 25 units/s with 0.1 s steps.
    /// </summary>
    private Vector3 maxMovement = new Vector3(2.5f, 2.5f, 2.5f); // max allowed for camera
    public Vector3 lastTutorialPosition = new Vector3(0, -1.5f, 20); // Last position in tutorial
    public int lastTutorialState = 1;    // last tutorial state
    public float lastFloorTouched = GameValues.roadYardFloor;    // last floor in which he landed
    
    /// <summary>
    /// Ground height offset: the body stands at floor - 1.5, and the currentTile setter switches it
    /// between road/yard and roof heights.
    /// </summary>
    public float floor = GameValues.roadYardFloor; // The floor the player is moving on
    
    /// <summary>
    /// Cash values by pickup index: entry 0 for a wad, entry 1 for a bucket. Init fills it from
    /// settings and falls back to 10 and 100.
    /// </summary>
    private List<int> buckValues = new List<int>();

    /// <summary>
    /// Model position saved by MoveToGround so MoveAwayFromGround can lerp back to it.
    /// </summary>
    private Vector3 beforeReset = Vector3.zero;
    
    // More distance variables
    public float Distance
    {
        // Distance covered this run, measured from startDistance. The setter writes runDistance
        // itself, so after Distance = 100 with startDistance 20 the getter reads 80.
        get 
		{
			return runDistance - startDistance;
		}
        set 
		{
			runDistance = value;
		}
    }

    public float RunDistance
    {
        get { return runDistance; }
        set { runDistance = value; }
    }

    public float DailyDistanceBux
    {
        // Daily meters toward the cash reward, including any skateboard bonus; saved as dailyRuns.
        get { return dailyDistance; }
        set { dailyDistance = value; }
    }

    public float DailyDistanceSpins
    {
        // Daily meters toward slot spins, with the same bonus; saved as dailyRunsSpins.
        get { return dailyDistanceSpins; }
        set { dailyDistanceSpins = value; }
    }

    public float DailyDistanceTotal
    {
        // Daily meters without bonus; saved as dailyRunsTotal.
        get { return dailyDistanceTotal; }
        set { dailyDistanceTotal = value; }
    }
	
	//Controls boosting
    public bool boosting
    {
        // Boost state lives on PelicanManager, so reads and writes here change that manager
        // directly; the shadow, vacuum and mount properties below follow the same pattern.
        get { return PelicanManager.selfRef.isActive; }
        set { PelicanManager.selfRef.isActive = value; }	
    }
    public bool shadowing
    {
        get { return ShadowManager.selfRef.isActive; }
        set { ShadowManager.selfRef.isActive = value; }
    }
	public bool showShadowBridge
    {
        get { return ShadowManager.selfRef.showShadowBridge; }
        set { ShadowManager.selfRef.showShadowBridge = value; }
    }
    //Controls vacuuming
   public bool vacuuming
   {
	   get { return VacuumManager.selfRef.isActive; }
	   set { VacuumManager.selfRef.isActive = value; }
   }
    //Controls Tricycle
   public bool tricycling
   {
       get { return TricycleManager.selfRef.isActive; }
       set { TricycleManager.selfRef.isActive = value; }
   }
   public bool usedTricycle
   {
       // isChosen records that the mount was picked this run; Init clears all three, and
       // usedSkateboard turns on the daily distance bonus in FixedUpdate.
       get { return TricycleManager.selfRef.isChosen; }
       set { TricycleManager.selfRef.isChosen = value; }
   }
 
   public bool mowing
   {
       get { return MowerManager.selfRef.isActive; }
       set { MowerManager.selfRef.isActive = value; }
   }
   //Controls Skateboard
   public bool skateboarding
   {
       get { return SkateboardManager.selfRef.isActive; }
       set { SkateboardManager.selfRef.isActive = value; }
   }
   public bool usedSkateboard
   {
       get { return SkateboardManager.selfRef.isChosen; }
       set { SkateboardManager.selfRef.isChosen = value; }
   }
   float skateboardStepTimer
   {
       // Countdown FixedUpdate uses to schedule skateboard push-off animations; the value lives on
       // SkateboardManager.
       get { return SkateboardManager.selfRef.stepTimer; }
       set { SkateboardManager.selfRef.stepTimer = value; }
   }
   //Controls Pogo
   public bool pogoing
   {
       get { return PogoManager.selfRef.isActive; }
       set { PogoManager.selfRef.isActive = value; }
   }
   public bool usedPogo
   {
       get { return PogoManager.selfRef.isChosen; }
       set { PogoManager.selfRef.isChosen = value; }
   }

    public enum Action
    {
		TurnLeft,
        TurnRight,
        Jump,         
        Slide,        
        None
    }

    private void Awake()
    {
        Resources.Load("Sounds/Game/SndGame_ButRub");
        Resources.Load("Sounds/Game/SndGame_ButtFire");

        //Interstitial AD
        request = new GoogleMobileAds.Api.AdRequest.Builder().Build();
        interstatialAD = new GoogleMobileAds.Api.InterstitialAd("YOUR_ADMOB_INTERSTITIAL_UNIT_ID");

        interstatialAD.LoadAd(request);

        // A duplicate instance stops here, after its ad request, and never loads animation data.
        if(SingletonFailure()) return;
        
        // The Animation component sits on a child of the model, not on this object.
        _animation = playerModel.GetComponentInChildren<Animation>();
        LoadAnimationLengths();
        LoadAnimationSpeeds();      
    }
    
    /// <summary>
    /// Reads clip lengths from the Default, DeathStumble and four mount prefabs into
    /// animationLengths by state name, skipping states without clips and names already stored, then
    /// frees the prefabs.
    /// </summary>
    private void LoadAnimationLengths()
    {
        animationLengths = new Dictionary<string, float>();
        Animation tempAnimationDefault = (Animation)Resources.Load("Animations/Default", typeof(Animation));
        // Iterating an Animation yields its AnimationStates.
        foreach (AnimationState state in tempAnimationDefault)
        {
            if (state != null && state.clip != null && !animationLengths.ContainsKey(state.name))
                animationLengths.Add(state.name, state.clip.length);
        }
        // Dropping the reference lets the UnloadUnusedAssets call at the end release the prefab.
        tempAnimationDefault = null;

        Animation tempAnimation = (Animation)Resources.Load("Animations/DeathStumble", typeof(Animation));
        foreach (AnimationState state in tempAnimation)
        {
            if (state != null && state.clip != null && !animationLengths.ContainsKey(state.name))
                animationLengths.Add(state.name, state.clip.length);
        }
        tempAnimation = null;

        Animation tempAnimationTricycle = (Animation)Resources.Load("Animations/Tricycle", typeof(Animation));
        foreach (AnimationState state in tempAnimationTricycle)
        {
            if (state != null && state.clip != null && !animationLengths.ContainsKey(state.name))
                animationLengths.Add(state.name, state.clip.length);
        }
        tempAnimationTricycle = null;

        Animation tempAnimationMower = (Animation)Resources.Load("Animations/Mower", typeof(Animation));
        foreach (AnimationState state in tempAnimationMower)
        {
            if (state != null && state.clip != null && !animationLengths.ContainsKey(state.name))
                animationLengths.Add(state.name, state.clip.length);
        }
        tempAnimationMower = null;

        Animation tempAnimationPogo = (Animation)Resources.Load("Animations/Pogo", typeof(Animation));
        foreach (AnimationState state in tempAnimationPogo)
        {
            if (state != null && state.clip != null && !animationLengths.ContainsKey(state.name))
                animationLengths.Add(state.name, state.clip.length);
        }
        tempAnimationPogo = null;

        Animation tempAnimationSkateboard = (Animation)Resources.Load("Animations/Skateboard", typeof(Animation));
        foreach (AnimationState state in tempAnimationSkateboard)
        {
            if (state != null && state.clip != null && !animationLengths.ContainsKey(state.name))
                animationLengths.Add(state.name, state.clip.length);
        }
        tempAnimationSkateboard = null;

        // Releases the six prefabs now that only their lengths are kept.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Run plays at 1.25 and the banana slide at 0.5 wherever they are started through the two
    /// Load…Animation helpers, whatever speed the caller passes.
    /// </summary>
    private void LoadAnimationSpeeds()
    {
        runAnimSpeeds = new Dictionary<string, float>();
        runAnimSpeeds.Add("run", 1.25f);
        runAnimSpeeds.Add("bananaPeelStay", 0.5f);
    }

    /// <summary>
    /// Removes the clips of the last loaded mount set from the player's Animation, checking by clip
    /// name so clips never added are skipped, then frees the prefab; currentMountType keeps its old
    /// value.
    /// </summary>
    public void UnoadMountAnimations()
    {
        if (currentMountType != null && currentMountAnimations != null)
        {
            PrintDebug("Unloading animations for " + currentMountType);

            foreach (AnimationState state in currentMountAnimations)
            {
                if (state != null && state.clip != null)
                {
                    if (_animation.GetClip(state.clip.name))
                    {
                        _animation.RemoveClip(state.clip);
                    }
                }
            }

            currentMountAnimations = null;
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Adds every clip of the chosen mount prefab to _animation under its state name and remembers
    /// the prefab for UnoadMountAnimations; other powerup types add nothing but still set
    /// currentMountType.
    /// </summary>
    public void LoadMountAnimations(PowerupManager.PowerupType mountType)
	{
        Animation mountAnimations = null;

		switch(mountType)
		{
			case PowerupManager.PowerupType.Mower:
                mountAnimations = (Animation)Resources.Load("Animations/Mower", typeof(Animation));
				break;
			case PowerupManager.PowerupType.Pogo:
                mountAnimations = (Animation)Resources.Load("Animations/Pogo", typeof(Animation));
				break;
			case PowerupManager.PowerupType.Skateboard:
                mountAnimations = (Animation)Resources.Load("Animations/Skateboard", typeof(Animation));
				break;
			case PowerupManager.PowerupType.Tricycle:
                mountAnimations = (Animation)Resources.Load("Animations/Tricycle", typeof(Animation));
				break;
		}

        if (mountAnimations != null)
        {
            UtilScript.Log("Loading animations for " + mountType.ToString());
            foreach (AnimationState state in mountAnimations)
            {
                _animation.AddClip(state.clip, state.name);
            }
            currentMountAnimations = mountAnimations;
        }
        currentMountType = mountType.ToString();
	}

    /// <summary>
    /// Attaches the Default and DeathStumble clip sets to the player's Animation; BeforeIntro calls
    /// it, and UnloadAllAnimations strips most clips again at game over.
    /// </summary>
    private void LoadGeneralAnimations()
    {
        Animation defaultAnimations = null;
        defaultAnimations = (Animation)Resources.Load("Animations/Default", typeof(Animation));
        foreach (AnimationState state in defaultAnimations)
        {
            _animation.AddClip(state.clip, state.name);
        }

        defaultAnimations = (Animation)Resources.Load("Animations/DeathStumble", typeof(Animation));
        foreach (AnimationState state in defaultAnimations)
        {
            _animation.AddClip(state.clip, state.name);
        }
    }

    // Start Function, calls the initilization function
    private void Start()
    {
        currentDeathType = GameOverScript.DeathType.None;
        myTransform = transform;
        inputHandler = InputHandler.instance;
        soundManager = SoundManager.GetInstance;
        pauseHandler = PauseHandler.GetInstance;
        gameHud = GameHud.GetInstance;
        ringCollector = GetComponent<RingCollect>();
        myCam = CameraArm.instance;
        originalChaser = Chaser.instance;
        // useRandom is true here, so the equipped fun item is ignored and head modes stay off
        // until BeforeIntro reloads the streaker with it.
        LoadStreaker(false, true);

        // Starts checking 10 s after Start and then once a second.
        InvokeRepeating("BlueScreenDetector", 10, 1);
        Init();

    }

    /// <summary>
    /// Ends the run without the resurrect offer when the body is more than 20 units from the
    /// current tile's position.
    /// </summary>
    void BlueScreenDetector()
    {
        if ((Vector3.Distance(myTransform.position, currTile.transform.position) > 20))
        {
            GameOver(false);
        }
    }

    /// <summary>
    /// Applies currStreaker's mesh and material, decides head mode and chaser style, then reloads
    /// the voices and sounds that depend on both. With useRandom false the equipped fun item can
    /// enable big head, the beehive hat or the zombie chaser; otherwise both head modes are turned
    /// off and the chaser flag keeps its value.
    /// </summary>
    public void LoadStreaker(bool forActualGame, bool useRandom)
    {
        censorOn = true;
        if (currStreaker == null)
            currStreaker = "SkinnyGuy";

        MeshFilter streakerMesh = (MeshFilter)Resources.Load("Streakers/" + currStreaker + "/streakerMesh", typeof(MeshFilter));
        playerRenderer.sharedMesh = streakerMesh.sharedMesh;
        playerRenderer.material = Resources.Load("Streakers/" + currStreaker + "/streakerMaterial") as Material;

        if (!useRandom && InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Fun) != null)
        {
            string funKey = InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Fun).productKey;
            // All fun flags are cleared before the key is compared, so switching items never
            // leaves an old mode on.
            bigHead = beehiveHead = false;
            originalChaser.zombieChaser = false;
            if (funKey == "bigHead")
                bigHead = true;
            else if (funKey == "beehiveHead")
                beehiveHead = true;
            else if (funKey == "zombieChaser")
                originalChaser.zombieChaser = true;

            // HotBlonde always gets the zombie chaser unless a gnome chaser item is equipped.
            if (currStreaker.Contains("HotBlonde") && funKey != "gnomeChaser" && funKey != "gnomeHerd")
                originalChaser.zombieChaser = true;
        }
        else
        {
            bigHead = false;
            beehiveHead = false;
        }

        originalChaser.UpdateChaserFaces();
        // Captured after the new material is assigned; death and shadow paths restore this
        // material.
        origMaterial = playerRenderer.material;
        // LoadVO reads zombieChaser, so it has to follow the fun-item branch.
        LoadVO();
        originalChaser.LoadSounds(currStreaker);
        Singleton<TileGenerator>.GetInstance.LoadSounds(currStreaker, originalChaser.zombieChaser);
        smallHead = false;

        // Any previous hat is destroyed before a new one may be made, so repeated calls leave at
        // most one.
        if (permanentBeehive != null)
        {
            Destroy(permanentBeehive.gameObject);
            permanentBeehive = null;
        }

        if (beehiveHead)
        {
            // Hat wearers start with smallHead set, which lets LateUpdate start the buzz loop.
            smallHead = true;
            permanentBeehive = (Transform)Instantiate(beehivePrefab);
            permanentBeehive.parent = headJoint.parent;
            permanentBeehive.localPosition = new Vector3(0, -0.3225f, 0);
        }
        else
        {
            // Without the hat, any looping buzz is removed.
            soundManager.RemoveAndDestroyLoopingSound(beehiveLoop);
        }

        // Afro heads use a uniform 2× scale in big-head mode instead of 2.5 × 2 × 2.
        afroHead = currStreaker.Contains("AfroStreaker");
        modelOffset.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Removes both the hat and a hit beehive and returns the head joint to normal scale.
    /// </summary>
    public void UnloadHeadModes()
    {
        if (permanentBeehive != null)
        {
            Destroy(permanentBeehive.gameObject);
            permanentBeehive = null;
        }
        if (beehiveInstantiated != null)
        {
            Destroy(beehiveInstantiated.gameObject);
            beehiveInstantiated = null;
        }
        headJoint.localScale = new Vector3(1, 1, 1);
    }

    public void PlayRunAnimation()
    {
        LoadAndPlayAnimation("run");
    }

    /// <summary>
    /// Builds lists of resource paths for end-slide and run-away lines from the clip names found
    /// under the streaker's voice folder; innuendo folders are added only when the chaser is not a
    /// zombie. Paths are stored, not clips.
    /// </summary>
    public void LoadVO()
    {
        endSlideVO = new List<string>();
        runAwayVO = new List<string>();
        yellSoundPath = "Sounds/VO/Player/SndVO_MalePlayer_yell";
        beehiveHitSoundPath = "Sounds/VO/Player/SndVO_MalePlayer_beehive";

        string voFolder = string.Empty;
        if (currStreaker.Contains("AfroStreaker"))
        {
            voFolder = "AfroStreaker";
        }
        else if (currStreaker.Contains("HotBlonde"))
        {
            // HotBlonde also swaps the yell and beehive sounds for the female set.
            voFolder = "Female";
            yellSoundPath = "Sounds/VO/Player/Female/ShadowGrab/SndVO_ZombieFemalePlayer_scream2";
            beehiveHitSoundPath = "Sounds/VO/Player/SndVO_FemalePlayer_beehive";
        }
        else
        {
            voFolder = "Male";
        }
        folderNameVO = voFolder;

        // LoadAll is used here only to learn clip names for the path lists.
        Object[] clips = Resources.LoadAll("Sounds/VO/Player/" + voFolder + "/EndSlide", typeof(AudioClip));
        for (int i = 0; i < clips.Length; i++)
        {
            endSlideVO.Add("Sounds/VO/Player/" + voFolder + "/EndSlide/" + clips[i].name);
        }

        if (!originalChaser.zombieChaser)
        {
            clips = Resources.LoadAll("Sounds/VO/Player/" + voFolder + "/Innuendo/EndSlide", typeof(AudioClip));
            for (int i = 0; i < clips.Length; i++)
            {
                endSlideVO.Add("Sounds/VO/Player/" + voFolder + "/Innuendo/EndSlide/" + clips[i].name);
            }
        }

        clips = Resources.LoadAll("Sounds/VO/Player/" + voFolder + "/RunAway", typeof(AudioClip));
        for (int i = 0; i < clips.Length; i++)
        {
            runAwayVO.Add("Sounds/VO/Player/" + voFolder + "/RunAway/" + clips[i].name);
        }

        if (!originalChaser.zombieChaser)
        {
            clips = Resources.LoadAll("Sounds/VO/Player/" + voFolder + "/Innuendo/RunAway", typeof(AudioClip));
            for (int i = 0; i < clips.Length; i++)
            {
                runAwayVO.Add("Sounds/VO/Player/" + voFolder + "/Innuendo/RunAway/" + clips[i].name);
            }
        }

        // Hands the same folder to the shadow, vacuum and pelican managers so their lines match
        // the streaker.
        ShadowManager.selfRef.LoadVO(voFolder);
        VacuumManager.selfRef.LoadVO(voFolder);
        PelicanManager.selfRef.LoadVO(voFolder);
        bananaVOPath = "Sounds/VO/Player/" + voFolder + "/Banana";
        manholeVOPath = "Sounds/VO/Player/" + voFolder + "/Manhole";
        buttFireVOPath = "Sounds/VO/Player/" + voFolder + "/Buttfire";
    }

    /// <summary>
    /// Resets everything a run needs: counters, achievement flags, speeds from the equipped game
    /// mode, lane and jump state, powerups, attached props and particles. It stops every coroutine
    /// on this object and restarts only GradualShift, so any sequence still running is cancelled.
    /// </summary>
    public void Init()
    {
        shiftRoutineCounter = 0;
        highScoreText.gameObject.active = false;
        highScoreText.color = new Color(1, 1, 1, 1);
        showFreeSpins = true;
        // With the tracker at 1, the first daily award comes at the 10 m mark.
        dailyDistanceTracker = 1f;
        // Loads or resets the daily totals from saved values before this run adds to them.
        GetDailyDistance();

        buckValues = FetchSettings.GetInstance.GetListSetting<int>(new List<int>(), new string[]{"BucksValues"});
        // An empty result means settings supplied no values; the defaults keep
        // CollectCashPowerup's indices 0 and 1 filled.
        if (buckValues.Count == 0)
        {
            UtilScript.LogError("Error fetching buck values, loading default values of 10 and 100");
            buckValues.Add(10);
            buckValues.Add(100);
        }

        spinsCollected = 0;
        lastRunDist = KeychainPrefs.GetInt("lastrundistance");
        bestRunDist = KeychainPrefs.GetInt("bestDistance");
        lastRunShown = bestRunShown = false;
        highScore = (int)KeychainPrefs.GetFloat("bestScore");

        BoxCollider box = myTransform.GetComponent<BoxCollider>();
        box.size = new Vector3(0.6f, 1.54f, 0.76f);

        smallHead = beehiveHead;
        gameMode = (GameModeItem)InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.GameMode);
        // Per-step speed gain from the game mode; FixedUpdate adds it only past 500 m.
        runSpeedIncrease = gameMode.GetSpeedIncrease();
        lookBackTimer = 0f;
        maxSpeedReported = false;
        fenceHole.enabled = false;
        pauseShift = false;
        modelOffset.localPosition = Vector3.zero;
        modelOffset.localRotation = Quaternion.identity;
        blobShadowProjector.renderer.enabled = false;

        hitBanana = 0;
        hitBeehive = 0;
        hitGnomes = 0;
        hitHydrant = 0;
        buttFireNum = 0;
        tripped = false;
        run500NoGems = false;
        run2500NoTrip = false;
        run5000NoTrip = false;
        run1000NoGems = false;
        usedPowerup = false;
        resurrectionsUsed = 0;
        inTurnZone = false;

        ResetLoopingSounds();
        // Stops every coroutine on this object, including GradualShift, which is restarted by name
        // further down.
        StopAllCoroutines();
        numActionsQueued = 0;
        HideParticles();

        bestDist = KeychainPrefs.GetInt("bestDistance");
        totalDist = KeychainPrefs.GetInt("totalDistance");
        KeychainPrefs.SetFloat("currentScore", 0f);
        KeychainPrefs.SetInt("currentRing", 0);

        // With null, KillPowerup only restarts the run clip when allowed and cancels
        // BoostAutoTurn.
        KillPowerup(currMount);
        KillPowerup(currPowerup);

        myTransform = transform;
        originalPosition = playerModel.transform.position.z;
        if (_animation)
            _animation.Stop();

        myTransform.rotation = Quaternion.identity;
        // With identity rotation this is (0,0,1): every run starts heading along world +z.
        moveDirection = transform.TransformDirection(Vector3.forward);

        NGUITools.SetActive(gameHud.inGameHud.pauseButton.gameObject, true);
        gameHud.inGameHud.pauseButton.isEnabled = true;
        collider.enabled = true;
        gameHud.startGame = false;

        tripping = false;
        boosting = false;
        shadowing = false;
        showShadowBridge = false;
        vacuuming = false;
        anyPowerUpActive = false;
        paintBucketing = false;
        tricycling = false;
        mowing = false;
        skateboarding = false;
        pogoing = false;
        usedTricycle = false;
        usedPogo = false;
        usedSkateboard = false;
        grounded = true;
        dying = false;
        ramp = false;
        isPlayingDeath = false;
        alreadySlowed = false;
        dead = false;
        queuedAction = Action.None;
        lastTurn = TurnOrLaneOrientation.BACK_OR_NONE;
        tiltVelocity = Vector3.zero;
        targetShift = 0f;
        runSpeed = gameMode.GetStartSpeed();
        maxSpeed = gameMode.GetSpeedMax();
        verticalSpeed = 0f;
        runDistance = 0f;
        sliding = 0;
        slideCount = 0;
        floor = GameValues.roadYardFloor;
        playerRenderer.material = origMaterial;
        lastFloorTouched = GameValues.roadYardFloor;

        // Started by name so the StopCoroutine("GradualShift") calls elsewhere can restart it
        // without two copies running.
        StopCoroutine("GradualShift");
        StartCoroutine("GradualShift");
        stretchNeck = false;

        if (beehiveInstantiated) Destroy(beehiveInstantiated.gameObject);
        if (bananaPeel) Destroy(bananaPeel.gameObject);
        if (braInstantiated) Destroy(braInstantiated.gameObject);
        if (paintBucket) Destroy(paintBucket.gameObject);

        // Tombstone tracker for friends' scores, used by FixedUpdate's tombstone check; null when
        // no social manager exists.
        if (SocialManager.instance != null)
            fbTombstoneTracker = SocialManager.instance.scoreManager.BuildTombstoneTracker();
        else
            fbTombstoneTracker = null;

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Prepares the model right before the intro: attaches the default and death clip sets, adds
    /// footstep and powerup animation events, and reloads the streaker with the equipped fun item.
    /// The hat goes on layer 11 here; IntroAnimation moves it to 12 for HotBlonde and GameOver
    /// moves it to 12 as well.
    /// </summary>
    public void BeforeIntro()
    {
        LoadGeneralAnimations();
        LoadAnimationEvents(string.Empty);
        bucksCollected = 0;
        playingIntro = true;
        LoadStreaker(true, false);
        if (beehiveHead)
        {
            permanentBeehive.GetComponentInChildren<SkinnedMeshRenderer>().gameObject.layer = 11;
            permanentBeehive.GetComponentInChildren<ParticleSystem>().gameObject.layer = 11;
        }
        originalChaser.LoadGeneralAnimations();
    }

    /// <summary>
    /// Chooses currStreaker from the equipped item or a random store item; a null item keeps the
    /// current name. The envelope effect is enabled only for the mail streaker.
    /// </summary>
    private void InitStreaker(bool useRandom)
    {
        StreakerItem streakerItem = null;
        if (!useRandom)
            streakerItem = (StreakerItem)InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Streaker);
        else
            streakerItem = (StreakerItem)StoreManager.instance.GetRandomProduct(StoreManager.EquipType.Streaker);

        if (streakerItem != null)
            currStreaker = streakerItem.streakerName;

        playEnvelope = currStreaker == "MailManStreaker";
    }

    /// <summary>
    /// Returns the intro's duration in seconds as clip length divided by playback speed; a 3.5 s
    /// clip at 0.7 lasts 5 s.
    /// </summary>
    public float IntroAnimation()
    {
        if (currStreaker.Contains("HotBlonde") && beehiveHead)
        {
            permanentBeehive.GetComponentInChildren<SkinnedMeshRenderer>().gameObject.layer = 12;
            permanentBeehive.GetComponentInChildren<ParticleSystem>().gameObject.layer = 12;
        }
        LoadAndPlayAnimation("intro", 0.7f);
        slideTimer = 0;
        return animationLengths["intro"] / _animation["intro"].speed;
    }

    public void RunAfterIntro()
    {
        playingIntro = false;
        _animation.Stop();
        LoadAndPlayAnimation("run");
    }

    /// <summary>
    /// Picks the run clip for the current mount or prop without telling the mount, plays it, and
    /// lets the chaser set its own start state; the speed table already fixes run at 1.25.
    /// </summary>
    public void SetStartVars()
    {
        string runAnim = GetCurrentRunAnim(false);
        if (runAnim == "run")
            LoadAndPlayAnimation(runAnim, 1.25f);
        else
            LoadAndPlayAnimation(runAnim);
        originalChaser.SetStartVars();
    }

    /// <summary>
    /// Assigning a tile also settles the floor height: leaving the roofs from a raised floor clears
    /// grounded so gravity brings the body down, the starting scene forces road height, and going
    /// onto a roof raises the floor. The third test reads the previous tile, so currTile has
    /// to hold one by then.
    /// </summary>
    public Tile currentTile
    {
        get { return currTile; }
        set {
                if ((GameValues.roadYardFloor != floor) && (TileSet.Roof != value.myTileSet))
                {
                    grounded = false;
                    floor = GameValues.roadYardFloor;
                }
                else if (TileSet.StartingScene == value.myTileSet)
                {
                    floor = GameValues.roadYardFloor;
                }
                else if (currTile.myTileSet != TileSet.Roof && value.myTileSet == TileSet.Roof)
                {
                    floor = GameValues.roofFloor;
                }
            currTile = value;
            lastTripTile = null;
        
            }
    }

    #region BackyardSideDeath
    /// <summary>
    /// Death for a side swipe into a run-through wall in the yard: the body turns to face left, the
    /// model slides 13 × 0.3 = 3.9 units over about 0.65 s, particles and a fence sound play, and
    /// GameOverTimeOut ends the run 1.5 s later. After 1.25 s the particles return to their holders
    /// and the model drops 10 units out of sight.
    /// </summary>
    IEnumerator BackyardSideDeath()
    {
        moveDirection = -1*myTransform.right;
        
        myTransform.rotation = Quaternion.LookRotation(moveDirection);
        isPlayingDeath = true;
        dying = true;
        for(int i = 0; i < 13; i++)
        {
            modelOffset.Translate(0,0,0.3f);
            yield return new WaitForSeconds(0.05f);
        }
        //Streaker leaves turfe particle front and back
        Vector3 originalLeafPos = leaveParticle.transform.position;
        Vector3 originalWoodPos = woodParticle.transform.position;
        Vector3 originalStarPos = starParticle.transform.position;
        // Effects are placed halfway between the body root and the slid model, 0.5 up.
        leaveParticle.transform.position = myTransform.position + new Vector3(0,.5f,0) + (modelOffset.position - myTransform.position) * .5f;
        woodParticle.transform.position = myTransform.position + new Vector3(0,.5f,0) + (modelOffset.position - myTransform.position) * .5f;
        starParticle.transform.position = myTransform.position + new Vector3(0,.5f,0) + (modelOffset.position - myTransform.position) * .5f; 
        StartCoroutine(PlayParticleAndDie(leaveParticle));
        StartCoroutine(PlayParticleAndDie(woodParticle));
        StartCoroutine(PlayParticleAndDie(starParticle));
        StartCoroutine(GameOverTimeOut(1.5f, true));
        soundManager.PlaySoundFromResources("Sounds/Game/SndGame_FenceHit" + Random.Range (1, 3), SoundManager.SoundType.GameSounds);
        
        yield return new WaitForSeconds(1.25f);
        
        //After 1.25 seconds Streaker position is change behind model.
        leaveParticle.transform.position = originalLeafPos;
        woodParticle.transform.position = originalWoodPos;
        starParticle.transform.position = originalStarPos;
        modelOffset.Translate(0,-10,0);
        moveDirection = 1*myTransform.right;
        myTransform.rotation = Quaternion.LookRotation(moveDirection);
    }
    #endregion BackyardSideDeath

    #region TurnStreaker
    /// <summary>
    /// Executes a turn. The orientation's unit-vector x is -1 for left and 1 for right; the camera
    /// turns with it and moveDirection becomes that signed right vector. Facing +z, a right turn
    /// gives dir 1 and right (1,0,0), so the player now runs along +x.
    /// </summary>
    void TurnStreaker(TurnOrLaneOrientation newTurnOrientation)
    {
        if (isPlayingDeath)
        {
            //we have done something catastrophically wrong.  Quit turning.
            UtilScript.LogError("HERP DERP BUG");
            return;
        }
        Vector3 turnMod = ((Orientation)newTurnOrientation).AsUnitVector();
        float dir = turnMod.x;
        myCam.Turn(dir);
        // lastTurn holds the direction for 1 s.
        StartCoroutine(SetLastTurn(newTurnOrientation));
        turning = TurnOrLaneOrientation.BACK_OR_NONE;
        
        // Marking the tile stops Update from running the same turn twice.
        if (currTile.turn)
        {
            currTile.playerAlreadyTurned = true;
        }

        
        Vector3 rightAdjusted = dir * myTransform.right;
        if (rightAdjusted != Vector3.zero) 
        {
            moveDirection = rightAdjusted.normalized;
        }
    }
    #endregion TurnStreaker

    #region UpdateCurrentSpeed
    /// <summary>
    /// Queues this frame's swipe, then executes a queued jump or slide only when standing at or
    /// below floor height or on a ramp. A swipe that arrives in the air is held for 0.3 s, so it
    /// fires on landing if that happens in time. Nothing is queued while the chaser is tackling.
    /// </summary>
    void UpdateCurrentSpeed(InputHandler.InputEvent inputEvent)
    {
        if (originalChaser.tackle)
            return;
        
        // Swipe up is ignored during a boost; left and right swipes are also queued so Update can
        // turn on them.
        if (inputEvent == InputHandler.InputEvent.SwipeUp && !boosting)
            StartCoroutine(QueueAction(Action.Jump));
        
        if (inputEvent == InputHandler.InputEvent.SwipeDown)
            StartCoroutine(QueueAction(Action.Slide));
        
        if (inputEvent == InputHandler.InputEvent.SwipeLeft)
            StartCoroutine(QueueAction(Action.TurnLeft));
        
        if (inputEvent == InputHandler.InputEvent.SwipeRight)
            StartCoroutine(QueueAction(Action.TurnRight));

        if ((grounded && myTransform.position.y <= 0 + floor) || ramp)
        {

            if (queuedAction == Action.Jump)
            {
                string animName = "";
                jumping = true;
                verticalSpeed = jumpSpeed;
                slideTimer = 0;
                queuedAction = Action.None;
                // Jumping out of a slide cancels it; if the butt was burning, the fire finale
                // starts and buttFireCheck goes false so no jump clip interrupts it.
                if (sliding > 0)
                {
                    // If we're currently sliding, play the level off animation for the mount
                    SkateboardManager.selfRef.StartSkateboardStepAnimation();
                    StopCoroutine("Slide");
                    buttSparks.emit = false;
                    buttSmoke.emit = false;
                    sliding = 0;

                    if (buttFire.emit)
                    {
                        StartCoroutine("FlameButtAnimation");
                        buttFireCheck = false;
                    }
                }
                
                // A jump breaks the slide chain, so three slides in a row are needed for butt
                // fire.
                slideCount = 0;
                
                // With butt fire running and no mount, animName stays empty: no jump clip plays
                // and StartRunningAgain is skipped.
                if (buttFireCheck || currMount != null)
                {
                    _animation.Stop();
                    animName = GetCurrentJumpAnim(true);
                }
                // Int Random.Range excludes the top value, so jump1 to jump5 are picked, with
                // pitch varied by ±10%.
                int voiceIndex = Random.Range(1, 6);
                soundManager.PlaySoundFromResources("Sounds/VO/Player/"+folderNameVO+"/Jump/jump" + voiceIndex, SoundManager.SoundType.VO, 1f, Random.Range(0.9f, 1.1f));
                
                // start running again if we can be interrupted.
                if (animName.Length > 0)
                {

                    StartCoroutine(StartRunningAgain(animName));
                }
            }
            else if (queuedAction == Action.Slide)
            {
                // During a boost the queued slide is dropped without sliding.
                if (!boosting)
                {
                    
                    slideCount++;
                    // A new slide ends any butt fire before Slide may light it again.
                    FlameButtOff();
                    
                    SkateboardManager.selfRef.StopSkateboardStepAnimation();
                    
                    // Started by name so StopCoroutine("Slide") in jumps, stumbles and deaths can
                    // cancel it.
                    StartCoroutine("Slide");
                    
                    
                }
                queuedAction = Action.None;
            }
            
        }
    }
    #endregion UpdateCurrentSpeed

    #region Queue Action
     /// <summary>
     /// Holds an action in queuedAction for 0.3 s, and only the last of overlapping calls clears
     /// it: swipe up at 0 s and down at 0.2 s gives a count of 2 with Slide queued; at 0.3 s the
     /// first call sees 2 and leaves Slide, at 0.5 s the second sees 1 and clears it.
     /// </summary>
     IEnumerator QueueAction(Action actionToQueue)
    {
        numActionsQueued++;
        queuedAction = actionToQueue;
        yield return new WaitForSeconds(0.3f);
        if (numActionsQueued == 1)
            queuedAction = Action.None;
        numActionsQueued--;
    }
    #endregion Queue Action
    
    #region SetLastTurn
    /// <summary>
    /// Keeps lastTurn set for one second after a turn, then resets it.
    /// </summary>
    IEnumerator SetLastTurn(TurnOrLaneOrientation newTurn)
    {
        lastTurn = newTurn;
        yield return new WaitForSeconds(1f); 
        lastTurn = TurnOrLaneOrientation.BACK_OR_NONE;
    }
    #endregion SetLastTurn
    
    #region StartRunningAgain(animName)
    /// <summary>
    /// Waits out the jump clip, dividing by 1.25 because GetCurrentJumpAnim plays it at that speed,
    /// then returns to the run clip only if the player is not sliding, not rising, not burning, not
    /// dying and not shrunk by a beehive. When the state is missing the wait is skipped.
    /// </summary>
    IEnumerator StartRunningAgain(string animName)
	{
		if (_animation[animName] != null)
			yield return new WaitForSeconds(animationLengths[animName] / 1.25f);

		if (sliding == 0 && verticalSpeed <= 0 && buttFireCheck == true && !isPlayingDeath && !smallHead) 
        {
   		    verticalSpeed = 0;
            Running(true);			
		}
	}
    #endregion StartRunningAgain(animName)

    #region Slide

    /// <summary>
    /// Plays enter, loops the stay clip and plays exit, using mount-prefixed clips when the mount
    /// has an animationPrefix. Each loop pass decrements slideTimer and waits for the rub sound's
    /// length, so a fresh swipe that resets slideTimer to 2 stretches the slide. During a boost no
    /// clips change, but timing and flags still run.
    /// </summary>
    IEnumerator Slide()
    {
        bool ignoreSlide = boosting;
        slideTimer = 2;
        // A second call while sliding only refreshes slideTimer and exits.
        if (sliding > 0) yield break;

        // About one slide in four plays an end-slide line, and none while mounted.
        if (Random.value > 0.75f && !currMount)
        {
            lastSlideVO = GetRandomVO(endSlideVO.Count, lastSlideVO);
            soundManager.PlaySoundFromResources(endSlideVO[lastSlideVO], SoundManager.SoundType.VO);
        }
        sliding += 1;
        _animation.Stop();


        string slideEnter = "slideEnter";
        string slideStay = "slideStay";
        string slideExit = "slideExit";

        // A prefix such as pogo gives pogoSlideEnter, pogoSlideStay and pogoSlideExit.
        if(currMount && !string.IsNullOrEmpty(currMount.animationPrefix))
        {
            slideEnter = currMount.animationPrefix + "SlideEnter";
            slideStay = currMount.animationPrefix + "SlideStay";
            slideExit = currMount.animationPrefix + "SlideExit";
        }

        if (!ignoreSlide) 
        {
            LoadAndPlayAnimation(slideEnter);
            if (currMount)
                currMount.PlayAnimation(slideEnter);
        }
        
		// animationLengths has to hold the prefixed names too; LoadAnimationLengths gathered them
		// from the mount prefabs.
		yield return new WaitForSeconds(animationLengths[slideEnter]);
        
        if (!ignoreSlide) 
        {
            LoadAndPlayAnimation(slideStay);
            if (currMount)
                currMount.PlayAnimation(slideStay);
        }
        
        // Sparks and smoke appear only when there is no mount or the current pickup is not a
        // mount.
        if (!currMount || !currMount.isMount)
        {
            buttSparks.emit = true;
            buttSmoke.emit = true;
        }

		while (slideTimer > 0) 
        {
			
            
            // The third consecutive slide lights the butt; UpdateCurrentSpeed increments
            // slideCount before each Slide starts.
            if(slideCount >= 3 && !buttFire.emit)
                StartCoroutine(FlameButtOn());
            slideTimer--;

            //prep for loop
            float waitTime = 0.65f;
            // waitTime becomes the rub clip's length as returned by PlaySoundFromResources; pogo
            // keeps 0.65 s with a looping roll sound, and the mower spits sparks.
            if(!currMount)
                waitTime = soundManager.PlaySoundFromResources("Sounds/Game/SndGame_ButRub", SoundManager.SoundType.GameSounds);
            else if(currMount.powerupType == PowerupManager.PowerupType.Pogo)
            { 
                if(pogoSlideSound == null)
                    pogoSlideSound = soundManager.PlayLoopingSoundFromResources("Sounds/Game/SndGame_PogotickRoll", SoundManager.SoundType.GameSounds);
                pogoSlideSound.Play();
            }
            else if(currMount.powerupType == PowerupManager.PowerupType.Mower)
            {
                StartCoroutine(PlayParticleAndDie(this.mowerSparks1Particle));
                StartCoroutine(PlayParticleAndDie(this.mowerSparks2Particle));

            }            
			
			yield return new WaitForSeconds(waitTime);
				
		}

        // Leaving the loop, a burning slide hands over to FlameButtAnimation; otherwise the exit
        // clip plays and running resumes if no other slide or death began meanwhile.
        buttSparks.emit = false;
        buttSmoke.emit = false;
        sliding -= 1;
        if (slideCount >= 3 && buttFire.emit)
            StartCoroutine(FlameButtAnimation());
		else 
        {
            if (!ignoreSlide) 
            {
                LoadAndPlayAnimation(slideExit);
                if (currMount)
                    currMount.PlayAnimation(slideExit);
            }

			yield return new WaitForSeconds(animationLengths[slideExit]);
	        if (sliding == 0 && !isPlayingDeath) 
            {
				Running(true);
			}
        }     
        if(pogoSlideSound != null) pogoSlideSound.Stop();   
    }
    #endregion Slide

    /// <summary>
    /// Boosting lifts the effective floor by 0.65; grounding, clamping and falls all use this
    /// value.
    /// </summary>
    public float GetCurrentFloor()
    {
        if(boosting)
            return floor + 0.65f;
        
        return floor;
    }

    /// <summary>
    /// Slides the model to y 3.4 on roofs or -1.5 elsewhere: the lerp factor starts at 0.1 and adds
    /// 0.05 every 0.025 s, reaching 1 after 18 steps, about 0.45 s, where Lerp lands exactly on the
    /// end height and the loop ends. The start is saved in beforeReset.
    /// </summary>
    IEnumerator MoveToGround()
    {
        print("MOVE TO GROUND");
        beforeReset = modelOffset.transform.position;
        Vector3 start = beforeReset;
        Vector3 end;
        if (currTile.myTileSet == TileSet.Roof)
            end = new Vector3(start.x, 3.4f, start.z);
        else
            end = new Vector3(start.x, -1.5f, start.z);

        float timeIterator = 0.1f;
        movedTowardsGround = true;
        while (modelOffset.transform.position.y != end.y)
        {
            timeIterator += 0.05f;
            modelOffset.transform.position = Vector3.Lerp(start, end, timeIterator);
            yield return new WaitForSeconds(0.025f);
            print("still moving to ground");
        }
    }

    /// <summary>
    /// Reverses MoveToGround, lerping from the current height back to beforeReset over about 0.5 s;
    /// if resurrecting is seen after a wait, the model snaps to the world origin and
    /// movedTowardsGround stays true.
    /// </summary>
    IEnumerator MoveAwayFromGround()
    {
        Vector3 start = modelOffset.transform.position;
        float timeIterator = 0.05f;
        while (modelOffset.transform.position.y != beforeReset.y)
        {
            timeIterator += 0.05f;
            modelOffset.transform.position = Vector3.Lerp(start, beforeReset, timeIterator);
            yield return new WaitForSeconds(0.025f);
            if (resurrecting)
            {
                modelOffset.transform.position = Vector3.zero;
                yield break;
            }
        }
        movedTowardsGround = false;
    }

    /// <summary>
    /// Turns device tilt into targetShift: x acceleration × 6, low-pass filtered, then clamped to
    /// ±1.5. With a steady 0.2 g lean the target is 1.2; from 0 at a 0.02 s step the first value is
    /// 0 + (1.2 - 0) × 0.1 = 0.12, so the lane follows tilt over several steps. Skipped while
    /// tripping or dying so shoves and deaths keep their own target.
    /// </summary>
    void CheckTilt()
    {
        if (tripping || dying)
            return;

        float accel = Input.acceleration.x;
        accel *= tiltAccelScale;
        float filteredAccel = Mathf.Lerp(prevAccel, accel, tiltFilter * Time.deltaTime);
        targetShift = filteredAccel;
        prevAccel = filteredAccel;
        targetShift = Mathf.Clamp(targetShift, -1.5f, 1.5f);
    }

    /// <summary>
    /// Every 0.01 s eases the body toward the tile centre plus targetShift with SmoothDamp, using 4
    /// × deltaTime as smooth time, or 2.25 × while tripping for a quicker pull. Running along x it
    /// sets z to tile z - targetShift × moveDirection.x, so running +x with 1.5 puts the body at
    /// tile z - 1.5, the player's right; along z it sets x to tile x + targetShift ×
    /// moveDirection.z.
    /// </summary>
    IEnumerator GradualShift()
    {
        while (true)
        {
            if (!pauseShift)
            {
                float shiftSpeed = 4f;
                if (tripping)
                    shiftSpeed = 2.25f;

                // On roofs during a boost the lane is held within ±0.6.
                if (currTile != null && currTile.myTileSet == TileSet.Roof && boosting)
                    targetShift = Mathf.Clamp(targetShift, -0.6f, 0.6f);

                if (currTile)
                {
                    if (Mathf.Abs(moveDirection.x) == 1)
                        myTransform.position = Vector3.SmoothDamp(myTransform.position, new Vector3(myTransform.position.x, myTransform.position.y, currTile.transform.position.z + targetShift * -1 * moveDirection.x), ref tiltVelocity, shiftSpeed * Time.deltaTime);
                    else
                        myTransform.position = Vector3.SmoothDamp(myTransform.position, new Vector3(currTile.transform.position.x + targetShift * moveDirection.z, myTransform.position.y, myTransform.position.z), ref tiltVelocity, shiftSpeed * Time.deltaTime);
                }
            }
            yield return new WaitForSeconds(0.01f);
        }
    }

    /// <summary>
    /// Reads one input event per frame and handles it in a fixed order: a boost swallows left and
    /// right swipes; UpdateCurrentSpeed queues and runs jumps and slides; within 15 units of an
    /// upcoming turn tile a swipe arms turning; on an unturned turn tile the armed or queued turn
    /// runs if inTurnZone is set and it matches the tile's exit; elsewhere a side swipe pushes into
    /// the lane edge and stumbles.
    /// </summary>
    void Update()
    {

        if(playingOpenAnim) return;
        //Don't do jack if you're either not ready (GO!), or paused, or already dying.
        if (!gameHud.startGame || pauseHandler.IsPaused || dying)
            return;

        //Get the input event now for the upcomming checks
        InputHandler.InputEvent inputEvent = inputHandler.GetInputEvent();

        if(inputEvent == InputHandler.InputEvent.SwipeLeft 
                || inputEvent == InputHandler.InputEvent.SwipeRight)
        {
            if(boosting)
                return;
        }
        
        if(isPlayingDeath) return;
        UpdateCurrentSpeed(inputEvent);
        //handle turns in general
        float distanceToTurn = 500;
        // distanceToTurn stays 500 when no turn is next; along x it is the x gap to the next tile,
        // along z the z gap.
        if (currTile.nextTile != null && currTile.nextTile.turn)
        {
            if (Mathf.Abs(moveDirection.x) == 1)
                distanceToTurn = Mathf.Abs((myTransform.position.x - currTile.nextTile.transform.position.x) * moveDirection.x);
            else
                distanceToTurn = Mathf.Abs((myTransform.position.z - currTile.nextTile.transform.position.z) * moveDirection.z);

            // At 12.8 units/s the 15-unit window is about 1.2 s of travel; at 25 units/s about 0.6
            // s.
            if (distanceToTurn < 15.0f) // .2 seconds of windup
            {
                // I guess we are in the turn zone!          
                if (inputEvent == InputHandler.InputEvent.SwipeLeft)
                {
                    turning = TurnOrLaneOrientation.LEFT;
                }
                if (inputEvent == InputHandler.InputEvent.SwipeRight)
                {
                    turning = TurnOrLaneOrientation.RIGHT;
                }
            }
        }
        
        if (currTile.turn && !currTile.playerAlreadyTurned) 
        {

            if (!boosting)
            {
                // A queued turn counts only when the camera is not already turning.
                if (inputEvent == InputHandler.InputEvent.SwipeLeft || (queuedAction == Action.TurnLeft && !myCam.turning)) 
                {
                    turning = TurnOrLaneOrientation.LEFT;
                }
                else if (inputEvent == InputHandler.InputEvent.SwipeRight || (queuedAction == Action.TurnRight && !myCam.turning)) 
                {
                    turning = TurnOrLaneOrientation.RIGHT;
                }
            }

            // we are either in a turn, or a turn is queued up.  lets try to execute it.
            if (turning == TurnOrLaneOrientation.LEFT || turning == TurnOrLaneOrientation.RIGHT) 
            {
                if(inTurnZone)
                {
                    // FlipTExit is given the requested turn before the exit is compared; a
                    // mismatch only logs.
                    currTile.FlipTExit(turning);
                    if (turning == currTile.ExitIsOriented())
                    {
                        TurnStreaker(turning);
                    }
                    else
                    {
                        PrintDebug("Requested " + turning + " turn on a tile moving " + currTile.ExitIsOriented());
                    }
                }
            }
        }
        else if ((inputEvent == InputHandler.InputEvent.SwipeLeft || inputEvent == InputHandler.InputEvent.SwipeRight)) 
        {
            // Only on a non-turn tile more than 10 units from a turn; closer swipes are left to
            // the turn code.
            if(!dying && !currTile.turn && distanceToTurn > 10)
            { 
                
                RaycastHit hit;
                //Backyard & (left or right) no turn & at a turn zone
                if(inputEvent == InputHandler.InputEvent.SwipeLeft && currTile.myTileSet == TileSet.Yard && Physics.Raycast(myTransform.position, -1 * myTransform.right, out hit, 10) && hit.collider.CompareTag("RunThroughWalls"))
                {
                    StartCoroutine("BackyardSideDeath");
                    return;
                }

                // Pushes to the far lane edge on the swipe side and large-stumbles, with a hedge
                // sound in yards and a fence grind elsewhere.
                targetShift = inputEvent == InputHandler.InputEvent.SwipeLeft ? -1.5f : 1.5f;
                if(currTile.myTileSet == TileSet.Yard)
                {

                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_HedgeImpact2", SoundManager.SoundType.GameSounds);
                }
                else
                {
                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_FenceGrind", SoundManager.SoundType.GameSounds);
                }
                
                StartCoroutine(StumbleAnimation(true));
            }
        }
    }

    /// <summary>
    /// Runs after animation each frame, so the head scales set here override the animated pose.
    /// </summary>
    void LateUpdate()
    {
        if(null == currTile) return;

        //[Blob Shadow]
        if(!playingIntro)
        {
            // The shadow sits 1.45 below the tile set's floor under the master joint, so it stays
            // on the ground during jumps.
            float blobFloor = currTile.myTileSet == TileSet.Roof ? GameValues.roofFloor : GameValues.roadYardFloor;
            blobShadowProjector.transform.position = new Vector3(masterJoint.position.x, blobFloor - 1.45f, masterJoint.position.z);
        }
        
        if(!gameHud.inMainMenu)
        {

            // Head modes in priority order: beehive shrink, fence neck stretch, beehive cleanup,
            // then big head.
            if(this.smallHead && !this.dead) // is beehive while in-game
            { 
            //beehive sound while in-game
                if(!this.beehiveLoop)
                    this.beehiveLoop = soundManager.PlayLoopingSoundFromResources("Sounds/Game/SndGame_BeehiveLoop2D", SoundManager.SoundType.GameSounds);

                // A hit beehive shrinks the head to 0.1; without one smallHead is dropped, though
                // the buzz loop has already started.
                if(this.beehiveInstantiated != null) 
                    this.headJoint.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                else 
                    this.smallHead = false; // manual bug patch
            }
            else if(this.stretchNeck) // stretching the neck
            {
                // The neck parent is scaled 10× long and the head 0.1 on y so the head keeps its
                // size on the stretched parent.
                this.headJoint.parent.localScale = new Vector3(1, 10, 1);
                this.headJoint.localScale = new Vector3(1, .1f, 1);
            }
            else if(this.beehiveInstantiated) // remove beehive
            {
                if(this.beehiveLoop)
                {
                    this.beehiveLoop.Stop();
                    soundManager.RemoveAndDestroyLoopingSound(this.beehiveLoop);
                }

                this.headJoint.localScale = new Vector3(1, 1, 1);
                this.headJoint.localScale = new Vector3(1, 1, 1);
                if(this.braInstantiated)
                    this.braInstantiated.localScale = new Vector3(1, 1, 1);
            }
            else if(bigHead)
            { 
                if(this.afroHead)
                    headJoint.localScale = new Vector3(2, 2, 2);
                else
                    headJoint.localScale = new Vector3(2.5f, 2, 2);
            }
        }
    }
    
    /// <summary>
    /// Physics-step movement. In the main menu it only walks forward. During a run it handles the
    /// banner, envelope and look-back extras, then grounding and landing, the speed ramp, daily
    /// distance, distance pop-ups, tombstones, achievement flags, tilt, skateboard step timing,
    /// gravity, the move itself with turn clamping, distance accumulation and the floor clamp.
    /// </summary>
    private void FixedUpdate()
	{	
        //[Menu Animation]
        if(gameHud.inMainMenu)
        {
            myTransform.rotation = Quaternion.LookRotation(moveDirection);
            Vector3 menuVec = new Vector3(0, verticalSpeed, runSpeed);
            menuVec *= Time.deltaTime;
            myTransform.Translate(menuVec);
            return;
        }

        if(playingOpenAnim) return;
        if(!gameHud.startGame || pauseHandler.IsPaused || dying)
		    return;
        bool isTutorial = TileGenerator.GetInstance.tutorialActive;

        //[Start to Tombstone]
        if(gameHud.currScore > highScore && highScore > 0 && !isTutorial)
        {
            // highScore > 0 keeps the banner off for a player with no best yet, and -1 afterwards
            // blocks repeats.
            StartCoroutine(ShowHighScore());
            highScore = -1;
        }

        //[Envelope]
        if(Time.time > envelopeTimer && playEnvelope)
        {
            // The next puff comes 5 to 15 s later.
            StartCoroutine(PlayParticleAndDie(envelopeParticle));
            envelopeTimer = Time.time + Random.Range(5f, 15f);
        }
        

        
        //Look All in my direction back

		if (lookBackTimer < -101f) 
		{
            // The look back plays only while the plain run clip is playing.
            if(_animation.IsPlaying("run"))
            {
                StartCoroutine(LookBackAnimation());

                if(lookBackTimer < -101f)
                {
                    if(lookBackTimer < -500)
                    {
                        lastRunAwayVO = GetRandomVO(runAwayVO.Count, lastRunAwayVO);
                        soundManager.PlaySoundFromResources(runAwayVO[lastRunAwayVO], SoundManager.SoundType.VO);
                    }
                    else
                    {
                        // walk back and yell something.
                        soundManager.PlaySoundFromResources(yellSoundPath, SoundManager.SoundType.VO);
                    }
                }
                
            }
			lookBackTimer = 0f;
		}
        
        // Not in a turn zone
        if(!currTile.turn && !currTile.nextTile.turn)
		{ 
            // Clears a stale armed turn once neither this tile nor the next is a turn.
            turning = TurnOrLaneOrientation.BACK_OR_NONE;

        }
        

		if (pauseHandler.IsPaused || dying)
			return;
        
		// Restarts the run clip whenever nothing is playing, such as after a one-shot clip ends
		// with no follow-up.
		if (_animation.isPlaying == false && gameHud.startGame && !isPlayingDeath)
            Running(true);
        

        //Decides if streaker is on ground or not
        Vector3 currPos = myTransform.position;
        // Compared in tenths: with GetCurrentFloor() = 0 the ground is at -1.5, and y -1.46 rounds
        // to -15, which counts as grounded. Landing only happens while falling; it zeroes
        // verticalSpeed, records the floor and snaps the body onto it.
        if (Mathf.RoundToInt(currPos.y * 10) <= ((GetCurrentFloor() - 1.5f) * 10))
        {
            if(verticalSpeed < 0)
            {

                verticalSpeed = 0;
                jumping = false;
                lastFloorTouched = GetCurrentFloor();
                myTransform.position = new Vector3(myTransform.position.x, -1.5f + GetCurrentFloor(), myTransform.position.z);
                grounded = true;
                
                // Landing resumes the mount loops that GetCurrentJumpAnim paused on takeoff.
                if (skateboarding && SkateboardManager.selfRef.audioLoop != null)
                {
                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_SkateboardPowerUp", SoundManager.SoundType.GameSounds);
                    SkateboardManager.selfRef.ResumeLoopingSounds();
                }
                if(tricycling && TricycleManager.selfRef.audioLoop != null)
                {
                    TricycleManager.selfRef.ResumeLoopingSounds();
                }
            }
            
        }
        else
        {
            grounded = false;
        }
        
        // Speed boost
		if (runSpeed < maxSpeed && Distance > 500 && !isTutorial)
			runSpeed += runSpeedIncrease;
        else if(runSpeed >= maxSpeed && !maxSpeedReported)
        {
            // The max-speed log happens once per run.
            maxSpeedReported = true;
			PrintDebug("Hit max speed!");
        }

        //Add the distance to the daily
        //Here we are adding the distance to the daily every 10 meters
        //Aplying any bonuses that are necessary
		if ((int)this.Distance % 10 == 0 && Distance > dailyDistanceTracker && !isTutorial) 
		{
            // Whole-meter multiples of 10 qualify only above the tracker. The skateboard upgrade
            // percent adds to each award: 20 gives 10 + 10 × 20 / 100 = 12 meters of bux and
            // spins, while the total gets a plain 10.
            dailyDistanceTracker = Distance + 1;
            float percentBonus = 0;
            if(usedSkateboard)
            {
                percentBonus = InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.SkateboardUpgrade);
                // Upgrade values of 0.1 or below fall back to the store's default boost.
                if(percentBonus <= 0.1f)
                {
                    percentBonus = ((UpgradeItem)StoreManager.instance.GetProduct("SkateboardUpgrade")).defaultBoost;
                }
            }
			//Add 10 meters in for a dollar
            DailyDistanceTotal += 10;		
            DailyDistanceBux += 10 + (10*(percentBonus/100));
            // Add 10 meters for a slot spin
            if(showFreeSpins)
            {

                DailyDistanceSpins += 10 + (10*(percentBonus/100));
            }

            
		}

        //Show the distance text every 250 meters up to 1000
        if ((int)Distance % 250 == 0 && Distance > 1 && Distance < 1000 && !isTutorial)
        {
            // Below 1000 m the pop-up comes every 250 m, then every 500 m; every physics step that
            // lands on such a whole meter calls DisplayDistance.
            gameHud.DisplayDistance((int)Distance);
        }
        //Show the distance text every 500 meters after that
        else if ((int)Distance % 500 == 0 && Distance > 1 && !isTutorial)
        {
            gameHud.DisplayDistance((int)Distance);
        }

        // distanceUpdateCount is compared and then incremented, so the first check comes on the
        // 46th step and then every 46 steps.
        if(distanceUpdateCount++ >= 45f)
        {
            gameHud.friendNameOnTombstone = false;
            string tName;

            distanceUpdateCount = 0;
            // One tombstone at a time, in order of precedence: a friend's tombstone score, a
            // friend's leaderboard distance, last run, then best run. Last run is skipped when it
            // equals the best run, and both need a saved run above 50 m.
            if(!TileGenerator.GetInstance.TombstonePending())
            {
                if( fbTombstoneTracker != null && fbTombstoneTracker.CheckTombstone( (long)gameHud.currScore, out tName ) )
                {
                    gameHud.friendNameOnTombstone = true;
                    TileGenerator.GetInstance.ShowTombstone( tName );
                }
                else if( LeaderboardManager.instance != null && (tName = LeaderboardManager.instance.CheckForFriendsScore(Distance)) != null )
                {
                    gameHud.friendNameOnTombstone = true;
                    TileGenerator.GetInstance.ShowTombstone( tName );
                }
                else if(!lastRunShown && (Distance > lastRunDist) && lastRunDist > 50 && lastRunDist != bestRunDist)
                {
                    if(TileGenerator.GetInstance.ShowTombstone("Last Run"))
                        this.lastRunShown = true;
                }
                else if(!bestRunShown && Distance > bestDist && bestRunDist > 50)
                {
                    if(TileGenerator.GetInstance.ShowTombstone( "Best Run" ))
                        this.bestRunShown = true;
                }
            }
        }

        // The gem flags latch once set, even if rings are collected later.
        if( Distance >= 500 && ringCollector.currRings == 0 && !isTutorial)
            run500NoGems = true;
        if( Distance >= 1000 && ringCollector.currRings == 0 && !isTutorial)
            run1000NoGems = true;
        if( Distance >= 2500 && !tripped && !isTutorial)
            run2500NoTrip = true;
        if( Distance >= 5000 && !tripped && !isTutorial)
            run5000NoTrip = true;
        
        //Save previous position
        prevPosition = myTransform.position;
        
        if(!isPlayingDeath)
            CheckTilt();
        
        // Skateboard push-offs every 5 to 10 s on flat ground; if airborne or sliding when due, it
        // retries in 2 to 4 s.
        if(skateboarding)
        {
            skateboardStepTimer -= Time.deltaTime;
            if(skateboardStepTimer < 0)
            {
                if(!jumping && sliding == 0)
                {
                    SkateboardManager.selfRef.StartSkateboardStepAnimation();
                    skateboardStepTimer = Random.Range(5.0f, 10.0f);
                }
                else
                {
                    skateboardStepTimer = Random.Range(2.0f, 4.0f);
                }
            }
        }
        
		// Apply gravity
        if (!grounded || verticalSpeed > 0) 
			verticalSpeed -= gravity * Time.deltaTime;

        // A boost counts as jumping for the pit and car checks.
        if(boosting)
            jumping = true;
        
        if (myTransform.rotation != Quaternion.LookRotation(moveDirection))
            myTransform.rotation = Quaternion.LookRotation(moveDirection);
		
        // Get Movement Vectors...
        // a little up, a little forward
        Vector3 movement = new Vector3(0, verticalSpeed, runSpeed);
        // On ramps an upward term scaled by runSpeed is added, so the climb keeps pace with
        // forward speed.
        if (ramp)
            movement += new Vector3(0, (runSpeed * Mathf.Tan(32.2f * Mathf.Deg2Rad)), 0);
        // Local move: y is verticalSpeed and z is runSpeed, both per second and then scaled to
        // this step; Translate applies it along the body's facing.
        movement *= Time.deltaTime;

        
        if (currTile.turn || (currTile.nextTile != null && currTile.nextTile.turn))
        {   
            // Vector3.Min caps each component at 2.5; negative components such as a falling y pass
            // through unchanged.
            movement = Vector3.Min(movement, maxMovement);
        }
		
        //Move lastMovement down so we can detect the average between 3 frames
        lastMovement3 = lastMovement2;
        lastMovement2 = lastMovement1;
        lastMovement1 = movement;
        
        // blocking before first move.
        if (!dying && !pauseHandler.IsPaused)
            myTransform.Translate(movement);
        
        //Calculate the distance last cycle
        float distDiff;
        // Distance is the absolute change along the travel axis only, so sideways lane moves never
        // add to it.
        if (Mathf.Abs(moveDirection.x) == 1)
            distDiff = Mathf.Abs(myTransform.position.x - prevPosition.x);
        else
            distDiff = Mathf.Abs(myTransform.position.z - prevPosition.z);
        
        if(!gameHud.inMainMenu)
            this.runDistance += distDiff;	

        // Floor clamp: the body is pushed back up to floor - 1.5 except during a resurrection;
        // while boosting it also resets vertical speed so ramp climbs end at the raised floor.
        if(myTransform.position.y < -1.5 + GetCurrentFloor() && !resurrecting)
        {
            myTransform.position = new Vector3(myTransform.position.x, -1.5f+GetCurrentFloor(), myTransform.position.z);

            //Do this for boost ramping
            if(boosting)
            {
                lastFloorTouched = GetCurrentFloor();
                verticalSpeed = 0;
            }
        }

        // A non-mount powerup on the current tile drifts along the player's facing at 35% of run
        // speed, 4.48 units/s at 12.8.
        PowerupControl pwp = currTile.currentPowerUp;
        if (pwp != null && !pwp.isMount)
            pwp.transform.Translate(new Vector3(0, 0, runSpeed*0.35f*Time.deltaTime), myTransform);
	}
    
    /// <summary>
    /// Awards rings for a ring pickup: the CoinBursts upgrade value when it is not 0, else
    /// GameValues.BONUS_RING_COUNT, then keeps running until the pickup's particles finish
    /// following the player.
    /// </summary>
    public IEnumerator RingPower(PowerupControl pwrUp)
    {
        //Play  sound for ring pinata
        soundManager.PlaySoundFromResources("Sounds/Game/SndGame_Pinata", SoundManager.SoundType.GameSounds);
        usedPowerup = true;
        float bonusRings = InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.CoinBursts);

        if (bonusRings == 0f)
        {
            ringCollector.AddRings(GameValues.BONUS_RING_COUNT);
        }
        else
        {
            ringCollector.AddRings((int)bonusRings);
        }
                                
        yield return StartCoroutine(PlayParticlesFollowingStreaker( pwrUp.particleOnActivate,  pwrUp.gameObject.transform, pwrUp.activatedParticleOffset, pwrUp.particlesFollowJump) );
    }

    /// <summary>
    /// Detaches the effect to the scene root, places it at the model plus offset every frame while
    /// it plays and turns it to face opposite the player, then parks it back under parent, zeroed
    /// and inactive. followJump uses the body root height instead of the model's.
    /// </summary>
    public IEnumerator PlayParticlesFollowingStreaker(ParticleSystem particles, Transform parent, Vector3 offset, bool followJump = false)
    {
        if(particles != null)
        {
            Vector3 newPos = modelOffset.transform.position;
            newPos.x += offset.x;
            newPos.y += offset.y;
            newPos.z += offset.z;
            particles.transform.position = newPos;
            particles.transform.parent = null; //ensure the particles are on root, in case the powerup triggered on a frog-hop
            particles.gameObject.SetActiveRecursively(true);
            particles.Play();
            
            while(particles.isPlaying)
            {
                newPos.y = modelOffset.transform.position.y + offset.y;
                newPos.x = modelOffset.transform.position.x + offset.x;
                newPos.z = modelOffset.transform.position.z + offset.z;
                if(followJump)  
                {
                    newPos.y = myTransform.position.y + offset.y;
                }
                particles.transform.position = newPos;
                particles.transform.rotation = myTransform.transform.rotation * Quaternion.Euler(0f, 180f, 0f);
                yield return null;
            }
            
            particles.transform.parent = parent;
            particles.transform.localPosition = Vector3.zero;
            particles.gameObject.SetActiveRecursively(false);
        }
        else
        {
            UtilScript.LogError("No particle effect, was expecting one");
        }
    }
    
    /// <summary>
    /// Dismount after a hit: mount loops stop, stumbleDismount plays on the player and on a
    /// tricycle accessory, and all mount flags drop. Non-tricycle mounts deactivate at once; the
    /// tricycle stays until LoseTricycle after the clip, and its accessory is unparented 0.3 s
    /// before the end so it is left behind.
    /// </summary>
    IEnumerator StumbleAndLoseMount()
    {
        if(TricycleManager.selfRef.audioLoop != null)
        {
            TricycleManager.selfRef.audioLoop.Stop();
            soundManager.RemoveAndDestroyLoopingSound(TricycleManager.selfRef.audioLoop);
        }
        if(MowerManager.selfRef.audioLoop != null)
        {
            MowerManager.selfRef.audioLoop.Stop();
            soundManager.RemoveAndDestroyLoopingSound(MowerManager.selfRef.audioLoop);
        }
        if(SkateboardManager.selfRef.audioLoop != null)
        {
            SkateboardManager.selfRef.audioLoop.Stop();
            soundManager.RemoveAndDestroyLoopingSound(SkateboardManager.selfRef.audioLoop);
        }
        LoadAndPlayAnimation("stumbleDismount");
        if (tricycling)
        {
            currMount.powerUpAccessory1Instance.animatableObj.animation.Play("stumbleDismount");
        }
        if (!tricycling && currMount != null)
            currMount.DeActivate();
        tricycling = false;
        mowing = false;
        pogoing = false;
        skateboarding = false;
        
        yield return new WaitForSeconds(animationLengths["stumbleDismount"]-.3f);
        if(currMount != null && currMount.powerUpAccessory1Instance != null && currMount.powerUpAccessory1Instance.transform != null) 
            currMount.powerUpAccessory1Instance.transform.parent = null;
        yield return new WaitForSeconds(.3f);
        LoseTricycle("run");
    }
    
    /// <summary>
    /// Clears every mount flag and the mount itself; a null crossFadeToAnimation keeps the current
    /// clip, which the hydrant and death paths use.
    /// </summary>
    public void LoseTricycle(string crossFadeToAnimation)
    {
        this.tricycling = false;
        this.mowing = false;
        this.pogoing = false;
        this.skateboarding = false;
        ResetLoopingSounds();
        if(currMount != null)
        {
            this.currMount.DeActivate();
            this.currMount = null;
        }

        if(!isPlayingDeath && crossFadeToAnimation != null)
            LoadAndCrossFadeAnimation(crossFadeToAnimation);
    }
    
    /// <summary>
    /// Big stumble slowdown: speed drops to the game mode's stumble speed and climbs back by 1% of
    /// the lost speed every recovery/100 seconds. From 20 down to 8 with recovery 2 it adds 0.12
    /// every 0.02 s, passes 20 after about 101 steps, roughly 2 s, and ends at 20 × 1.01 = 20.2. A
    /// mower with upgrade 2 or more skips it, and a resurrection restores the starting speed at
    /// once.
    /// </summary>
    private IEnumerator Trip(bool leftTrip, bool ignoreTripCoroutine = false)
    {
        if (alreadySlowed == true) 
		{
			yield break;
		}

        if( mowing && InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.MowerUpgrade) >= 2)
        {
            yield break;
        }

        tripped = true;
        tripping = true;
        alreadySlowed = true;
		
		float startingSpeed = runSpeed;
		runSpeed = gameMode.GetStumbleReduction();

        // tripping stays on for 0.4 s unless the caller manages it.
        if(!ignoreTripCoroutine)
            StartCoroutine(WaitForTripping());
		float timeStep = gameMode.GetStumbleRecovery()/100;
		
		while(runSpeed <= startingSpeed)
		{
            if(resurrecting)
            {
                runSpeed = startingSpeed;
                yield break;
            }
            
			yield return new WaitForSeconds(timeStep);
            
			runSpeed += ((startingSpeed - gameMode.GetStumbleReduction())*.01f);
			
		}
        runSpeed = startingSpeed*1.01f;
		alreadySlowed = false;

    }

    IEnumerator WaitForTripping()
    {
        yield return new WaitForSeconds(0.4f);

        tripping = false;
    }
    
    /// <summary>
    /// Common stumble response. Past the mower checks it cancels the slide and butt fire and plays
    /// a hurt line, then stops if a stumble is already slowing the player or the chaser is
    /// tackling. Otherwise the chaser trips, a large stumble also starts Trip, and the player
    /// either loses the mount or plays the stumble clip. Mower upgrade 1 ignores small stumbles and
    /// upgrade 2 ignores both.
    /// </summary>
    IEnumerator StumbleAnimation(bool largeStumble)
    {
        if(mowing && !largeStumble && InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.MowerUpgrade) >= 1)
            yield break;

        if(mowing && largeStumble && InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.MowerUpgrade) >= 2)
            yield break;

        StopCoroutine("Slide");
		buttSparks.emit = false;
        buttSmoke.emit = false;
		FlameButtOff();
        sliding = 0;
        // Int range 1 to 4 picks damage1 to damage4.
        int voiceIndex = Random.Range(1, 5);
        soundManager.PlaySoundFromResources("Sounds/VO/Player/" + folderNameVO + "/Damage/damage" + voiceIndex, SoundManager.SoundType.VO, 1f, Random.Range(0.9f, 1.1f));
        if (alreadySlowed || originalChaser.tackle)
            yield break;
        originalChaser.Trip(largeStumble);
        
        if (largeStumble)
			StartCoroutine(Trip(false));

        alreadySlowed = true;
        tripped = true;

        if (currMount)
            StartCoroutine(StumbleAndLoseMount());
        else
		    LoadAndCrossFadeAnimation(GetCurrentStumbleAnim(largeStumble));

		buttSparks.emit = false;
        buttSmoke.emit = false;
		
		if (sliding > 0) 
        {
			if (buttFire.emit)
				StartCoroutine("FlameButtAnimation");
				
			StopCoroutine("Slide");
			sliding = 0;
		}
        
		// Waits the stumble clip's length before clearing alreadySlowed, so hits during the clip
		// do not start another stumble.
		yield return new WaitForSeconds(animationLengths[GetCurrentStumbleAnim(largeStumble)]);
		
		// Returns to the run clip here only while a mount is still set and nothing else is playing
		// out.
		if (!buttFire.emit && !isPlayingDeath && sliding == 0 && !jumping && currMount)
        {
            Running(true);
		}
		alreadySlowed = false;
        
    }
    
    /// <summary>
    /// Chooses the run clip by priority: boost, tricycle, mower, skateboard, paint bucketing, pogo,
    /// a head prop, a paint bucket, a banana, else run. The paint choices play a step sound each
    /// call, and unless playMountAnim is false the mount plays the same name.
    /// </summary>
    public string GetCurrentRunAnim(bool playMountAnim = true)
    {
        string ret = "run";
        
		if(boosting)
			ret = "pelicanFlight";
        else if (tricycling)
            ret = "tricycleRun";
        else if (mowing)
            ret = "mowerRun";
        else if (skateboarding)
            ret = "skateboardIdle";
        else if (paintBucketing)
		{
			soundManager.PlaySoundFromResources("Sounds/Game/SndGame_PaintCanStep1", SoundManager.SoundType.GameSounds);
            ret = "paintBucketRun";
		}
        else if (pogoing)
            ret = "pogoRun";
        else if(braInstantiated || beehiveInstantiated)
            ret = "beehiveStumble";
		else if (paintBucket) 
		{
			soundManager.PlaySoundFromResources("Sounds/Game/SndGame_PaintCanStep1", SoundManager.SoundType.GameSounds);
			ret = "paintBucketRun";
		}
		else if (bananaPeel) 
		{
			ret = "bananaPeelStay";
		}

        if(currMount && playMountAnim)
        {
            currMount.PlayAnimation(ret);
        }

        return ret;
    }

    /// <summary>
    /// Starting cross-fades to the current run clip unless dying; stopping halts that clip by name.
    /// </summary>
    public void Running(bool start) 
    {

        if (start && !isPlayingDeath) 
            LoadAndCrossFadeAnimation(GetCurrentRunAnim());
        else 
            _animation.Stop(GetCurrentRunAnim(false));
    }
    
    string GetCurrentStumbleAnim(bool large)
    {
		if (large) return "largeStumble";
		return "smallStumble" ;
    }
    
    /// <summary>
    /// Picks a jump clip for the current mount, plays it at 1.25 when asked and not boosting, and
    /// returns its name for StartRunningAgain. Random.Range(0, 5) yields 0 to 4, so for tricycle,
    /// skateboard and pogo the first two tricks have a 1 in 5 chance each and the third 3 in 5; the
    /// mower's first three jumps are 1 in 5 each and mowerJump4 2 in 5. Tricycle and skateboard
    /// loops pause until landing.
    /// </summary>
    string GetCurrentJumpAnim(bool playAnimation)
    {
        string jumpAnim = "jump";
        string mountJumpAnim = null;

        if(tricycling)
        {
            if(TricycleManager.selfRef.audioLoop != null)
                TricycleManager.selfRef.PauseLoopingSounds(); 

            int animationIndex = Random.Range(0, 5);

            if (animationIndex == 0)
            {
                mountJumpAnim = "tricycleJumpBackFlip";
                jumpAnim = "tricycleJumpBackFlip";
            }
            else if (animationIndex == 1)
            {
                mountJumpAnim = "tricycleJumpRockOn";
                jumpAnim = "tricycleJumpRockOn";
            }
            else
            {
                mountJumpAnim = "tricycleJumpGeneric";
                jumpAnim = "tricycleJumpGeneric";
            }
        }
        else if(mowing)
        {
            int animationIndex = Random.Range(0, 5);
            
            if (animationIndex == 0)
            {
                mountJumpAnim = "mowerJump";
                jumpAnim = "mowerJump";
            }
            else if (animationIndex == 1)
            {
                mountJumpAnim = "mowerJump2";
                jumpAnim = "mowerJump2";
            }
            else if (animationIndex == 2)
            {
                mountJumpAnim = "mowerJump3";
                jumpAnim = "mowerJump3";
            }
            else
            {
                mountJumpAnim = "mowerJump4";
                jumpAnim = "mowerJump4";
            }
        }
        else if(skateboarding)
        {
            if(SkateboardManager.selfRef.audioLoop != null)
                SkateboardManager.selfRef.PauseLoopingSounds();  
            
            int animationIndex = Random.Range(0, 5);
            
            if (animationIndex == 0)
            {
                mountJumpAnim = "skateboardJumpGrab";
                jumpAnim = "skateboardJumpGrab";
            }
            else if (animationIndex == 1)
            {
                mountJumpAnim = "skateboardJumpTrick";
                jumpAnim = "skateboardJumpTrick";
            }
            else
            {
                mountJumpAnim = "skateboardJumpOllie";
                jumpAnim = "skateboardJumpOllie";
            }
        }
        else if(pogoing)
        {
            int animationIndex = Random.Range(0, 5);
            
            if (animationIndex == 0)
            {
                mountJumpAnim = "pogoJump03";
                jumpAnim = "pogoJump03";
            }
            else if (animationIndex == 1)
            {
                mountJumpAnim = "pogoJump02";
                jumpAnim = "pogoJump02";
            }
            else
            {
                mountJumpAnim = "pogoJump01";
                jumpAnim = "pogoJump01";
            }
        }

        if(playAnimation && !boosting)
        {
            LoadAndPlayAnimation( jumpAnim, 1.25f);

            if(mountJumpAnim != null && currMount != null)
                currMount.PlayAnimation( mountJumpAnim);
        }

        return jumpAnim;
    }
    
    #region Collision Functions
    /// <summary>
    /// Leaving a ramp restores the model's pitch to the body's and ends ramp mode.
    /// </summary>
    void OnCollisionExit(Collision hit)
    {
        if(null != hit.collider && hit.collider.CompareTag("Ramp"))
        {
            modelOffset.rotation = myTransform.rotation;
            ramp = false;
        }
    }

    /// <summary>
    /// Routes a hit by the other object's tag. Ramps and pool guys, then taken pickups, return
    /// early; during a boost most hazards are shrugged off; then fence walls, roof edges, shadow
    /// immunity, deadly hits, props and stumble objects are checked in turn, so an earlier branch
    /// can end a hit before later ones see it. Once dying, only StumbleCar hits are still
    /// processed.
    /// </summary>
    void OnCollisionEnter(Collision hit)
    {
        GameObject go = hit.gameObject;
        PrintDebug("Player Collided with type "+go.tag);
        if(go.tag == "Untagged") PrintDebug(" ... named "+go.name);

        if(isPlayingDeath || dead || (dying && !go.CompareTag("StumbleCar")))
            return;
        
        if (go.CompareTag("Ramp") || go.CompareTag("PoolGuy"))
        {
            // On to-roof ramps the player enters ramp mode unless boosting; a mount also gets its
            // model pitched 32.2° back once to follow the slope.
            if(currTile.nextTile.myType == TileType.ToRoof || currTile.myType == TileType.ToRoof)
            {
                if(!boosting)
                { 
                    if (myTransform.rotation.eulerAngles.x != 32.2f && currMount != null && !ramp)
                    {
                        PrintDebug("... rotation update");
                        modelOffset.rotation *= Quaternion.Euler(-32.2f, 0,0); //hacky way to get the streaker on the contour of the ramp
                    }
                    PrintDebug("... flags set");
                    jumping = false;
                    ramp = true;
                }
                else
                {
                    PrintDebug("This is an else involving RAMP");
                }
                    
            }
            else if(currTile.myType == TileType.JumpSlideAvoidDeath && sliding > 0)
            {
                verticalSpeed = 0;
            }
            else
            { 
                verticalSpeed = Mathf.Tan(32.2f) * (boosting ? runSpeed * 0.75f * 0.45f : runSpeed * 0.45f);
            }
            if(sliding > 0 && currTile.myTileSet != TileSet.Yard && go.CompareTag("PoolGuy"))
                return;
            
            // A pool guy trips the player hard unless shadowing or boosting; outside the yard a
            // slide passes under it.
            if(go.CompareTag("PoolGuy") && !shadowing && !boosting)
            {
                if(currTile.myTileSet == TileSet.Yard || sliding <= 0)
                    StartCoroutine(StumbleAnimation(true));
            }
            return;
        }
        else if(go.CompareTag("Powerup"))
        { 
            //Collected a power up
            PowerupControl p = go.GetComponent<PowerupControl>();
            // The pickup leaves the tile whatever happens next.
            p.RemoveFromScene(currTile);
            if(p.powerupType == PowerupManager.PowerupType.Rings)
            {
                StartCoroutine(RingPower(p));
                return;
            }
            else if (p.powerupType == PowerupManager.PowerupType.BucketOCash)
            {
                // Bucket takes buckValues[1] and a wad buckValues[0]; cash and spins fall through
                // to the checks below, which no Powerup-tagged object matches.
                CollectCashPowerup(1, p,"Sounds/Game/SndGUI_Bucks" );
                

            }
            else if (p.powerupType == PowerupManager.PowerupType.WadOCash)
            {
                CollectCashPowerup(0, p,"Sounds/Game/SndGUI_SingleBuck" );
                
            }
            else if (p.powerupType == PowerupManager.PowerupType.FreeSpin)
            {
                CollectFreeSpin(p,"Sounds/SndGame_SlotSmallPrize" );

                
            }
            else if(!anyPowerUpActive || (currMount && !currPowerup && p.powerupType == PowerupManager.PowerupType.Shadow) || (currPowerup && (currPowerup.powerupType == PowerupManager.PowerupType.Shadow || currPowerup.powerupType == PowerupManager.PowerupType.Vacuum ) && p.isMount))
            { 
                FlameButtOff(); // life savings
                if(p.isMount)
                    currMount = p;
                else
                    currPowerup = p;
                
                if(p.powerupType == PowerupManager.PowerupType.Invulnerable)
                {
                    StartCoroutine(PelicanManager.selfRef.DoEffect(runSpeed, Distance, p));
                }
                else if(p.powerupType == PowerupManager.PowerupType.Shadow)
                {
                    StartCoroutine(ShadowManager.selfRef.DoEffect(p));
                }
                else if(p.powerupType == PowerupManager.PowerupType.Vacuum)
                {
                    StartCoroutine(VacuumManager.selfRef.DoEffect(p));
                }
                else if(p.powerupType == PowerupManager.PowerupType.Tricycle)
                {
				    // A mount of the type already ridden is stored, but its effect is not
				    // restarted.
				    if(!tricycling)
						StartCoroutine(TricycleManager.selfRef.DoEffect(p));   
                }
                else if(p.powerupType == PowerupManager.PowerupType.Mower)
                {
                    if(!mowing)
						StartCoroutine(MowerManager.selfRef.DoEffect(p));   
                }
                else if(p.powerupType == PowerupManager.PowerupType.Pogo)
                {
                    if(!pogoing)
						StartCoroutine(PogoManager.selfRef.DoEffect(p));   
                }
                else if(p.powerupType == PowerupManager.PowerupType.Skateboard)
                {
                    if(!skateboarding)
						StartCoroutine(SkateboardManager.selfRef.DoEffect(p));   
                }

                return;
            }
            
        }
        
        // immunity.
        
        if(boosting)
        {
            // Wall, stumble and chaser colliders are switched off so the boost passes through
            // them.
            if (go.CompareTag("Walls") || go.CompareTag("Stumble") || go.CompareTag("Chaser"))
                hit.collider.enabled = false;
            
            if (go.CompareTag("Moveable") || go.CompareTag("Powerline")) 
            {
                // Moveables and power lines give a small hop; moveables are also pushed away along
                // the contact normal.
                verticalSpeed = 2;
                if(go.CompareTag("Moveable"))
                {
                    hit.rigidbody.AddForce(hit.contacts[0].normal * -302);
                }
            }
            
            // Trucks and cars make the boosting player bounce with a stumble clip.
            if (go.CompareTag("TruckSplat") || go.tag.Contains("Car")) 
                StartCoroutine(BounceOffSomething());

            if (go.CompareTag("Tree"))
                StartCoroutine(PlayParticleAndDie(leaveParticle));
                
            PlaySoundForObject(go);
            return;
        }
        
        
        /***************************** FENCE STUFF ***********************************/
        if (go.tag.Contains("Walls") && !isPlayingDeath)
        { 
            //Ignore collision vs left or right when going forward, or vice versa
            if(currTile.myTileSet != TileSet.Roof)
            {
                // Off roofs, a wall whose contact normal points across the travel axis is one the
                // player runs alongside, so it is ignored; facing along x, a normal mostly along z
                // is such a wall.
                if(Mathf.Abs(moveDirection.x) == 1 && Mathf.Abs(hit.contacts[0].normal.z) > 0.9f)
                {
                    return;
                }
                else if(Mathf.Abs(moveDirection.z) == 1 &&  Mathf.Abs(hit.contacts[0].normal.x) > 0.9f)
                {
                    return;
                }
            }

            //If Slide Pass Through
            if(currTile.slideCollider != null && sliding > 0)
            {
                // With a slide collider on the tile, a slide passes through and the wall is
                // switched off.
                hit.collider.enabled = false;
                return;
            }

            // Restores the normal material before a death animation while shadowing.
            if(shadowing)
                playerRenderer.material = origMaterial; //Fixes bug where you can lose the material when you stop running

            //Slide into wall death
            if( sliding > 0 && currTile.myTileSet != TileSet.Yard)
            {
                // Sliding into a wall off the yard is a slide death, ending 1.5 s after its clip.
                OnDeathFromCollision(GameOverScript.DeathType.SlideIntoWall, "slideIntoWallDeath", 1.5f, false);
                buttSparks.emit = false;

                soundManager.PlaySoundFromResources("Sounds/Game/SndGame_FenceHit" + Random.Range (1, 3), SoundManager.SoundType.GameSounds);
            }
            //Back yard crashes through wall
            else if( jumping &&
                currTile.turn                                       )
            {
                // Hedge death: the run ends 0.5 s after the clip, the body sinks to the floor over
                // the clip and the model is then hidden below.
                OnDeathFromCollision(GameOverScript.DeathType.Hedge, "hedgeDeath", 0.5f, false);
                if (Random.value < 0.5f) 
                {
                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_HedgeImpact1", SoundManager.SoundType.GameSounds);
                } 
                else 
                {
                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_HedgeImpact2", SoundManager.SoundType.GameSounds);
                }
                StartCoroutine(FallIntoHedges(animationLengths["hedgeDeath"], true));
                StartCoroutine(PlayParticleAndDie(leaveParticle));
            }
            else if(currTile.myTileSet == TileSet.Yard && currTile.turn)
            { 
                OnDeathFromCollision(GameOverScript.DeathType.Fence, "runIntoWall");
                    StartCoroutine(PlayParticleAndDie(starParticle));
                    
                    if(currTile.myTileSet == TileSet.Yard)
                    {
                        if (Random.value < 0.5) 
                        {
                            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_HedgeImpact1", SoundManager.SoundType.GameSounds);
                        } 
                        else 
                        {
                            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_HedgeImpact2", SoundManager.SoundType.GameSounds);
                        }
                    }
                    
                
                if(Mathf.Abs(moveDirection.x) == 1)
                    myTransform.position= new Vector3(currTile.transform.position.x + moveDirection.x * 1.4f,
                        myTransform.position.y, myTransform.position.z);
                else
                    myTransform.position = new Vector3(myTransform.position.x, myTransform.position.y,
                        currTile.transform.position.z + moveDirection.z * 1.4f);
                soundManager.PlaySoundFromResources("Sounds/Game/SndGame_FenceHit" + Random.Range(1, 3), SoundManager.SoundType.GameSounds);
                StartCoroutine(PlayParticleAndDie(woodParticle));
                
                StartCoroutine(HeadStuckInFence(animationLengths["runIntoWall"] + 1.5f));
            }
            else
            {

                if(currTile.turn)
                {
                    // On a turn tile with no other case, the run ends at once with no death clip.
                    StartCoroutine(GameOverTimeOut(.0f, false));
                    PrintDebug("We don't have a death sound/animation for " + go.tag + " on tile " + currTile.name);
                }

            }
        }
        /***************************** END FENCE STUFF ***********************************/

        if (go.CompareTag("RoofSide"))
        {
            HandleRoofDeath();
        }
        
        // While shadowing, only the to-roof splat and a roof turn pit still reach the death
        // checks; other hits just play their sound.
        if(shadowing && !go.CompareTag("ToRoofSplat"))
        {
            if(go.CompareTag("Pit") && currTile.myTileSet == TileSet.Roof && currTile.turn)
            {}
            else
            {

                PlaySoundForObject(go);
                return;
            }
        }
        
        // Truck splat needs the player upright; sliding under it passes. Both splats end the run
        // 1.5 s after the clip and sink the body over three quarters of it.
        if ((go.CompareTag("TruckSplat") && sliding == 0 ) || go.CompareTag("ToRoofSplat")) 
        {
            if(shadowing)
                playerRenderer.material = origMaterial;
            if(go.CompareTag("TruckSplat"))
                 OnDeathFromCollision(GameOverScript.DeathType.MovingTruck,"runSplat", 1.5f);
            else
                OnDeathFromCollision(GameOverScript.DeathType.ToRoofSplat,"runSplat", 1.5f);

            StartCoroutine(PlayParticleAndDie(starParticle));

            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_TruckImpact02", SoundManager.SoundType.GameSounds);

            StartCoroutine(FallIntoHedges(animationLengths["runSplat"] * 0.75f, false));
        }
        // If hit was a flatbed truck
        else if ( go.CompareTag("Flatbed") && sliding == 0 )
        {
			OnDeathFromCollision(GameOverScript.DeathType.Flatbed,"flatbedDeath", 1f);
            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_TruckImpact01", SoundManager.SoundType.GameSounds);
            StartCoroutine(PlayParticleAndDie(starParticle));
            StartCoroutine(FallIntoHedges(0.0f, false));
        }
        // if hit was a manhole cover
        else if( go.tag.Equals("Manhole") )
        {
            // Snap Streaker into position.
            Vector3 dTile = Vector3.Scale(this.moveDirection, new Vector3(-1.4f, 0.0f, -1.4f));
            this.myTransform.position = go.transform.position + dTile;
            OnDeathFromCollision(GameOverScript.DeathType.Manhole, "manholeDeath", 1.0f, true);
            blobShadowProjector.renderer.enabled = false;
            StartCoroutine(DropStreaker("manholeDeath"));
            // The voice line plays at 90% of the clip.
            StartCoroutine(PlaySoundDelayed( this.manholeVOPath, this.animationLengths["manholeDeath"] * 0.9f, SoundManager.SoundType.VO) );
        }
        //If hit was a Pit or Pool
        else
        {
            // Jumping into a pit, trench or pool: effect delays are set to 1 s so the splash or
            // dust lands with the fall, and the body either drops off the roof or is pulled back
            // toward the centre.
            if (jumping && (go.CompareTag("Pit") || go.CompareTag("Trench") || go.tag == "Pool")) 
            {
                if(shadowing)
                    playerRenderer.material = origMaterial;
                
                pauseShift = true;

                dustParticle.startDelay = 1f;
                waterParticle.startDelay = 1f;

                ParticleSystem[] waterparticles = waterParticle.GetComponentsInChildren<ParticleSystem>(); 
                foreach (ParticleSystem p in waterparticles)
                {
                    p.startDelay = 1f;
                }

                // The water effect's first child starts after 0.5 s.
                waterParticle.transform.GetChild(0).GetComponent<ParticleSystem>().startDelay = .5f;
                
                _animation.Stop();
                if (currTile.myTileSet == TileSet.Roof) 
                {
                    StartCoroutine(FallOffHouse(animationLengths["jumpIntoPitDeath"]));
                } 
                else 
                {
                    StartCoroutine(PullBackToCenter(animationLengths["jumpIntoPitDeath"]));
                }

                if (go.CompareTag("Pool"))
                {
                    
                    StartCoroutine(PlayParticleAndDie(waterParticle));
                    StartCoroutine(PlaySoundDelayed("Sounds/Game/SndGame_PondSplash", this.waterParticle.startDelay, SoundManager.SoundType.GameSounds));

                    // A pool whose tile accessory is a koi pond records the koi death instead.
                    if(currTile.accessory != null && currTile.accessory.name.Contains("Koi"))
                        OnDeathFromCollision(GameOverScript.DeathType.KoiPond, "jumpIntoPitDeath", 1f, true);
                    else
                        OnDeathFromCollision(GameOverScript.DeathType.Pool, "jumpIntoPitDeath", 1f, true);
                }
                else if (go.CompareTag("Pit") && currTile.myTileSet != TileSet.Roof)
                {
                    OnDeathFromCollision(GameOverScript.DeathType.Pit, "jumpIntoPitDeath", 1.0f, true);
                    StartCoroutine(PlayParticleAndDie(dustParticle));
                    StartCoroutine(PlaySoundDelayed("Sounds/Game/SndGame_PitImpact" + Random.Range (1, 3), this.dustParticle.startDelay, SoundManager.SoundType.GameSounds));
                }
                else
                {

                    // Remaining case: a roof pit or trench; the impact plays when the clip ends.
                    OnDeathFromCollision(GameOverScript.DeathType.FallOffRoof, "jumpIntoPitDeath",1f, true);
                    StartCoroutine(PlaySoundDelayed("Sounds/Game/SndGame_PitImpact" + Random.Range (1, 3), animationLengths["jumpIntoPitDeath"], SoundManager.SoundType.GameSounds));
                }
                
                
                
            } 
            else 
            {
                if ( go.CompareTag("Pit") || go.CompareTag("Pool") || go.CompareTag("Trench") ) 
                {
                
                    // Running in: effects wait 1.6 s and DropStreaker hides the model when the
                    // clip ends.
                    dustParticle.startDelay = 1.6f;
                    waterParticle.startDelay = 1.6f;
                    ParticleSystem[] waterparticles = waterParticle.GetComponentsInChildren<ParticleSystem>(); 
                    foreach (ParticleSystem p in waterparticles)
                    {
                        p.startDelay = 1.6f;
                    }
                    
                    if (go.tag == "Pool")
                    {
                        StartCoroutine(DropStreaker("runIntoPitDeath"));
                        
                        StartCoroutine(PlayParticleAndDie(waterParticle));
                        
                        StartCoroutine(PlaySoundDelayed("Sounds/Game/SndGame_PondSplash", this.waterParticle.startDelay, SoundManager.SoundType.GameSounds));

                        if(currTile.accessory != null && currTile.accessory.name.Contains("Koi"))
                            OnDeathFromCollision(GameOverScript.DeathType.KoiPond, "runIntoPitDeath", 1.5f, true);
                        else
                            OnDeathFromCollision(GameOverScript.DeathType.Pool, "runIntoPitDeath", 1.5f, true);
                    }
                    else 
                    {
                        // On a roof a run into a pit or trench records no death here; only the
                        // drop and effects run.
                        if(go.CompareTag("Pit") || go.CompareTag("Trench"))
                            if (currTile.myTileSet != TileSet.Roof) 
                                OnDeathFromCollision(GameOverScript.DeathType.Pit, "runIntoPitDeath", 1.5f, true);
                        
                        StartCoroutine(DropStreaker("runIntoPitDeath"));
                        
                        StartCoroutine(PlayParticleAndDie(dustParticle));
                        
                        StartCoroutine(PlaySoundDelayed("Sounds/Game/SndGame_PitImpact" + Random.Range (1, 3), this.dustParticle.startDelay, SoundManager.SoundType.GameSounds));
                    }
                }

                else if (go.CompareTag("TrenchSide") || go.CompareTag("PoolSide"))
                {
                    // direction's sign tells which side of the tile centre the hazard is on
                    // relative to travel: running +z with the side 1 unit toward +x gives +1, the
                    // right; along x the z gap is negated by moveDirection.x.
                    float direction = 0;
                    if (Mathf.Abs(moveDirection.x) == 1)
                        direction = -1 * moveDirection.x * (hit.transform.position.z - currTile.transform.position.z);    
                    else 
                        direction = moveDirection.z * (hit.transform.position.x - currTile.transform.position.x);

                    dustParticle.startDelay = 0.3f;
                    waterParticle.startDelay = 0.3f;

                    ParticleSystem[] waterparticles = waterParticle.GetComponentsInChildren<ParticleSystem>(); 
                    foreach (ParticleSystem p in waterparticles)
                    {
                        p.startDelay = 1f;
                    }
                    waterParticle.transform.GetChild(0).GetComponent<ParticleSystem>().startDelay = .5f;

                    string anim = string.Empty;
                    if (!currTile.trench && !go.CompareTag("PoolSide"))
                    {
                        if (direction > 0) 
                            anim = "slipOffRoofRight";
                        else
                            anim = "slipOffRoofLeft";

                        currentDeathType = GameOverScript.DeathType.FallOffRoof;
                        
                    }
                    else if (go.CompareTag("PoolSide"))
                    {
                        StartCoroutine(PlayParticleAndDie(waterParticle));
                        
                        StartCoroutine(PlaySoundDelayed("Sounds/Game/SndGame_PondSplash", this.waterParticle.startDelay, SoundManager.SoundType.GameSounds));

                        anim = "slipOffRoofLeft";
                        currentDeathType = GameOverScript.DeathType.Pool;
                    }
                    else if (currTile.directionReference != null)
                    {
                        // With a direction reference, the fall side comes from whether the
                        // reference lies left or right of the player.
                        Vector3 objectRelativeToPlayer = myTransform.InverseTransformPoint(currTile.directionReference.position);
                        if(objectRelativeToPlayer.x < 0)
                        {
                            anim = "slipOffRoofLeft";
                        }
                        else
                        {
                            anim = "slipOffRoofRight";
                        }
                        StartCoroutine(PlayParticleAndDie(dustParticle));
                        
                        StartCoroutine(PlaySoundDelayed("Sounds/Game/SndGame_PitImpact" + Random.Range (1, 3), this.dustParticle.startDelay, SoundManager.SoundType.GameSounds));

                        currentDeathType = GameOverScript.DeathType.SlideIntoTrench;
                    }
                    else
                    {
                        UtilScript.LogError("Something has gone terribly wrong deciding which direction to fall in");
                    }
                    // Every side case centres the lane and ends the run 0.5 s after its clip.
                    targetShift = 0;
                    OnDeathFromCollision(currentDeathType, anim, 0.5f, true);
                    PrintDebug("We don't have a death sound for slipping sideways into a trench");


                }
                else if (go.CompareTag("RoofPit"))
                {
                    HandleRoofDeath();
                }
                //if hit was Powerline
                else if (go.CompareTag("Powerline") && sliding == 0) 
                {
                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_PowerlineHit", SoundManager.SoundType.GameSounds);
                    OnDeathFromCollision( GameOverScript.DeathType.Powerline, "powerLineDeath",1f );
                    StartCoroutine(FallIntoHedges(0.5f, false));
                    StartCoroutine(TurnBlack(animationLengths["powerLineDeath"]));
                    StartCoroutine(PlayParticleAndDie(lightningParticle));                  
                }
                // Hit the tree? Deal with it now!
                else if (go.tag.Equals("Tree") && sliding == 0 )
                {
                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_HedgeImpact1", SoundManager.SoundType.GameSounds);
                    OnDeathFromCollision( GameOverScript.DeathType.TreeBranch, "treeDeath", 0.5f, false);
                    StartCoroutine(FallIntoHedges(0.5f, false));
                    StartCoroutine(PlayParticleAndDie(starParticle));
                    StartCoroutine(PlayParticleAndDie(leaveParticle));
                }
                else if (go.tag.Equals("ClothesLine") && sliding == 0) 
                {
                    // A second line replaces the bra, which is sized to the head, parented to the
                    // head end joint and lifted by the streaker's offset divided by the head's y
                    // scale to cancel the parent scale.
                    if(braInstantiated != null) Destroy(braInstantiated.gameObject);
                    myCam.ScreenShake(false);
                    braInstantiated = (Transform)Instantiate(braPrefab, headEndJoint.position, Quaternion.identity);
                    braInstantiated.localScale = headJoint.localScale;
                    braInstantiated.parent = headEndJoint;
                    braInstantiated.localPosition = new Vector3(0, GetHeadBraOffset()/headJoint.localScale.y, 0);
                    braInstantiated.localRotation = Quaternion.identity;
                    
                    //tie up for bounce
                    Running(false);
                    if(currMount == null)
                        LoadAndCrossFadeAnimation("beehiveStumble");
                    // The bra stays for three beehiveStumble lengths via ClothesLineTimer; no
                    // death is started here.
                    StartCoroutine( ClothesLineTimer(braInstantiated, animationLengths["beehiveStumble"]) );
                    currentDeathType = GameOverScript.DeathType.ClothesLine;
                }
                else if(jumping && go.CompareTag("CarDeath")) 
                {
                    // Snaps onto the nearest car-top point; with none within 1000 units the body
                    // stays put.
                    float smallestDist = 1000f;
                    Transform bestHeadPos = myTransform;
                    
                    foreach (Transform ht in currTile.accessory.carTopPositions) 
                    {
                        
                        float dist = Vector3.Distance(myTransform.position, ht.position);
                        if (dist < smallestDist)
                        {
                            smallestDist = dist;
                            bestHeadPos = ht;
                        }
                    }
                    myTransform.position = bestHeadPos.position;
                    pauseShift = true;
                    OnDeathFromCollision( GameOverScript.DeathType.Car, "carDeathJump", 1f, false );
                    dying = true;

                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_CarImpact01", SoundManager.SoundType.GameSounds);

                    StartCoroutine(PlayParticleAndDie(starParticle));
                }
                else if(!jumping && go.CompareTag("CarDeath")) 
                {
                    // Running into a car side-on: the lane is pushed to the side the player is on,
                    // and the model is lifted 0.5 and moved back 2.5 or 1 depending on the side
                    // and on whether the accessory is a car row.
                    targetShift = OnRightSide() ? 1 : -1;  

                    // Clearing startGame stops Update and FixedUpdate from moving the player.
                    gameHud.startGame = false;
                    //Flip direction based on car type
                    float modifier = 0f;
                    if (null == currTile.accessory ||
                   currTile.accessory.name.Contains("CarRow")) 
                    {
                        modifier = OnRightSide() ? -2.5f : -1f;
                    }
                    else   // Car Parallel Parking
                    {
                        modifier = OnRightSide() ? -1f : -2.5f;
                    }
                    
                    modelOffset.Translate(0, 0.5f, modifier);
                    OnDeathFromCollision( GameOverScript.DeathType.Car, "carCollide", 1f, false);
                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_CarImpact02", SoundManager.SoundType.GameSounds);
                    StartCoroutine(PlayParticleAndDie(starParticle));
                }
                else if(go.CompareTag("Beehive") && sliding == 0) 
                {
                    OnHitBeehive(hit);
                }
                else if(go.CompareTag("Banana"))
                {
                    OnHitBanana(hit);
                }
                else if(go.CompareTag("Hydrant"))
                {
                    OnHitHydrant(hit);
                }
                else if(go.CompareTag("PaintBucket"))
                {
                    OnHitPaintBucket(hit);
                }
                else if(go.CompareTag("FlowerPots"))
                {
                    OnHitFlowerPot(hit);
                }
                else if(go.CompareTag("Barricade"))
                {
                    OnHitBarricade(hit);
                }
                else if(go.CompareTag("GarbageCans"))
                {
                    OnHitGarbageCan(hit);
                }
                else if(go.CompareTag("GarbageBag"))
                {
                    OnHitGarbageBag(hit);
                }       
            }
        }

        // Props and stumble objects are handled last for every hit not already in a death;
        // Moveable shares the barricade response.
        if(!isPlayingDeath)
        {
            if(go.CompareTag("Moveable") || go.CompareTag("Barricade"))
            {
                OnHitBarricade(hit);
            }
            else if(go.CompareTag("StumbleBox") || go.CompareTag("StumbleFlatbed") || go.CompareTag("Stumble") || go.CompareTag("StumbleCar")|| go.CompareTag("Satellite") || go.CompareTag("ShortFence") || go.CompareTag("StumbleEdge") || go.CompareTag("StumbleMower"))
            {
                //If Slide Pass Through
                if(currTile.slideCollider != null && sliding > 0)
                {
                    // With a slide collider on the tile, a slide passes through the obstacle.
                    hit.collider.enabled = false;
                    return;
                }

                if (go.CompareTag("StumbleCar")) 
                {
                    OnHitStumbleCar(hit);
                }
                else if(go.CompareTag("StumbleBox"))
                {
                    // A box on a side-stumble tile is a small stumble, elsewhere a large one.
                    if(currTile.currentType == TileType.StumbleSide)
                        StartCoroutine(StumbleAnimation(false));
                    else
                        StartCoroutine(StumbleAnimation(true));
                    
                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_Cardboard0" + Random.Range (1, 4), SoundManager.SoundType.GameSounds);
                }
                else if (go.CompareTag("StumbleFlatbed")) 
                {
                    StartCoroutine(StumbleAnimation(true));
                    // A small hop upward as the stumble starts.
                    verticalSpeed = 2;
                    float rand = Random.value;
                    if (rand < 0.5f) {
                        soundManager.PlaySoundFromResources("Sounds/Game/SndGame_TruckImpact01", SoundManager.SoundType.GameSounds);
                    } else {
                        soundManager.PlaySoundFromResources("Sounds/Game/SndGame_TruckImpact02", SoundManager.SoundType.GameSounds);
                    }
                }
                else if(go.CompareTag("Satellite"))
                {
                    StartCoroutine(StumbleAnimation(true));
                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_SatelliteHit", SoundManager.SoundType.GameSounds);
                }
                else if (go.CompareTag("StumbleEdge") )
                {
                    StartCoroutine(StumbleAnimation(false));
                    // cost of doing business.
                    verticalSpeed = 1;
                }
                else if (go.CompareTag("ShortFence") )
                {
                    OnHitShortFence(hit);
                }
                else if (go.CompareTag("StumbleMower") )
                {
                    StartCoroutine(StumbleAnimation(false));
                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_CarImpact01", SoundManager.SoundType.GameSounds);
                }
                else if (go.CompareTag("StumblePylon") )
                {
                    StartCoroutine(StumbleAnimation(false));
                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_PylonHit", SoundManager.SoundType.GameSounds,1.25f);
                }
                else
                {
                    StartCoroutine(StumbleAnimation(false));
                }
            } 
        }
        
        // Any death begun by this hit releases the held powerup and mount from the body.
        if (dying && currPowerup != null) 
        {
            PrintDebug("detach powerup from player");
            this.currPowerup.DetachFromStreaker(this.myTransform);
        }
        if (dying && currMount) 
        {
            PrintDebug("detach powerup from player");
            currMount.DetachFromStreaker(this.myTransform);
            
        }
    }

    /// <summary>
    /// Adds buckValues[index] bucks, or 1 when the list is shorter, to the run, the session stats
    /// and the saved lifetime total, shows it on the HUD and plays the pickup's particles.
    /// </summary>
    private void CollectCashPowerup(int index, PowerupControl powerup, string powerupSoundLoc )
    {
        int ammount = 1;
        if(index < buckValues.Count)
        {
            ammount = buckValues[index];
        }
        bucksCollected += ammount;
        StatsTracking.buckCount += ammount;
        soundManager.PlaySoundFromResources(powerupSoundLoc, SoundManager.SoundType.GameSounds);
        KeychainPrefs.SetInt("totalBucksCollected", KeychainPrefs.GetInt("totalBucksCollected", 0) + ammount);
        this.gameHud.DisplayBucks(ammount);
        StartCoroutine(PlayParticlesFollowingStreaker( powerup.particleOnActivate,  powerup.gameObject.transform, powerup.activatedParticleOffset, powerup.particlesFollowJump) );
        

    }
    /// <summary>
    /// Counts one spin for the run, the session stats, the inventory and the saved lifetime total,
    /// then plays the pickup's particles.
    /// </summary>
    private void CollectFreeSpin(PowerupControl powerup, string powerupSoundLoc)
    {
        spinsCollected += 1;
        StatsTracking.spinCount ++;
        soundManager.PlaySoundFromResources(powerupSoundLoc, SoundManager.SoundType.GameSounds);
        InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Spins, 1, InventoryManager.TransactionType.Earned);
        KeychainPrefs.SetInt("totalSpinsCollected", KeychainPrefs.GetInt("totalSpinsCollected", 0) + 1);
        this.gameHud.DisplaySpins();
    
        StartCoroutine(PlayParticlesFollowingStreaker( powerup.particleOnActivate,  powerup.gameObject.transform, powerup.activatedParticleOffset, powerup.particlesFollowJump) );
        
    }

    /// <summary>
    /// Starts the death and schedules GameOverTimeOut for clip length plus timeout; a 2 s runSplat
    /// with 1.5 ends the run at 3.5 s.
    /// </summary>
    void OnDeathFromCollision(GameOverScript.DeathType deathType, string animationToPlay, float timeout, bool disableShadow = false)
	{
		OnDeathFromCollision(deathType, animationToPlay);
        
        StartCoroutine(GameOverTimeOut(animationLengths[animationToPlay] + timeout, disableShadow));
    }
    
    /// <summary>
    /// Core death start: stops the run clip, cross-fades to the death clip and sets the death flags
    /// that block further input, collisions and clip changes.
    /// </summary>
    private void OnDeathFromCollision(GameOverScript.DeathType deathType,string animationToPlay)
    {
        Running(false);

		LoadAndCrossFadeAnimation(animationToPlay);
        isPlayingDeath = true;
        dying = true;
        this.currentDeathType = deathType;
    }
    
    /// <summary>
    /// Replaces any stuck beehive with a new one on the head, shakes the camera and, when not
    /// mounted, loops beehiveStumble until BeehiveTimer clears the hive.
    /// </summary>
    void OnHitBeehive(Collision hit)
    {
    	
        if(beehiveInstantiated != null) 
            Destroy(beehiveInstantiated.gameObject);
        
        beehiveInstantiated = (Transform) Instantiate(beehivePrefab);
		beehiveInstantiated.parent = headJoint.parent;
		beehiveInstantiated.localPosition = new Vector3(0,-0.3225f,0);
        
        myCam.ScreenShake(false);
        soundManager.PlaySoundFromResources(this.beehiveHitSoundPath, SoundManager.SoundType.VO,2);
        if(currMount == null)
        {
            Running(false);
            LoadAndCrossFadeAnimation("beehiveStumble");
            _animation["beehiveStumble"].wrapMode = WrapMode.Loop;
        }

        StartCoroutine(BeehiveTimer(hit.transform, animationLengths["beehiveStumble"]));
    }
    
    /// <summary>
    /// Mowers ignore peels. Otherwise props are swapped, the slide and butt fire stop, and a
    /// mounted player loses the mount while an unmounted one gets a peel on the foot, the banana
    /// clips and a chaser trip.
    /// </summary>
    void OnHitBanana(Collision hit)
    {
		if (mowing) 
            return;
        
		if (bananaPeel) 
            Destroy (bananaPeel.gameObject);
        
		if (paintBucket) 
        {
            paintBucketing = false;
			Destroy (paintBucket.gameObject);
		}
		
		StopCoroutine("Slide");
		sliding = 0;
		buttSparks.emit = false;
        buttSmoke.emit = false;
		FlameButtOff();

        this.hitBanana ++;
		
        if (currMount)
        {
            StartCoroutine(StumbleAndLoseMount());
        } 
        else 
        {
            Transform banana = (Transform) Instantiate(bananaPrefab);
            banana.parent = footJoint;
            banana.localPosition = Vector3.zero;
            banana.localRotation = Quaternion.identity;
            bananaPeel = banana;
            Running(false);
            LoadAndCrossFadeAnimation("bananaPeelEnter");
            originalChaser.Trip(false);
            soundManager.PlaySoundFromResources(this.bananaVOPath, SoundManager.SoundType.GameSounds);
            // The peel stays for eight bananaPeelStay lengths; since that clip plays at half
            // speed, that is four loops.
            StartCoroutine(BananaStumble(banana, hit.transform));
        }
    }
    
    void OnHitHydrant(Collision hit)
    {
        // Mower upgrade 2 counts the hit for the achievement but ignores it.
        if (mowing && InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.MowerUpgrade) >= 2)
        {
            hitHydrant++;
            return;
        }
        
        if (currMount)
            LoseTricycle(null);

		FlameButtOff();
        
        this.hitHydrant ++;
        // The hydrant's side is judged in the player's local space: negative x is to the left,
        // which starts HydrantStumble(true) and shoves the player right.
        Vector3 localPos = myTransform.InverseTransformPoint(hit.transform.position);

        originalChaser.Trip( false);

		tripping = true;
        if (localPos.x < 0) 
        {
            StartCoroutine(HydrantStumble( true));
        }
        else if(localPos.x > 0) 
        {
            StartCoroutine(HydrantStumble( false));
        }
        else
        {
            UtilScript.LogError("Strange direction returned from InverseTransformPoint in Hydrant script");
        }
    }
    
    /// <summary>
    /// Takes one bucket at a time; mowers only clang. Otherwise the slide and butt fire stop, and a
    /// mounted player loses the mount while an unmounted one gets the bucket on the knee and the
    /// paint clips.
    /// </summary>
    void OnHitPaintBucket(Collision hit)
    {
        //only take cans one at a time.
		if (paintBucket) 
            return;
        
		if (mowing) 
        {
            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_PaintCanHit", SoundManager.SoundType.GameSounds);
			return;
		}
		
		if (bananaPeel) 
            Destroy (bananaPeel.gameObject);
        
		StopCoroutine("Slide");
		sliding = 0;
		buttSparks.emit = false;
        buttSmoke.emit = false;
		FlameButtOff();
		soundManager.PlaySoundFromResources("Sounds/Game/SndGame_PaintCanStep2", SoundManager.SoundType.GameSounds);
		
        if (currMount)
        {
            StartCoroutine(StumbleAndLoseMount());
        } 
        else 
        {
		
            paintBucketing = true;
            Transform bucket = (Transform) Instantiate(paintBucketPrefab);
            bucket.parent = kneeJoint;
            // Fixed placement and a 20° tilt so the bucket sits on the knee joint.
            bucket.localPosition = new Vector3(-0.0755038f, -0.4886838f, 0.2359197f);
            Quaternion tilt = Quaternion.identity;
            tilt.eulerAngles = new Vector3(-20, 0, 0);
            bucket.localRotation = tilt;
            paintBucket = bucket;
            Running(false);
            LoadAndCrossFadeAnimation("paintBucketInitialHit");
            StartCoroutine(BucketStumble(bucket, hit.transform, animationLengths["paintBucketInitialHit"]));
        }
    }
    
    void OnHitFlowerPot(Collision hit)
    {
		// Pots are knocked away along the reversed contact normal.
		hit.rigidbody.AddForce(hit.contacts[0].normal * -52f);
        soundManager.PlaySoundFromResources("Sounds/Game/SndGame_GnomeSmash", SoundManager.SoundType.GameSounds);
        StartCoroutine(StumbleAnimation(false));
    }
    
    /// <summary>
    /// Barricades and moveables give a small stumble on centre-stumble tiles and a large one
    /// elsewhere.
    /// </summary>
    void OnHitBarricade(Collision hit)
    {
        if(currTile.currentType != TileType.StumbleCenter) 
            StartCoroutine(StumbleAnimation(true));
        else 
         StartCoroutine(StumbleAnimation(false));
        
        if (hit.gameObject.CompareTag("Barricade"))
            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_FenceHit" + Random.Range(1, 3), SoundManager.SoundType.GameSounds);
        else 
            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_Garbage0" + Random.Range (1, 4), SoundManager.SoundType.GameSounds);
    }
    
    void OnHitGarbageCan(Collision hit)
    {
        if(currTile.currentType != TileType.StumbleCenter)
            StartCoroutine(StumbleAnimation(true));
        else
            StartCoroutine(StumbleAnimation(false));
        soundManager.PlaySoundFromResources("Sounds/Game/SndGame_Garbage0" + Random.Range (1, 4), SoundManager.SoundType.GameSounds);
    }
    
    /// <summary>
    /// Garbage bags give a small stumble on side-stumble tiles and a large one elsewhere.
    /// </summary>
    void OnHitGarbageBag(Collision hit)
    {
        if(currTile.currentType == TileType.StumbleSide)
            StartCoroutine(StumbleAnimation(false));
        else
            StartCoroutine(StumbleAnimation(true));
        
        soundManager.PlaySoundFromResources("Sounds/Game/SndGame_Cardboard0" + Random.Range (1, 4), SoundManager.SoundType.GameSounds);
    }
    
    /// <summary>
    /// Decides which side of the player the car is on from the travel axis, then shoves the
    /// opposite way: running +z with the car at larger x means a right hit, shoveRight
    /// false and a shove to -1.5. Without a tile accessory neither side is set and the last
    /// direction is reused. A large stumble follows.
    /// </summary>
    void OnHitStumbleCar(Collision hit)
    {   
        bool HitToLeft = false, HitToRight = false;

        if (currTile.accessory)
        {
            Vector3 playerPos = myTransform.position;     
            Vector3 hitPos = hit.gameObject.transform.position;

            //Better way of detecting what side it hits
            if (moveDirection.z == 1)
            {
                if (hitPos.x > playerPos.x) { HitToRight = true; }  
            }
            else if (moveDirection.z == -1)
            {
                if (hitPos.x < playerPos.x) { HitToRight = true; }
            }
            else if (moveDirection.x == -1)
            {
                if (hitPos.z > playerPos.z) { HitToRight = true; }  
            }
            else if (moveDirection.x == 1)
            {
                if (hitPos.z < playerPos.z) { HitToRight = true; }  
            }

            HitToLeft = !HitToRight;
        }

        if (HitToLeft) 
        {
            shoveRight = true;
        }
        else if (HitToRight)
        {   
            shoveRight = false;
        }

        StartCoroutine(TargetShiftRoutine(true));
        StartCoroutine(StumbleAnimation(true));
        soundManager.PlaySoundFromResources("Sounds/Game/SndGame_CarImpact0" + Random.Range (1, 3), SoundManager.SoundType.GameSounds);
    }
    
    /// <summary>
    /// Knocks the fence 40 along travel, 15 up and up to 35 either way across travel.
    /// </summary>
    void OnHitShortFence(Collision hit)
    {
        StartCoroutine(StumbleAnimation(true));
        soundManager.PlaySoundFromResources("Sounds/Game/SndGame_FenceHit" + Random.Range(1, 3), SoundManager.SoundType.GameSounds);
        Vector3 hitForce = moveDirection;
        hitForce *= 40f;
        hitForce.y += 15f;
        
        // hitForce.x of zero means travel is along z, so the sideways part goes on x.
        if(hitForce.x == 0) 
        {
            if(Random.value > 0.5f)
            {
                hitForce.x = 35*Random.value;
            }
            else 
            {
                hitForce.x = -35*Random.value;
            }
        } 
        else 
        {
            if(Random.value > 0.5f) 
            {
                hitForce.z = 35*Random.value;
            }
            else 
            {
                hitForce.z = -35*Random.value;
            }
        }
        hit.rigidbody.AddForce(hitForce);
    }
    
    /// <summary>
    /// Impact sound for hits that cause no stumble, used while boosting or shadowing.
    /// </summary>
    void PlaySoundForObject(GameObject hitObject)
    {
        if (hitObject.CompareTag("StumbleBox"))
        {
            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_Cardboard0" + Random.Range (1, 4), SoundManager.SoundType.GameSounds);
        }
        else if (hitObject.CompareTag("Satellite"))
        {
            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_SatelliteHit", SoundManager.SoundType.GameSounds);
        }
        else if (hitObject.CompareTag("ShortFence"))
        {
            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_FenceHit" + Random.Range(1, 3), SoundManager.SoundType.GameSounds);
        }
        else if (hitObject.CompareTag("Barricade"))
        {
            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_FenceHit" + Random.Range (1, 3), SoundManager.SoundType.GameSounds);
        }
        else if (hitObject.CompareTag("GarbageCans"))
        {
            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_Garbage0" + Random.Range (1, 4), SoundManager.SoundType.GameSounds);
        }
        else if (hitObject.CompareTag("StumbleBox") || hitObject.CompareTag("GarbageBag"))
        {
            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_Cardboard0" + Random.Range (1, 4), SoundManager.SoundType.GameSounds);
        }
        else if (hitObject.CompareTag("FlowerPots"))
        {
            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_GnomeSmash", SoundManager.SoundType.GameSounds);
        }
        else if (hitObject.CompareTag("StumbleMower"))
        {
            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_CarImpact01", SoundManager.SoundType.GameSounds);
        }
        else if (hitObject.CompareTag("StumblePylon"))
        {
            soundManager.PlaySoundFromResources("Sounds/Game/SndGame_PylonHit", SoundManager.SoundType.GameSounds,1.25f);
        }
    }
    
    /// <summary>
    /// Boost collision: star burst, stumble clip and a random car hit sound, then back to the run
    /// clip.
    /// </summary>
    IEnumerator BounceOffSomething()
    {
        StartCoroutine(PlayParticleAndDie(starParticle));
        LoadAndPlayAnimation("pelicanStumble");
        
        soundManager.PlaySoundFromResources("Sounds/Game/SndGame_CarHit" + Random.Range(1, 4), SoundManager.SoundType.GameSounds);
        
        yield return new WaitForSeconds(animationLengths["pelicanStumble"]);
        
        Running(true);
    }
    
    /// <summary>
    /// Roof-edge death: a queued right turn or targetShift above 0.44 slips off right, left
    /// likewise, otherwise the player runs into the pit; a jump on a straight or turn tile switches
    /// to the jump death. The run ends 0.5 s after the clip with the shadow hidden, and the pit
    /// clips also hide the model and play the impact at clip end.
    /// </summary>
    void HandleRoofDeath()
    {
        if(shadowing)
            playerRenderer.material = origMaterial;
        
        string anim = "runIntoPitDeath";
        if (queuedAction == PlayerController.Action.TurnRight || this.targetShift > 0.44f)
        {
            anim = "slipOffRoofRight";
        }
        else if (queuedAction == PlayerController.Action.TurnLeft || this.targetShift < -0.44f)
        {
            anim = "slipOffRoofLeft";
        }
        if (jumping) 
        {
            if (currTile.myType == TileType.Straight || currTile.turn)
            {
                anim = "jumpIntoPitDeath";
            }
        }
        
        
        Running(false);
        isPlayingDeath = true;

        LoadAndCrossFadeAnimation(anim);
        print("---------" + anim);
        dying = true;
        
        PrintDebug("We don't have a death sound for slipping sideways off a roof");
        StartCoroutine(GameOverTimeOut(animationLengths[anim] + 0.5f, true));
        if (anim == "runIntoPitDeath")
        {
            StartCoroutine(DropStreaker("runIntoPitDeath"));
            
            StartCoroutine(PlaySoundDelayed("Sounds/Game/SndGame_PitImpact" + Random.Range (1, 3), animationLengths["runIntoPitDeath"], SoundManager.SoundType.GameSounds));
        }
        if (anim == "jumpIntoPitDeath") 
        {
            StartCoroutine(DropStreaker("jumpIntoPitDeath"));
            // Pulls back over three quarters of the jump clip and keeps the shifted position.
            StartCoroutine(PullBackToCenter(animationLengths[anim] * 0.75f, false));
            StartCoroutine(PlaySoundDelayed("Sounds/Game/SndGame_PitImpact" + Random.Range (1, 3), animationLengths["jumpIntoPitDeath"], SoundManager.SoundType.GameSounds));
        }
            currentDeathType = GameOverScript.DeathType.FallOffRoof;
    }
    
    /// <summary>
    /// Hides the model 10 units below once the named clip's length has passed.
    /// </summary>
    IEnumerator DropStreaker(string animationName = "runIntoPitDeath")
    { 
        yield return new WaitForSeconds(animationLengths[animationName]);
        modelOffset.localPosition = new Vector3(0, -10, 0);
    }

    /// <summary>
    /// Trips the chaser hard unless the mower upgrade is 2 or more, plays the line sound, and after
    /// three clip lengths drops the bra with a small push, destroys it half a second later and
    /// resumes running.
    /// </summary>
    IEnumerator ClothesLineTimer(Transform headBra, float animationTime) 
    {
        if(!(mowing && InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.MowerUpgrade) >= 2))
            originalChaser.Trip( true);  
        
        soundManager.PlaySoundFromResources("Sounds/Game/SndGame_Clothesline", SoundManager.SoundType.GameSounds);

        yield return new WaitForSeconds(animationTime*3);

        if(headBra != null)
        {
            headBra.rigidbody.useGravity = true;
            headBra.rigidbody.AddForce(1, 10, 1);
            Destroy(headBra.gameObject, 0.5f);
            braInstantiated = null;

            if(!isPlayingDeath)
            {
                Running(true);
            }
        }
    }
    
    /// <summary>
    /// Shrinks the head and hides the hit hive, then after 230/80 of the clip drops the stuck hive
    /// and ends the shrink, and after 10/80 more shows the hit hive again. With a 0.8 s clip that
    /// is 2.3 s and then 0.1 s, plus 0.5 s before the stuck hive is destroyed.
    /// </summary>
    IEnumerator BeehiveTimer(Transform beehiveHit, float animationTime) 
    {   
        if(!(mowing && InventoryManager.instance.GetUpgradeValue(InventoryManager.UpgradeableType.MowerUpgrade) >= 2))
            originalChaser.Trip(true);
        
        this.smallHead = true;
        this.hitBeehive ++;
        
        if(beehiveHit == null) // case possible with multiple collisions.
            yield break;

        if(beehiveHit.renderer)
            beehiveHit.renderer.enabled = false;
        
        yield return new WaitForSeconds(animationTime * 230.0f / 80.0f);
        if(beehiveInstantiated)
        {
            beehiveInstantiated.rigidbody.useGravity = true;
            beehiveInstantiated.rigidbody.AddForce(1, 10, 1);
        }
		
		smallHead = false;
        yield return new WaitForSeconds(animationTime * 10.0f / 80.0f);
        
        if(beehiveHit.renderer)
            beehiveHit.renderer.enabled = true;
        
        if(beehiveInstantiated)
        {
            yield return new WaitForSeconds(0.5f);
            if(beehiveInstantiated) // delayed check.
                Destroy(beehiveInstantiated.gameObject);
        }
        this.beehiveInstantiated = null;
        if(!isPlayingDeath)
        {
            Running(true);
        }
    }
    
    /// <summary>
    /// Hides the hit banana while the peel rides the foot; after the stay it plays the exit clip
    /// and removes the peel unless a death began.
    /// </summary>
    IEnumerator BananaStumble(Transform footPeel, Transform objectBanana, bool animate = true)
    {  
        objectBanana.renderer.enabled = false;

        yield return new WaitForSeconds(animationLengths["bananaPeelStay"] * 8.0f);

        objectBanana.renderer.enabled = true;
        
        if(bananaPeel && !isPlayingDeath)
        {
            if(animate)
            {
                LoadAndCrossFadeAnimation("bananaPeelExit");
            }
            
            yield return new WaitForSeconds(animationLengths["bananaPeelExit"]);

            if(bananaPeel) // unlikely that this object cannot be loaded yet this function has waiting time. therefore we double-check it
            {
                Destroy(bananaPeel.gameObject);
                bananaPeel = null;
                if(animate)
                {
                    Running(true);       
                }
            }
        }
    }
    
    /// <summary>
    /// The bucket stays for six paintBucketRun lengths, then is shaken off, with the shake clip
    /// skipped during a boost, and falls away with gravity before it is destroyed.
    /// </summary>
    IEnumerator BucketStumble(Transform footBucket, Transform hitBucket, float animationTime, bool animate = true)
    {
        hitBucket.renderer.enabled = false;
        originalChaser.Trip( false);
        yield return new WaitForSeconds(animationLengths["paintBucketRun"] * 6.0f);
        hitBucket.renderer.enabled = true;
        if(footBucket && !isPlayingDeath)
        {
            if(animate && !boosting)
            {
                LoadAndCrossFadeAnimation("paintBucketShakeOff");
            }
            yield return new WaitForSeconds(animationLengths["paintBucketShakeOff"]);

            if(footBucket)
            {
                footBucket.rigidbody.useGravity = true;
                footBucket.rigidbody.AddForce(1, 10, 1);
                paintBucketing = false;
                Destroy(footBucket.gameObject, 0.5f);
                if(animate)
                {
                    Running(true);       
                }
            }
        }
    }
    
    IEnumerator RakeStumble(float animationTime)
    {
        yield return new WaitForSeconds(animationTime);
        Running(true);
    }
    
    /// <summary>
    /// Cancels the slide, plays a hurt line and shoves the lane; both directions wait the
    /// Left2Right clip's length, then centre the lane, resume running and clear tripping.
    /// </summary>
    IEnumerator HydrantStumble(bool left)
    {
        StopCoroutine("Slide");
        sliding = 0;
        buttSparks.emit = false;
        buttSmoke.emit = false;
        int voiceIndex = Random.Range(1, 5);
        soundManager.PlaySoundFromResources("Sounds/VO/Player/" + folderNameVO + "/Damage/damage" + voiceIndex, SoundManager.SoundType.VO, 1f, Random.Range(0.9f, 1.1f));

        shoveRight = left;
        StartCoroutine(TargetShiftRoutine());
        if(left)
            LoadAndCrossFadeAnimation("hydrantStumbleLeft2Right");
        else
            LoadAndCrossFadeAnimation("hydrantStumbleRight2Left");
        yield return new WaitForSeconds(animationLengths["hydrantStumbleLeft2Right"]);
        targetShift = 0;
        Running(true);
        tripping = false;
    }
    
    /// <summary>
    /// Shoves targetShift to an edge for 6.4 / runSpeed seconds, the time to cover 6.4 units: 0.5 s
    /// at 12.8. Overlapping shoves raise shiftRoutineCounter so only the last may clear tripping
    /// when asked; targetShift itself is not reset here.
    /// </summary>
    IEnumerator TargetShiftRoutine(bool turnTrippingOff = false)
    {
        tripping = true;
        shiftRoutineCounter++;
        if(shoveRight)
        {
            targetShift = +1.5f;
            
        }
        else
        {
            targetShift = -1.5f;
            
        }
        yield return new WaitForSeconds(6.4f / runSpeed);
        shiftRoutineCounter--;
        if (turnTrippingOff && shiftRoutineCounter <= 0) 
        {
            tripping = false;
        }
    }
    
    /// <summary>
    /// Undoes the 32.2° ramp pitch after 0.8 s.
    /// </summary>
    IEnumerator RampDisable()
    {
        yield return new WaitForSeconds(0.8f);
        modelOffset.rotation *= Quaternion.Euler(32.2f, 0,0); 
    }
    
    /// <summary>
    /// Ends a pickup: its particles return under the pickup, move to the world origin and stop, it
    /// deactivates, and the matching slot empties; ending a non-mount also resets TileGenerator's
    /// powerup counter. Running resumes outside deaths and menus, and any pending BoostAutoTurn
    /// invoke is cancelled.
    /// </summary>
    public void KillPowerup(PowerupControl pwrUp)
    {
        
        if(pwrUp)
        {
            //stop particles from deactivating or censor rotating
            if(pwrUp.particleOnActivate)
            {
                pwrUp.particleOnActivate.transform.parent = pwrUp.transform;
                pwrUp.particleOnActivate.transform.position = Vector3.zero;
                pwrUp.particleOnActivate.Stop();
                
            }
            
            if(pwrUp.particleOnFollow)
            {
                pwrUp.particleOnFollow.transform.parent = pwrUp.transform;
                pwrUp.particleOnFollow.transform.position = Vector3.zero;
                pwrUp.particleOnFollow.Stop();
            }
            
            pwrUp.DeActivate();
            
            if(pwrUp.isMount)
                currMount = null;
            else
            {
                Singleton<TileGenerator>.GetInstance.powerupCounter = 0;
                
                currPowerup = null;
            }
        }
        
        if(!isPlayingDeath && !gameHud.inMainMenu)
            Running(true);
        
        CancelInvoke("BoostAutoTurn");
    }
    
    
    /// <summary>
    /// Restores the tutorial checkpoint after a failure: props and particles go, rings and meter
    /// empty, the player returns to lastTutorialPosition facing +z, and the tile generator rebuilds
    /// from lastTutorialState. Death flags are cleared 0.2 s later by TutorialDelay.
    /// </summary>
    public void TutorialReset()
    {
        PrintDebug("TutorialReset ()");
        tutorialFails += 1;
        if (paintBucketing)
            Destroy(paintBucket.gameObject);
        
		if (bananaPeel) 
            Destroy (bananaPeel.gameObject);
		
		paintBucketing = false;
        pauseHandler.ResetCountdownText();
        verticalSpeed = 0;
        ringCollector.currRings = 0f;
        gameHud.inGameHud.UpdateGemText(0);
        StartCoroutine(gameHud.EmptyMeter(false));
        queuedAction = Action.None;
        HideParticles();
        ResetLoopingSounds();
        modelOffset.localPosition = Vector3.zero;
        pauseShift = false;
        targetShift = 0f;
        // Reading the event discards a swipe made during the death so it does not act after the
        // reset.
        inputHandler.GetInputEvent();
        _animation.Stop();
        Running(true);
        fenceHole.enabled = false;
        gameHud.startGame = true;
        moveDirection = new Vector3(0, 0, 1);
        myTransform.position = lastTutorialPosition;
        myTransform.rotation = Quaternion.identity;
        Singleton<TileGenerator>.GetInstance.TutorialReset(lastTutorialState);
        myCam.transform.rotation = Quaternion.identity;
        StopCoroutine("GradualShift");
        StartCoroutine("GradualShift");
        StartCoroutine(TutorialDelay());
		blobShadowProjector.renderer.enabled = true;
    }
    
    /// <summary>
    /// After 0.2 s restores tutorial speed and chaser spacing, clears death and slide flags, and
    /// zeroes Distance by setting runDistance to startDistance.
    /// </summary>
    IEnumerator TutorialDelay()
    {
        yield return new WaitForSeconds(0.2f);
        
        PrintDebug("TutorialDelay ()");

        originalChaser.stumbleEnabled = false;
        originalChaser.followDistance = 2f;
        originalChaser.targetStep = 2f;
        runSpeed = 12.8f;
        dead = false;
        dying = false;
        isPlayingDeath = false;
        tripping = false;
        alreadySlowed = false;
		targetShift = 0;
        runDistance = startDistance;
        sliding = 0;

        Running(true);

        NGUITools.SetActive(gameHud.inGameHud.pauseButton.gameObject, true);
        gameHud.inGameHud.pauseButton.isEnabled = true;
        
        soundManager.SkipToMusicLoop();
        targetShift = 0;
        queuedAction = Action.None;
        gameHud.RunTryAgainText();
    }
    
    /// <summary>
    /// Continues a run after death: restores material, camera and model, clears head and foot
    /// props, lifts the model back if it was lowered, revives the chaser and HUD, and hands over to
    /// ResurrectionRoutine.
    /// </summary>
    public void Resurrect()
    {
        playerRenderer.material = origMaterial;
        myCam.ResetCamera();
        resurrecting = true;
        modelOffset.localPosition = Vector3.zero;
        resurrectionsUsed ++;
    	gameHud.inGameHud.scoreProgBar.fillAmount = 0.0f;
        gameHud.inGameHud.ResetGemWidgets();
        if(beehiveInstantiated) Destroy(beehiveInstantiated.gameObject);
        if(bananaPeel) Destroy(bananaPeel.gameObject);
        if(braInstantiated) Destroy(braInstantiated.gameObject);
		if (paintBucket) Destroy(paintBucket.gameObject);
        
        if(movedTowardsGround)
            StartCoroutine(MoveAwayFromGround());

        originalChaser.Resurrect();

        gameHud.Resurrect();
        PowerupManager.instance.ToggleAllParticles(true);

        soundManager.PlayMusicLoop(gameHud.musicLoop);
        soundManager.PlaySoundFromResources("Sounds/Game/SndGame_Ressurect", SoundManager.SoundType.GameSounds);
        
        StartCoroutine(ResurrectionRoutine());
    }
    
    /// <summary>
    /// Attaches a pelican and starts its boost, queues a return to the pre-death speed, clears
    /// death and slide state, then ramps Time.timeScale from 0.15 to 1.5 in ten steps.
    /// WaitForSeconds counts scaled time, so waiting 0.1 × timeScale lasts about 0.1 s of real time
    /// per step, about 1 s in all.
    /// </summary>
    IEnumerator ResurrectionRoutine()
    {
        PowerupControl powerup = PowerupManager.instance.GetPelican();
        currPowerup = powerup;
        powerup.Activate1(handBoneForPelican);
        // Passes the current speed as the target to return to once the boost ends.
        StartCoroutine(SpeedUpAfterResurrect(runSpeed));
        StartCoroutine(PelicanManager.selfRef.DoEffect(12.8f, Distance, 210, null) );
        
        fenceHole.enabled = false;
        blobShadowProjector.renderer.enabled = true;
        StopCoroutine("GradualShift");
        StartCoroutine("GradualShift");
        dead = false;
        dying = false;
        isPlayingDeath = false;
		jumping = true;
        showShadowBridge = false;
        targetShift = 0;
        sliding = 0;
        this.slideCount = 0;
        tripping = false;
        alreadySlowed = false;
		
		NGUITools.SetActive(gameHud.inGameHud.pauseButton.gameObject, true);
        NGUITools.SetActive(gameHud.inGameHud.distancePanel.gameObject, false);

        resurrecting = false;
        
        for(int timeScale = 1; timeScale < 11; timeScale++)
        {
            Time.timeScale = 1.5f*timeScale/10;
            yield return new WaitForSeconds(0.1f*Time.timeScale);
        }
        Time.timeScale = 1.5f;
    }
    
    /// <summary>
    /// After at least 1 s and once the boost ends, closes the gap to targetSpeed in 20 equal steps
    /// 0.5 s apart, then sets it exactly: from 12.8 to 20.8 that is 0.4 every half second over 10
    /// s.
    /// </summary>
    IEnumerator SpeedUpAfterResurrect(float targetSpeed)
    {
        yield return new WaitForSeconds(1);
        
        while(boosting)
            yield return new WaitForSeconds(0.1f);
        
		float amountToAdd = targetSpeed - this.runSpeed;

        for(int i = 0; i < 20; i++)
        {
			this.runSpeed += amountToAdd/20f;
			yield return new WaitForSeconds(0.5f);
        }
		this.runSpeed = targetSpeed;
    }
    
    /// <summary>
    /// Only the first call per death runs. It clears every mount, powerup and particle flag, marks
    /// player and chaser dead, stops all coroutines here, logs the death cause and shows a loaded
    /// interstitial or requests one. Past the resurrect distance, and when allowed, the HUD offers
    /// a resurrection; otherwise the run is finalised.
    /// </summary>
    public void GameOver(bool showRezPanel = true)
    {
        if(dead) return;

        if (beehiveHead)
        {
            smallHead = true;
            permanentBeehive.GetComponentInChildren<SkinnedMeshRenderer>().gameObject.layer = 12;
            permanentBeehive.GetComponentInChildren<ParticleSystem>().gameObject.layer = 12;
        }

        playerRenderer.material.color = new Color(1,1,1,1);
        shadowing = false;
        boosting = false;
        vacuuming = false;
		paintBucketing = false;
        tricycling = false;
        mowing = false;
        skateboarding = false;
        pogoing = false;
        anyPowerUpActive = false;
        buttFire.emit = false;
        buttSparks.emit = false;
        buttFireSmoke.emit = false;
        buttSmoke.emit = false;
        boostFlames.emit = false;

        KillPowerup(currMount);
        KillPowerup(currPowerup);
        
        isPlayingDeath = false;
        dead = true;
        pauseShift = false;
        jumping = false;
        originalChaser.dead = true;
        
        // Stops every death and timer coroutine on this object, so nothing scheduled earlier fires
        // after this point.
        StopAllCoroutines();
        numActionsQueued = 0;
        modelOffset.transform.position = Vector3.zero;
        myCam.StopShaking();

        StatsTracking.logEvent("Death", "Cause", this.currentDeathType.ToString());
        StatsTracking.CommitLogTransaction();
        if(interstatialAD.IsLoaded())
        {
            interstatialAD.Show();
        }
        else
        {
            interstatialAD.LoadAd(request);
        }
        
        if(Distance > FetchPrices.GetInstance.resurrectInitDist && showRezPanel)
        {
            gameHud.GameOverPromptResurrect();
        }
        else 
        {
            GameOverForReals();
        }
    }
    
    public int GetDistance ()
        
    {
        return (int) Distance;

    }
    

    /// <summary>
    /// Logs a player-level event once per new lifetime gem range bottom, saving the range so later
    /// runs report only higher ones.
    /// </summary>
    public void CheckForNewLevelEvent()
    {
        int totalRingsEver = (int)KeychainPrefs.GetFloat("totalCollected");
        int lastRangeLifetimeGemsCollected = KeychainPrefs.GetInt("lifeTimeRingRange",0);
        //We want to track the range current + 1000 so we catch any randomly coinbursts that resulted in a new range
        //Example    7999 + 1000 = 8999    ==  8000 range
        //Example    8000 + 1000 = 9000    ==  9000 range not report
        int currentRange =  StatsTracking.ToNumericRangeBottom(totalRingsEver, StatsTracking.rangesExponentialish);
        
        if(lastRangeLifetimeGemsCollected < currentRange)
        {
            UtilScript.Log("Reached next gem range, report stat: "+currentRange);
            KeychainPrefs.SetInt("lifeTimeRingRange", currentRange);
            StatsTracking.logEvent("Player Level: "+currentRange, new string[]{"Total Distance","Total Time"}, new string[]{StatsTracking.ToRange(this.totalDist + (int)Distance, StatsTracking.rangesExponentialish),StatsTracking.GetInstance.GetTotalSessionToDate()});
            StatsTracking.CommitLogTransaction();
        }
    }
    
    public void GameOverForReals()
    {
        StartCoroutine(GameOverForRealsRoutine());
    }

    /// <summary>
    /// Shows the load screen and waits three frame ends so it is drawn before the heavy work:
    /// unloading clips, saving total and run distance, logging stats, reporting achievements and
    /// leaderboards, and handing the list of display orders to the HUD.
    /// </summary>
    IEnumerator GameOverForRealsRoutine()
    {
        gameHud.ShowLoadScreen();

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        
        UnloadAllAnimations();

        KeychainPrefs.SetInt("totalDistance", totalDist + (int)Distance);
        KeychainPrefs.SetInt("runDistance", (int)Distance);

        StatsTracking.GameOverStats( this.GetDistance(), (int) this.ringCollector.currRings, this.bucksCollected, this.spinsCollected, this.gameMode.productName);
        
        CheckForNewLevelEvent();
        
        // Display orders of achievements whose report call returned true this time.
        List<int> achievementsToReport = new List<int>();
        if(Distance >= 2500 && AchievementsManager.instance.ReportAchievementComplete("streaker.2500m"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.2500m").displayOrder);
        }

        if(Distance >= 10000 && AchievementsManager.instance.ReportAchievementComplete("streaker.10000m"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.10000m").displayOrder);
        }
        
        StatsTracking.gemCount += (int)ringCollector.currRings;
        if(ringCollector.currRings >= 250 && AchievementsManager.instance.ReportAchievementComplete("streaker.250gems"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.250gems").displayOrder);
        }

        if(ringCollector.currRings >= 500 && AchievementsManager.instance.ReportAchievementComplete("streaker.500gems"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.500gems").displayOrder);
        }

        if(ringCollector.currRings >= 1000 && AchievementsManager.instance.ReportAchievementComplete("streaker.1000gems"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.1000gems").displayOrder);
        }
        if(ringCollector.currRings >= 2500 && AchievementsManager.instance.ReportAchievementComplete("streaker.2500gems"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.2500gems").displayOrder);
        }
        
        if(gameHud.GetScore() >= 25000 && AchievementsManager.instance.ReportAchievementComplete("streaker.25000points"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.25000points").displayOrder);
        }
        
        if(gameHud.GetScore() >= 100000 && AchievementsManager.instance.ReportAchievementComplete("streaker.100000points"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.100000points").displayOrder);
        }
        
        if(gameHud.GetScore() >= 250000 && AchievementsManager.instance.ReportAchievementComplete("streaker.250000points"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.250000points").displayOrder);
        }

        if(gameHud.GetScore() >= 500000 && AchievementsManager.instance.ReportAchievementComplete("streaker.500000points"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.500000points").displayOrder);
        }

        if(gameHud.GetScore() >= 1000000 && AchievementsManager.instance.ReportAchievementComplete("streaker.1000000points"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.1000000points").displayOrder);
        }

        if(gameHud.GetScore() >= 2500000 && AchievementsManager.instance.ReportAchievementComplete("streaker.2500000points"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.2500000points").displayOrder);
        }
        
        if(gameHud.GetScore() >= 5000000 && AchievementsManager.instance.ReportAchievementComplete("streaker.5000000points"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.5000000points").displayOrder);
        }
        
        if(run2500NoTrip && AchievementsManager.instance.ReportAchievementComplete("streaker.run2500NoTrip"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.run2500NoTrip").displayOrder);
        }
        
        if(run5000NoTrip && AchievementsManager.instance.ReportAchievementComplete("streaker.run5000NoTrip"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.run5000NoTrip").displayOrder);
        }
        
        if(run500NoGems && AchievementsManager.instance.ReportAchievementComplete("streaker.run500NoGems"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.run500NoGems").displayOrder);
        }
        
        if(run1000NoGems && AchievementsManager.instance.ReportAchievementComplete("streaker.run1000NoGems"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.run1000NoGems").displayOrder);
        }
        
        if(resurrectionsUsed > 0 && AchievementsManager.instance.ReportAchievementComplete("streaker.useResurrectOnce"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.useResurrectOnce").displayOrder);
        }
        
        if(resurrectionsUsed > 1 && AchievementsManager.instance.ReportAchievementComplete("streaker.useResurrectTwice"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.useResurrectTwice").displayOrder);
        }

        
        //STORE ACHIEVEMENTS - NEW
        
        InventoryManager inv = InventoryManager.instance;
        List<UpgradeItem> powerups = new List<UpgradeItem>();
        List<StoreItem> mounts = new List<StoreItem>();
        List<StoreItem> streakers = new List<StoreItem>();

        // Upgrade items form the powerups list; owned mounts and streakers are gathered in a
        // second pass over the same products.
        foreach(StoreItem item in StoreManager.instance.GetProductList().Values)
        {
            if(item is UpgradeItem) powerups.Add((UpgradeItem)item);
        }

        foreach(StoreItem item in StoreManager.instance.GetProductList().Values)
        {
            if(item.subCategory == "Mounts" && inv.OwnsItem(item.productKey)) mounts.Add(item);
            else if(item.subCategory == "Streakers" && inv.OwnsItem(item.productKey)) streakers.Add(item);
        }

        // Rank 1 needs every upgrade with Powerups in its sub-category above 0; rank 6 needs 6 or
        // more.
        bool allRank1 = true;
        foreach(UpgradeItem powerup in powerups)
        {
            if(inv.GetItemCount(powerup.upgradableType) == 0 && powerup.subCategory.Contains("Powerups"))
            {
                allRank1 = false;
            }
        }

        if(allRank1 && AchievementsManager.instance.ReportAchievementComplete("streaker.storeRank1"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.storeRank1").displayOrder);
        }
        
        bool allRank6 = true;
        foreach(UpgradeItem powerup in powerups)
        {
            if(inv.GetItemCount(powerup.upgradableType) < 6 && powerup.subCategory.Contains("Powerups"))
            {
                allRank6 = false;
            }
        }
        
        if(allRank6 && AchievementsManager.instance.ReportAchievementComplete("streaker.storeRank6"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.storeRank6").displayOrder);
        }

        // Any non-powerup upgrade at 3 or more reports storeBuy2Mounts; all of them at 3 or more
        // report storeBuy4Mounts.
        bool fullyUpgradeOneMount = false;
        foreach(UpgradeItem powerup in powerups)
        {
            if(inv.GetItemCount(powerup.upgradableType) >= 3 && !powerup.subCategory.Contains("Powerups"))
            {
                fullyUpgradeOneMount = true;
            }
        }
        
        if(fullyUpgradeOneMount && AchievementsManager.instance.ReportAchievementComplete("streaker.storeBuy2Mounts"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.storeBuy2Mounts").displayOrder);
        }

        bool fullyUpgradeAllMount = true;
        foreach(UpgradeItem powerup in powerups)
        {
            if(inv.GetItemCount(powerup.upgradableType) < 3 && !powerup.subCategory.Contains("Powerups"))
            {
                fullyUpgradeAllMount = false;
            }
        }

        if(fullyUpgradeAllMount && AchievementsManager.instance.ReportAchievementComplete("streaker.storeBuy4Mounts"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.storeBuy4Mounts").displayOrder);
        }

        if(streakers.Count >= 2 && AchievementsManager.instance.ReportAchievementComplete("streaker.storeBuy2Streakers"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.storeBuy2Streakers").displayOrder);
        }   
        
        if(streakers.Count >= 4 && AchievementsManager.instance.ReportAchievementComplete("streaker.storeBuy4Streakers"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.storeBuy4Streakers").displayOrder);
        }
                
        // Seven owned streakers report storeBuy8Streakers.
        if(streakers.Count >= 7 && AchievementsManager.instance.ReportAchievementComplete("streaker.storeBuy8Streakers"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.storeBuy8Streakers").displayOrder);
        }

        //Other achievementes streaker & game mode based
        if(hitBeehive >= 5 && AchievementsManager.instance.ReportAchievementComplete("streaker.hitBeehive"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.hitBeehive").displayOrder);
        }

        if(hitGnomes >= 30 && AchievementsManager.instance.ReportAchievementComplete("streaker.hitGnomes"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.hitGnomes").displayOrder);
        }

        // Game-mode achievements match the equipped mode's product key by substring.
        if(Distance >= 8000 && inv.GetCurrentlyEquipped(StoreManager.EquipType.GameMode).productKey.Contains("Experienced") && AchievementsManager.instance.ReportAchievementComplete("streaker.hardcore"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.hardcore").displayOrder);
        }

        if(Distance >= 8000 && inv.GetCurrentlyEquipped(StoreManager.EquipType.GameMode).productKey.Contains("Hard") && AchievementsManager.instance.ReportAchievementComplete("streaker.insane"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.insane").displayOrder);
        }

        if(gameHud.GetScore() >= 1000000 && inv.GetCurrentlyEquipped(StoreManager.EquipType.GameMode).productKey.Contains("Hard"))
        {
            if(AchievementsManager.instance.ReportAchievementComplete("streaker.hard1000000points"))
            {
                achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.hard1000000points").displayOrder);
            }
        }
        
        if(gameHud.GetScore() >= 5000000 && inv.GetCurrentlyEquipped(StoreManager.EquipType.GameMode).productKey.Contains("Hard"))
        {
            if(AchievementsManager.instance.ReportAchievementComplete("streaker.score5000000Hard"))
            {
                achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.score5000000Hard").displayOrder);
            }
        }

        if(Distance >= 10000 && inv.GetCurrentlyEquipped(StoreManager.EquipType.GameMode).productKey.Contains("Insane"))
        {
            if(AchievementsManager.instance.ReportAchievementComplete("streaker.run10000Insane"))
            {
                achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.run10000Insane").displayOrder);
            }
        }
        
        
        // Marks the equipped streaker as having run 5000 m, under its product key plus 5000m.
        string key = inv.GetCurrentlyEquipped(StoreManager.EquipType.Streaker).productKey+"5000m";
        
        if(Distance >= 5000)
        {
            KeychainPrefs.SetInt(key, 1); 
        }
        
        // Needs seven owned streakers, each with its saved 5000 m flag.
        bool allInTheFamily = false;
        if(streakers.Count >= 7)
        {
            allInTheFamily = true;
            foreach(StoreItem streaker in streakers)
            {
                if(KeychainPrefs.GetInt(streaker.productKey+"5000m") == 0) 
                {
                    allInTheFamily = false;
                }
                else
                {
                    print("-----------------"+streaker.productKey+" has completed AITF");
                }
            }
        }

        if(allInTheFamily && AchievementsManager.instance.ReportAchievementComplete("streaker.run5000EachStreaker"))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.run5000EachStreaker").displayOrder);
        }

        //Incrementals
        if(this.hitBanana > 0 && AchievementsManager.instance.IncrementAchievementCount( "streaker.hitBanana", hitBanana))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.hitBanana").displayOrder);
        } 

        // Incremental achievements add this run's counts; a true result adds the display order.
        if(this.hitHydrant > 0 && AchievementsManager.instance.IncrementAchievementCount( "streaker.hitHydrant", hitHydrant))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.hitHydrant").displayOrder);
        }

        if(this.buttFireNum > 0 && AchievementsManager.instance.IncrementAchievementCount( "streaker.buttFire", buttFireNum))
        {
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.buttFire").displayOrder);
        }

        if((int)Distance > 0)
        {
            if(AchievementsManager.instance.IncrementAchievementCount( "streaker.marathon", (int)Distance))
            {
                achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.marathon").displayOrder);
            }
            // Once the saved marathon value reaches 100, a cross-app event fires.
            if(KeychainPrefs.GetFloat("streaker.marathon",0) >= 100f)
            {
                FLIPUnityBinding.TriggerCrossAppEvent("STREAKER_marathon");
            }
        }

        // Spins since the last save; the new total is stored right after so each spin counts once.
        int spinsSinceLastCount = SpinnerManager.GetInstance.totalSpins - KeychainPrefs.GetInt("totalSpins",0);
        if(spinsSinceLastCount > 0 && AchievementsManager.instance.IncrementAchievementCount("streaker.useSlot25", spinsSinceLastCount))
        {
            //report
            achievementsToReport.Add(AchievementsManager.instance.AchievementForCode("streaker.useSlot25").displayOrder);
        }
        KeychainPrefs.SetInt("totalSpins",SpinnerManager.GetInstance.totalSpins);
        
        // On one platform value the score, ring and distance leaderboards are posted directly,
        // with dots in the IDs swapped for underscores.
        if("Amazon" == GameConstants.app_platform)
        {
            AchievementsManager.instance.ReportLeaderboard(LeaderboardManager.scoreLeaderboardID.Replace('.','_'), gameHud.GetScore());
            AchievementsManager.instance.ReportLeaderboard(LeaderboardManager.coinLeaderboardID.Replace('.','_'), (long)ringCollector.currRings);
            AchievementsManager.instance.ReportLeaderboard(LeaderboardManager.distanceLeaderboardID.Replace('.','_'), (long)Distance);

            AchievementsManager.instance.CommitReporting();
        }

        print("------- INDEX LIST -------");
        foreach(int index in achievementsToReport)
        {
            print("INDEX - "+index);
        }

        SetDistance(); 
        originalChaser.GameOver();
        PowerupManager.instance.ToggleAllParticles(false);
        GemParticleManager.instance.Reset();
        gameHud.ScoreSet();
        gameHud.GameOver( achievementsToReport);
        
        if(soundManager.GetMusicOn() && soundManager.GetMusicVol() > 0f)
            soundManager.PlaySoundLoopingNoSource(gameHud.menuLoop, SoundManager.SoundType.Music, true);

        //Analytics
        FLIPAnalyticsBinding.GamePlayed();
        //End analytics
    }

    /// <summary>
    /// Saves the last run distance and, when network time is available, the daily totals; with no
    /// saved bucksTimer the daily values are zeroed and the forced daily prompts reset.
    /// </summary>
    private void SetDistance()
    {
        KeychainPrefs.SetInt("lastrundistance", (int)Distance);
        
        System.DateTime time = FetchTime.GetInstance().GetNtpTime();
        if(time != System.DateTime.MinValue)
        {
            if(KeychainPrefs.HasKey("bucksTimer"))
            {
                KeychainPrefs.SetFloat("dailyRuns",DailyDistanceBux);
                KeychainPrefs.SetFloat("dailyRunsSpins",DailyDistanceSpins);
                KeychainPrefs.SetFloat("dailyRunsTotal", DailyDistanceTotal);
            }
            else //never set it before, just defaults
            {
                DailyDistanceTotal = 0;
                KeychainPrefs.SetFloat("dailyRuns",0);
                KeychainPrefs.SetFloat("dailyRunsSpins",0);
                KeychainPrefs.SetInt("hasSeenDailyForceToSpin",0);
                KeychainPrefs.SetInt("hasSeenDailyForceToStore",0);
            }
        }
        else
        {
            UtilScript.Log("NTP Server unavailable, not incrementing distance.");
        }
    }
    
    /// <summary>
    /// Loads or resets daily totals for a 24-hour window starting at bucksTimer. When more than 24
    /// h have passed by network time, the window restarts now and all totals zero; an unparseable
    /// stored time counts as today's midnight. DateTime.MinValue means no time was fetched and
    /// leaves connectedToNTP false.
    /// </summary>
    private void GetDailyDistance()
    {
        System.DateTime time = FetchTime.GetInstance().GetNtpTime();
        if(time != System.DateTime.MinValue)
        {
            connectedToNTP = true;
            
            if(KeychainPrefs.HasKey("bucksTimer"))
            {
                string timeStr = KeychainPrefs.GetString("bucksTimer");
                System.DateTime currTime;
                if(!System.DateTime.TryParse(timeStr, out currTime))
                {
                    currTime = System.DateTime.Today; 
                }

                if(time.CompareTo(currTime.Add(new System.TimeSpan(24,0,0))) > 0)
                { 
                    KeychainPrefs.SetString("bucksTimer",time.ToString() );
                    KeychainPrefs.SetFloat("dailyRuns",0);
                    KeychainPrefs.SetFloat("dailyRunsSpins",0);
                    DailyDistanceBux = 0;
                    DailyDistanceSpins = 0;
                    DailyDistanceTotal = 0;
                    KeychainPrefs.SetInt("currentBucksMilestone",0);
                }
                else
                {
                    DailyDistanceBux =KeychainPrefs.GetFloat("dailyRuns");
                    DailyDistanceSpins =KeychainPrefs.GetFloat("dailyRunsSpins");
                    DailyDistanceTotal = KeychainPrefs.GetFloat("dailyRunsTotal");
                }
            }
            else
            {
                KeychainPrefs.SetString("bucksTimer",time.ToString() );
                DailyDistanceBux = 0;
                DailyDistanceSpins = 0;
                DailyDistanceTotal = 0;
                KeychainPrefs.SetInt("currentBucksMilestone",0);
            }
        }
        else
        {
            connectedToNTP = false;
            UtilScript.Log("NTP Server unavailable, not grabbing distance.");
        }
    }

    #endregion Collision Functions
    #region Death Functions
    /// <summary>
    /// Fence-stuck timeline: hole shown at 0.3 s, pull sound at 1.4 s, neck restored at 3.9 s, then
    /// the run ends or the tutorial resets once length has passed. With length = runIntoWall + 1.5
    /// and a 3 s clip, the end comes at 4.5 s.
    /// </summary>
    private IEnumerator HeadStuckInFence(float length)
    {
        PrintDebug("HeadStuckInFence("+length+")");
        GameOverCleanupBeforeAnimation(false);

        yield return new WaitForSeconds(0.3f);
        fenceHole.enabled = true;
        stretchNeck = true;
        
        yield return new WaitForSeconds(1.1f);
        soundManager.PlaySoundFromResources("Sounds/Game/SndGame_FencePull", SoundManager.SoundType.GameSounds); 
        
        yield return new WaitForSeconds(2.5f);

        stretchNeck = false;
        StartCoroutine(PlayParticleAndDie(woodParticle));
        yield return new WaitForSeconds(length - 3.9f);
        
        if(Singleton<TileGenerator>.GetInstance.tutorialActive)
            TutorialReset();
        else
            GameOver(true);
    }
    
    /// <summary>
    /// Shared start of every death: drop the mount, move a hat wearer's hat to layer 11, remove a
    /// hit beehive, shake the camera, cancel the slide, hide the blob shadow when asked, stop loops
    /// and switch to the end music.
    /// </summary>
    private void GameOverCleanupBeforeAnimation(bool disableShadow)
    {
        PrintDebug("GameOverCleanupBeforeAnimation("+disableShadow+")");
        if(currMount) 
            LoseTricycle(null);
        if(beehiveHead)
        {
            smallHead = false;
            permanentBeehive.GetComponentInChildren<SkinnedMeshRenderer>().gameObject.layer = 11;
            permanentBeehive.GetComponentInChildren<ParticleSystem>().gameObject.layer = 11;
        }

        if(beehiveInstantiated)
        {
            Destroy(beehiveInstantiated.gameObject);
        }
        myCam.ScreenShake(true);
        
        StopCoroutine("Slide");
        sliding = 0;
        blobShadowProjector.renderer.enabled = !disableShadow; // paranoid screenshot safety
        dying = true;
        smallHead = false;
        
        ResetLoopingSounds();
        originalChaser.ResetLoopingSounds();
        
        soundManager.PauseMusic();
        soundManager.PlaySoundFromResources("Sounds/Music/SndMusic_End", SoundManager.SoundType.Music);
    }
    
    /// <summary>
    /// Empties the HUD meter, runs the death cleanup and, after length seconds, either resets the
    /// tutorial or clears the neck and shift locks and calls GameOver with the resurrect offer.
    /// </summary>
    public IEnumerator GameOverTimeOut(float length, bool disableShadow = false)
    {
        PrintDebug("GameOverTimeOut("+length+")");
        StartCoroutine(gameHud.EmptyMeter(true));
        GameOverCleanupBeforeAnimation(disableShadow);
        
        if(Singleton<TileGenerator>.GetInstance.tutorialActive)
        {
            yield return new WaitForSeconds(length);
            TutorialReset();
        }
        else
        {
            yield return new WaitForSeconds(length);
            stretchNeck = false;
            pauseShift = false;
            GameOver(true);
        }
        
        
        
    }
    
    /// <summary>
    /// Blackens the model 1.25 s before the clip ends, with a dust puff.
    /// </summary>
    private IEnumerator TurnBlack(float timeToWait)
    {
        yield return new WaitForSeconds(timeToWait-1.25f);
        playerRenderer.material = blackMaterial;
        StartCoroutine(PlayParticleAndDie(dustParticle));
    }
    
    /// <summary>
    /// Returns to run only if the look-back clip is still the one playing, so a stumble or jump
    /// that started meanwhile is not cut off.
    /// </summary>
    private IEnumerator LookBackAnimation()
    {
        LoadAndCrossFadeAnimation("lookBack");
        yield return new WaitForSeconds(animationLengths["lookBack"] * Time.timeScale * 0.95f);
        if(_animation.IsPlaying("lookBack"))
        {
            LoadAndCrossFadeAnimation("run");
        }
    }
    
    /// <summary>
    /// Lights the butt fire unless dying, powered up or mounted: the emitter turns 90° about x, the
    /// loop sound starts or restarts, and the butt-fire counter for the achievement goes up.
    /// </summary>
    IEnumerator FlameButtOn()
    {
        if (!isPlayingDeath && !anyPowerUpActive) 
        {
            if(currMount) yield break;  //don't play the sound for the mower wheels turning.
            Quaternion fireRotation = Quaternion.identity;
            fireRotation.eulerAngles = new Vector3(90,0,0);
            buttFireControl.localRotation = fireRotation; // Fire up and then rotate.
            
            if(!buttFireLoop)
                buttFireLoop = soundManager.PlayLoopingSoundFromResources("Sounds/Game/SndGame_ButtFire", SoundManager.SoundType.GameSounds);
            
            buttFireLoop.Play();
            buttFire.emit = true;
            buttFireSmoke.emit = true;
            buttFireNum++;
            yield break;
        }
    }
    
    void FlameButtNormalRotation()
    {
        Quaternion fireRotation = Quaternion.identity;
        fireRotation.eulerAngles = new Vector3(0,0,0);
        buttFireControl.localRotation = fireRotation;
    }
    
    /// <summary>
    /// Butt-fire finale after a slide: emitter back level, then two named clips and the exit, then
    /// back to running and the fire put out. Any check that finds slideTimer above 0 means a new
    /// slide began, so the sequence stops there. The loop volume falls by 25% four times, to about
    /// 32% of its start.
    /// </summary>
    IEnumerator FlameButtAnimation()
    {
        if (!isPlayingDeath && !anyPowerUpActive) 
        {
            FlameButtNormalRotation();

            if(slideTimer > 0) yield break;
            
            LoadAndPlayAnimation("FUCK");
            
            yield return new WaitForSeconds(animationLengths["FUCK"]);

            buttFireCheck = false;

            if(slideTimer > 0) yield break;
            
            if(!buttFireCheck && !isPlayingDeath)
                LoadAndPlayAnimation("buttFire");
            
            yield return new WaitForSeconds(animationLengths["buttFire"]*4);
            
            if(slideTimer > 0) yield break;
            
            if(!buttFireCheck && !isPlayingDeath)
                LoadAndPlayAnimation("buttFireExit");
            
			for (int i = 0; i < 4; i++) 
            {
                
				if (buttFireLoop)
                    buttFireLoop.volume *=0.75f;
				yield return new WaitForSeconds(animationLengths["buttFireExit"]*(1f/4));
				
			}
            
            slideCount = 0;
            
            if(!buttFireCheck && !isPlayingDeath)
                Running(true);

            FlameButtOff();
        }
        
    }
    
    /// <summary>
    /// Puts the fire out and removes its loop. StopCoroutine by name stops only copies started with
    /// the string overload, like those in UpdateCurrentSpeed and StumbleAnimation.
    /// </summary>
    private void FlameButtOff()
    {
        StopCoroutine("FlameButtAnimation");
        if(buttFireLoop)
        {
            buttFireLoop.Stop();
            soundManager.RemoveAndDestroyLoopingSound(buttFireLoop);
        }
		buttFireCheck = true;
		buttFire.emit = false;
		buttFireSmoke.emit = false;
        
    }
    
    // Play Duck Tackle Animation
    public void TackleAnimation()
    {
        // Chaser catch: the body snaps just above the floor, cleanup runs, all coroutines stop and
        // the tackle clip plays; StopAfterTackle then halts the game loop once the clip ends.
        if(shadowing)
            playerRenderer.material = origMaterial;
        
        verticalSpeed = 0;
        myTransform.position = new Vector3(myTransform.position.x, GetCurrentFloor() - 1.49f, myTransform.position.z);
        GameOverCleanupBeforeAnimation(false);
        
        StopAllCoroutines(); // precaution
        numActionsQueued = 0;
        _animation.Stop();
        LoadAndPlayAnimation("tackle");
        isPlayingDeath = true;
        dying = true;
        smallHead = false;
        
        StartCoroutine(StopAfterTackle());
    }
    
    IEnumerator StopAfterTackle()
    {
        yield return new WaitForSeconds(animationLengths["tackle"]);
        gameHud.startGame = false;
    }
    
    /// <summary>
    /// Lowers the body to 1.45 below the floor in ten equal steps over timeToFall; fallBelow then
    /// hides the model.
    /// </summary>
    private IEnumerator FallIntoHedges(float timeToFall, bool fallBelow) 
    {
        float distanceToFall = (myTransform.position.y - (GetCurrentFloor() - 1.45f));
        for(int a = 0; a < 10; a ++)
        {
            myTransform.Translate(0, -distanceToFall /10, 0);
            yield return new WaitForSeconds(timeToFall/10);
        }
        
        if (fallBelow)
            modelOffset.localPosition = new Vector3(0, -10, 0);
    }
    
    /// <summary>
    /// Drops the body toward the roof floor height in ten equal steps over timeToFall.
    /// </summary>
    private IEnumerator FallOffHouse(float timeToFall) {
        float distanceToFall = myTransform.position.y - GameValues.roofFloor;
        for (int a = 0; a < 10; a ++) {
            myTransform.Translate(0, -distanceToFall/10, 0);
            yield return new WaitForSeconds(timeToFall/10);
        }
    }

    /// <summary>
    /// Moves the model back along its facing by twice its lateral distance from the tile centre
    /// plus 1, in ten steps: 0.5 off centre gives (0.5 + 1) × 2 = 3 units. It also stops the game
    /// loop, and with resetPos the model returns to where it started.
    /// </summary>
    private IEnumerator PullBackToCenter(float timeToFall, bool resetPos = true) 
    {
        gameHud.startGame = false;
        Vector3 posBeforePull = modelOffset.position;
        float shift;
        if (Mathf.Abs(moveDirection.x) == 1)
        {
            
            shift = (Mathf.Abs(modelOffset.position.x - currTile.transform.position.x) + 1)*2;
            
        }
        else 
        {
            
            shift = (Mathf.Abs(modelOffset.position.z - currTile.transform.position.z) + 1)*2;
        }
        
        for (int a = 0; a < 10; a ++) 
        {
            modelOffset.Translate(0, 0, -shift/10);
            yield return new WaitForSeconds(timeToFall/10);
        }
        
        if (resetPos)
            modelOffset.position = posBeforePull;
    }
    
    /// <summary>
    /// Steers targetShift to 1.5 × direction in ten steps over the clip, starting from its current
    /// value.
    /// </summary>
    private IEnumerator HedgeDeathShift(float direction, float animationTime) {
        float shift = (direction * 1.5f) - targetShift;
        for(int a = 0; a < 10; a ++) {
            targetShift += shift/10;
            yield return new WaitForSeconds(animationTime/10);
        }
    }
    
    private IEnumerator PlaySoundDelayed(string path, float timeToWait, SoundManager.SoundType soundType)
    {
        yield return new WaitForSeconds(timeToWait);
        soundManager.PlaySoundFromResources(path, soundType);
    }
    
    #endregion Death Functions
    
    #region Utility
    
    #region GetHeadBraOffset
    /// <summary>
    /// Per-streaker lift for the clothesline bra, scaled by the head's x scale: in big-head mode
    /// the afro's -0.2 becomes -0.4.
    /// </summary>
    private float GetHeadBraOffset()
    {
        float offset;
        if(currStreaker == "HotBlondeStreaker") offset = 0.03f;
        else if (currStreaker == "SkinnyGuy") offset = 0.0f;
        else if (currStreaker == "AsianStreaker") offset = -0.1f;
        else if (currStreaker == "AfroStreaker") offset = -0.2f;
        else if (currStreaker == "MailManStreaker") offset = -0.03f;
        else offset = 0f;
        
        return offset*headJoint.localScale.x;
    }
    #endregion GetHeadBraOffset
    
    #region OnRightSide
    /// <summary>
    /// True when the body is right of the tile centre for the travel direction, such as running +z
    /// with x above the tile's x.
    /// </summary>
    private bool OnRightSide()
    {
        bool ret = false; //!ret = left
        if (moveDirection.x == 1) ret = (myTransform.position.z < currTile.transform.position.z);
        else if (moveDirection.x == -1) ret = (myTransform.position.z > currTile.transform.position.z);
        else if (moveDirection.z == 1) ret = (myTransform.position.x > currTile.transform.position.x);
        else ret = (myTransform.position.x < currTile.transform.position.x);
        
        return ret;
    }
    #endregion OnRightSide
    
    /// <summary>
    /// Stops and forgets the player's own loops and asks each manager to reset its own; the next
    /// use creates fresh sources.
    /// </summary>
    public void ResetLoopingSounds()
    {
        TricycleManager.selfRef.ResetLoopingSounds();
        VacuumManager.selfRef.ResetLoopingSounds();
        SkateboardManager.selfRef.ResetLoopingSounds();
        if(beehiveLoop)
        {
            beehiveLoop.Stop();
        }
        beehiveLoop = null;
        if(buttFireLoop)
        {
            buttFireLoop.Stop();
        }
        buttFireLoop = null;
        
        if(pogoSlideSound)
        {
            pogoSlideSound.Stop();
        }
        pogoSlideSound = null;

        MowerManager.selfRef.ResetLoopingSounds();
    }
    
    /// <summary>
    /// Pauses the same loops without forgetting them, so ResumeLoopingSounds can continue them.
    /// </summary>
    public void PauseLoopingSounds() 
    {
        TricycleManager.selfRef.PauseLoopingSounds();
        VacuumManager.selfRef.PauseLoopingSounds();
        SkateboardManager.selfRef.PauseLoopingSounds();
        if(beehiveLoop)
        {
            beehiveLoop.Pause();
        }
        if(buttFireLoop)
        {
            buttFireLoop.Pause();
        }

        if(pogoSlideSound)
        {
            pogoSlideSound.Pause();
        }

        MowerManager.selfRef.PauseLoopingSounds();
    }
    
    public void ResumeLoopingSounds() 
    {
        TricycleManager.selfRef.ResumeLoopingSounds();
        VacuumManager.selfRef.ResumeLoopingSounds();
        SkateboardManager.selfRef.ResumeLoopingSounds();
        if(beehiveLoop)
        {
            UtilScript.Log("Playing beehive!");
            beehiveLoop.Play();
        }
        if(buttFireLoop)
        {
            buttFireLoop.Play();
        }
        if(pogoSlideSound)
        {
            pogoSlideSound.Play();
        }

        MowerManager.selfRef.ResumeLoopingSounds();
    }
    
    /// <summary>
    /// Moves the butt emitters to layer 11 for 2 s and back to 12; the beehive hat uses the same
    /// two layers in BeforeIntro and GameOver.
    /// </summary>
    IEnumerator HideParticleEmitters()
    {
        buttFire.gameObject.layer = 11;
        buttFireSmoke.gameObject.layer = 11;
        buttSmoke.gameObject.layer = 11;
        buttSparks.gameObject.layer = 11;
        yield return new WaitForSeconds(2f);
        buttFire.gameObject.layer = 12;
        buttFireSmoke.gameObject.layer = 12;
        buttSmoke.gameObject.layer = 12;
        buttSparks.gameObject.layer = 12;
    }

    /// <summary>
    /// Skipped when the spark emitter is inactive; otherwise stops the butt emitters and
    /// deactivates every one-shot effect.
    /// </summary>
    public void HideParticles()
    {
        if (!buttSparks.gameObject.active)
            return;
        
        buttFire.emit = false;
        buttFireSmoke.emit = false;
        buttSmoke.emit = false;
        buttSparks.emit = false;
        StartCoroutine(HideParticleEmitters());
        
        dustParticle.gameObject.SetActiveRecursively(false);
        starParticle.gameObject.SetActiveRecursively(false);
        lightningParticle.gameObject.SetActiveRecursively(false);
        leaveParticle.gameObject.SetActiveRecursively(false);
        coinParticle.gameObject.SetActiveRecursively(false);
        waterParticle.gameObject.SetActiveRecursively(false);
        woodParticle.gameObject.SetActiveRecursively(false);
        runSmoke.gameObject.SetActiveRecursively(false);
        envelopeParticle.gameObject.SetActiveRecursively(false);
    }
    
    /// <summary>
    /// Uses the effect's startDelay as a wait and then sets it to 0, so each delay applies once and
    /// callers set it again before reuse. After the delay the effect plays for its duration and is
    /// deactivated.
    /// </summary>
    IEnumerator PlayParticleAndDie(ParticleSystem pSystem)
    {
        float delay = pSystem.startDelay;
        pSystem.startDelay = 0;

        yield return new WaitForSeconds(delay);

        if(!pSystem.gameObject.active)
            pSystem.gameObject.SetActiveRecursively(true);
        
        pSystem.Play();
        yield return new WaitForSeconds(pSystem.duration);
        
        pSystem.gameObject.SetActiveRecursively(false);
    }
    
    /// <summary>
    /// Emits a burst of emitCount particles and deactivates the effect once it stops, polling every
    /// 0.2 s.
    /// </summary>
    public IEnumerator PlayParticleAndDie(ParticleSystem pSystem, int emitCount)
    {
        pSystem.gameObject.SetActiveRecursively(true);
        pSystem.Emit(emitCount);
        while(pSystem.isPlaying)
        {
            yield return new WaitForSeconds(0.2f);
        }
        pSystem.gameObject.SetActiveRecursively(false);
    }
    
    /// <summary>
    /// Random index other than notThisOne, except that a single-entry list always returns 0. With 3
    /// lines and last index 1 it redraws until it gets 0 or 2.
    /// </summary>
    public int GetRandomVO(int arrayLength, int notThisOne)
    {
        if (arrayLength == 1) return 0;
        int ret = Random.Range(0, arrayLength);
        while (ret == notThisOne) {
            ret = Random.Range(0, arrayLength);
        }
        
        return ret;
    }
    #endregion Utility
    
    #region Events
    /// <summary>
    /// Shows the banner for 1.2 s, fades it 0.1 alpha every 0.2 s to invisible over 2 s more, then
    /// hides it and restores full alpha.
    /// </summary>
    private IEnumerator ShowHighScore()
    {
        highScoreText.GetComponent<SpriteTextLocalizer>().Key = "new_high_score";
        highScoreText.gameObject.active = true;
        Color fade = new Color(1,1,1,1);
        
        yield return new WaitForSeconds(1.2f);
        
        for(int i=0; i < 10; i++)
        {
            yield return new WaitForSeconds(0.2f);
            fade.a -= 0.1f;
            highScoreText.color = fade;
        }
        
        highScoreText.gameObject.active = false;
        highScoreText.color = new Color(1,1,1,1);
    }
    
    #endregion Events
    
    /// <summary>
    /// Plays a clip by name if attached; a missing state is a silent no-op. Names in runAnimSpeeds
    /// keep their fixed speed.
    /// </summary>
    public void LoadAndPlayAnimation(string animationName, float speed = 1)
    {
        if(_animation[animationName] == null)
            return;

        if(runAnimSpeeds.ContainsKey(animationName))
        {
            _animation[animationName].speed = runAnimSpeeds[animationName];
        }
        else
        {
            _animation[animationName].speed = speed;
        }
        _animation.Play(animationName);
    }
    
    /// <summary>
    /// Same rules as LoadAndPlayAnimation, but blends in with CrossFade.
    /// </summary>
    public void LoadAndCrossFadeAnimation(string animationName, float speed = 1)
    {
        if(_animation[animationName] == null)
            return;

        if(runAnimSpeeds.ContainsKey(animationName))
        {
            _animation[animationName].speed = runAnimSpeeds[animationName];
        }
        else
        {
            _animation[animationName].speed = speed;
        }
        _animation.CrossFade(animationName);
    }
    
    /// <summary>
    /// Adds timed events to clips: Footstep at 25% and 75% of run, Footstep and PaintRun at 30% and
    /// 75% of run's length on the bucket run, PelicanEvent halfway through pelicanFlight, and
    /// PogoStart at 0 when pogoRun is attached. Unity calls those functions on scripts of the
    /// object that holds the Animation. Each clip gets them once: run and the mount clips stay
    /// attached from run to run while this is called before every intro.
    /// </summary>
    private void LoadAnimationEvents(string clipName)
    {

        if (clipsWithEvents.Add(_animation["paintBucketRun"].clip))
        {
            AnimationEvent footstepEvent = new AnimationEvent();
            footstepEvent.time = 0.3f * animationLengths["run"];
            footstepEvent.functionName = "Footstep";
            _animation["paintBucketRun"].clip.AddEvent(footstepEvent);
            footstepEvent = new AnimationEvent ();
            footstepEvent.time = 0.75f * animationLengths["run"];
            footstepEvent.functionName = "PaintRun";
            _animation["paintBucketRun"].clip.AddEvent(footstepEvent);
        }

        if (clipsWithEvents.Add(_animation["run"].clip))
        {
            AnimationEvent footstepEventDefaultRun = new AnimationEvent();
            footstepEventDefaultRun.time = 0.25f * animationLengths["run"];
            footstepEventDefaultRun.functionName = "Footstep";
            _animation["run"].clip.AddEvent(footstepEventDefaultRun);
            footstepEventDefaultRun = new AnimationEvent();
            footstepEventDefaultRun.time = 0.75f * animationLengths["run"];
            footstepEventDefaultRun.functionName = "Footstep";
            _animation["run"].clip.AddEvent(footstepEventDefaultRun);
        }

        if (clipsWithEvents.Add(_animation["pelicanFlight"].clip))
        {
            AnimationEvent pelicanEvent = new AnimationEvent();
            pelicanEvent.time = animationLengths["pelicanFlight"] * 0.5f;
            pelicanEvent.functionName = "PelicanEvent";
            _animation["pelicanFlight"].clip.AddEvent(pelicanEvent);
        }

        if(_animation["pogoRun"] != null && clipsWithEvents.Add(_animation["pogoRun"].clip))
        {
            AnimationEvent pogoStartEvent = new AnimationEvent();
            pogoStartEvent.time = 0.0f;
            pogoStartEvent.functionName = "PogoStart";
            _animation["pogoRun"].clip.AddEvent(pogoStartEvent);
        }
    }

    /// <summary>
    /// Copies the clips first so removal does not change the Animation while it is iterated, then
    /// removes every clip that is not playing, not run and not a mount clip, and releases
    /// unreferenced assets.
    /// </summary>
    public void UnloadAllAnimations()
    {
        List<AnimationClip> clips = new List<AnimationClip>();
        foreach (AnimationState state in _animation) 
        {
            clips.Add(state.clip);
        }

        foreach(AnimationClip clip in clips)
        {
            bool ignoreMount = clip.name.StartsWith("pogo") || clip.name.StartsWith("tricycle") || clip.name.StartsWith("skateboard") || clip.name.StartsWith("mower");
            
            if(!_animation.IsPlaying(clip.name) && _animation[clip.name] != null && clip.name != "run" && !ignoreMount)
            {
                _animation.RemoveClip(clip);
            }
        }

        Resources.UnloadUnusedAssets();
    }
}
