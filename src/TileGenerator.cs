/*
 * Builds an endless run track as a chain of pooled Tile objects that starts at currentTile and
 * continues through nextTile. Each ShuffleTiles call drops the head tile, which goes back to
 * TilePool after a delay through doneQueue and WaitAndReturnTile. It may then swap the
 * distance-based weight dictionary, and it starts CreateNextTile, which on the next frame appends
 * one tile using menu, tutorial, turn-section or normal rules. Normal generation runs GenerateTile
 * and then BuildTiles, using counters kept between calls to choose straights, turns, pits, yard
 * and roof sections, ring layouts, powerups, mounts and tombstones. ActivateTile links each new
 * tile. Init must run before generation because it resets those counters and rebuilds the starting
 * chain.
 */
#define GLOBAL_DEBUGGING_ENABLED

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TileGenerator : Singleton<TileGenerator> {
    
    #region Sounds
    
    //SOUND
    int barkCounter; // Counter to bark sounds
    /// <summary>
    /// Resource paths of voice clips, filled by LoadSounds; in zombie mode it stays empty, which
    /// silences barks because GenerateTile checks its Count before playing.
    /// </summary>
    List<string> barkSounds;
    int lastBark; // Index of the last sound played, so we don't play the same one twice
    int ambientCounter; // Counter to Ambient Sounds
    /// <summary>
    /// GenerateTile takes a random index into this list when the ambient timer expires on a tile
    /// that is not a car row, so it must be filled by LoadSounds before generation starts.
    /// </summary>
    public List<string> ambientSoundsToUse; // the list of sounds we can play
    
    #endregion
    
    #region Reference Variables
    
    /// <summary>
    /// ShiftTile advances this head, and ActivateTile sets it only when it is null;
    /// PlayerController.currentTile is updated in step with it.
    /// </summary>
    public Tile currentTile; // Lead tile for build purposes
    public Tombstone tombstone;
    /// <summary>
    /// Queued by ShowTombstone. GenerateTile places the tombstone on the first suitable new tile
    /// and then nulls this field, so null or empty means nothing is pending.
    /// </summary>
    public string tombstoneName;
    
    #endregion
    
    #region Tutorial Stuff
    
    public bool tutorialActive = false;
    /// <summary>
    /// Step index of the scripted tutorial; Tutorial reads it to pick one tile and then increments
    /// it, so each generated tile advances one step.
    /// </summary>
    public int tutorialState = 0;
    
    #endregion
    
    #region TileGeneration Logic

    /// <summary>
    /// Tile set that GetTileFromPool draws from. BuildTiles moves it off Road on ToRoof or ToYard
    /// tiles, and GenerateTile's exit counters move it back to Road.
    /// </summary>
    public TileSet currentTileSet;
    /// <summary>
    /// Length of the trench or car row being built; BuildTrench and BuildCar compare it with the
    /// game mode's minimum and maximum and reset it to zero when the pit closes.
    /// </summary>
    private int pitLength;
    int tilesSinceLastTurn; // Makes sure we don't put too many turns in a row.
    private int simpleStraightCounter; // Keeps track of how long its been since we generated a road tile.
    /// <summary>
    /// BuildTiles decrements this each time its check is reached, so it can drop below zero. Any
    /// positive value forces plain straights and also stops BuildTrench from extending a trench.
    /// </summary>
    public int forceStraights ; // forces straights after the gems and/or Slides have appeared
    public int powerupCounter; // Making sure we sprinkle out powerups evenly.
    int mountCounter; // A separate counter from power ups for mounts

    /// <summary>
    /// Init sets this to 0; it counts roof tiles built since the roof began and is reset when
    /// GenerateTile switches back to Road.
    /// </summary>
    private int roofCounter = -1; // Making sure we go back to the road.
    private int yardCounter = -1; // Making sure we go back to the road.
    public int roadCounter = -1;
    /// <summary>
    /// Starting exit lengths; they are re-rolled from the game mode's ranges when a transition tile
    /// reaches the front of the chain.
    /// </summary>
    int roofTilesBeforeExit = 30;
    int yardTilesBeforeExit = 20;

    /// <summary>
    /// Run distance returned by TileWeightManager.SetDictionaryForDistance; ShuffleTiles swaps
    /// dictionaries once the run passes it.
    /// </summary>
    private int nextDictionaryDistance;

    /// <summary>
    /// While true, CreateNextTile calls TurnSection instead of GenerateTile; a FastTurn tile sets
    /// it, and TurnSection clears it after turnSectionMax turns.
    /// </summary>
    public bool turnSection;
    int turnSectionCounter = 0;
    /// <summary>
    /// Init rolls this as 3 or 4, because integer Random.Range excludes its upper bound.
    /// </summary>
    int turnSectionMax = 0;

    /// <summary>
    /// Holds tiles shifted off the head. ShiftTile keeps only the newest one here and sends older
    /// ones to delayed return, so the tile just left stays out of the pool until one more shift.
    /// </summary>
    Queue<Tile> doneQueue = new Queue <Tile>();

    /// <summary>
    /// True only when the latest yard tile has the end format; GenerateTile needs it before leaving
    /// the yard so a yard section is never cut mid-way.
    /// </summary>
    private bool yardCanEnd;

    /// <summary>
    /// Selects the closing trench piece. BuildTiles sets it when a pit tile's name contains "End",
    /// so BuildTrench then closes with Trench_Start, and clears it for a "Start" piece.
    /// </summary>
    public bool invertedPit;
    /// <summary>
    /// Tells BuildTiles to extend the current trench or car row on the next tile. It is set when
    /// such a tile is created and recomputed by BuildTrench or BuildCar on each step.
    /// </summary>
    public bool continuePit;
    
    #endregion

    #region GameMode
    
    GameModeItem gameMode;

    #endregion

    /// <summary>
    /// GenerateTile clears this once the head tile's tCounter is zero or less; no line in this
    /// class sets it to true.
    /// </summary>
    [HideInInspector]
    public bool preventTruck;
    
    #region meta

    /// <summary>
    /// Daily-distance thresholds, indexed by currentBucksMilestone and currentSpinsMilestone. The
    /// indexes are saved in KeychainPrefs and decide when a cash or free-spin pickup drops.
    /// </summary>
    private List<int> bucksMilestones;
    private int currentBucksMilestone;
    /// <summary>
    /// Per-thousand chance that a cash drop past the early milestones is a bucket instead of a wad;
    /// Init passes 10 as the default to the settings lookup.
    /// </summary>
    private int bucketsPerThousand;
    private List<int> spinsMilestones;
    private int currentSpinsMilestone;
    #endregion

    /// <summary>
    /// Countdown of eligible tiles before another powerup roll is allowed; set to 5 whenever a
    /// powerup is pending or placed.
    /// </summary>
    private int powerupBuffer;
    /// <summary>
    /// A powerup that has been rolled but not yet placed. While it is non-null no new roll happens,
    /// and BuildTiles retries placement on later tiles.
    /// </summary>
    private PowerupControl powerupControl;

    public NotifyTileSetChange notifyTileSetChange;
    
    /// <summary>
    /// While true, CreateNextTile only appends IntroRoad tiles and ShowTombstone refuses names.
    /// </summary>
    public bool menuMode = true;
    /// <summary>
    /// Tile after the head; reading it while currentTile is null throws a NullReferenceException.
    /// </summary>
    public Tile nextTile
    {
        get
        {
            return currentTile.nextTile;
        }
    }

    /// <summary>
    /// Only the singleton check runs here; all generation state is set up in Init, which Start
    /// calls.
    /// </summary>
    void Awake() {
        if (SingletonFailure()) {
            return;
        }
    }
    
    /// <summary>
    /// Rebuilds both sound lists from scratch. Zombie runs get ambient clips 11 to 20 and return
    /// early with no barks; other runs get the neutral and possibly male voice paths plus ambient
    /// clips 1 to 9.
    /// </summary>
    public void LoadSounds(string currStreaker, bool zombie) {
        barkSounds = new List<string>();
        ambientSoundsToUse = new List<string>();
        
        if (zombie)
        {
            for (int i = 11; i < 21; i++)
            {
                ambientSoundsToUse.Add("Sounds/Game/SndGame_Ambient" + (i));
            }
            return;
        }
        
        //Load every sound file of the generic streaker stumbling variety.
        Object[] fallingList = Resources.LoadAll("Sounds/VO/Environment/Neutral", typeof(AudioClip));
        for (int i = 0; i < fallingList.Length; i++)
        {
            barkSounds.Add("Sounds/VO/Environment/Neutral/" + fallingList[i].name);
            Resources.UnloadAsset(fallingList[i]);
        }

        //Load account specific sounds 
        if (!currStreaker.Contains("HotBlonde")) {
            fallingList = Resources.LoadAll("Sounds/VO/Environment/Male", typeof(AudioClip));
            for (int i = 0; i < fallingList.Length; i++)
            {
                barkSounds.Add("Sounds/VO/Environment/Male/" + fallingList[i].name);
                Resources.UnloadAsset(fallingList[i]);
            }
        }

        // The loop yields indices 1 through 9. Clip 10 is played directly by GenerateTile for car
        // rows and is not in this list.
        for (int i = 1; i < 10; i++)
        {
           ambientSoundsToUse.Add("Sounds/Game/SndGame_Ambient" + (i));
        }
    }
    
    void Start() {
        Init();
    }

    /// <summary>
    /// Resets the run. Sound timers and milestone progress are loaded first, then pending
    /// generation stops, pooled tiles are returned, counters reset, and the starting chain is
    /// rebuilt. Tutorial, turn-section and weight-dictionary state is set last.
    /// </summary>
    public void Init() {
        //SOUND
        barkCounter = UnityEngine.Random.Range(20, 30);
        ambientCounter = barkCounter + 10;

        bucksMilestones = FetchSettings.GetInstance.GetListSetting(new List<int>(), "BucksMilestones");
        spinsMilestones = FetchSettings.GetInstance.GetListSetting(new List<int>(), "SpinsMilestones");
        bucketsPerThousand = FetchSettings.GetInstance.GetSetting(10, "BucketsPerThousand");

        // When the settings fetch returns nothing, fixed thresholds are used so the milestone
        // indexing in BuildTiles always has at least one entry.
        if (bucksMilestones.Count == 0)
        {
            PrintDebug("Fetching Bucks Milestones failed, setting to 1000, 2000, 3000");
            bucksMilestones.Add(1000);
            bucksMilestones.Add(2000);
            bucksMilestones.Add(3000);
        }

        if (spinsMilestones.Count == 0)
        {
            PrintDebug("Fetching Spins Milestones failed, setting to 500, 3500, 10000");
            spinsMilestones.Add(500);
            spinsMilestones.Add(3500);
            spinsMilestones.Add(10000);
        }

        // Milestone progress survives restarts; a missing key starts that milestone track at index
        // 0.
        if (KeychainPrefs.HasKey("currentBucksMilestone"))
        {
            currentBucksMilestone = KeychainPrefs.GetInt("currentBucksMilestone");
        }
        else
        {
            currentBucksMilestone = 0;
        }

        if (KeychainPrefs.HasKey("currentSpinsMilestone"))
        {
            currentSpinsMilestone = KeychainPrefs.GetInt("currentSpinsMilestone");
        }
        else
        {
            currentSpinsMilestone = 0;
        }

        // A CreateNextTile already waiting for the next frame would otherwise append a tile onto
        // the chain that is about to be flushed and rebuilt.
        StopCoroutine("CreateNextTile");

        //Tile Generation Logic here vv
        FlushActiveTiles(); //revert all tiles to "not in use" state
        tilesSinceLastTurn = 0;
        powerupCounter = 0;
        // Starting high makes the mount-distance check in BuildTiles pass early, unless
        // minDistBeforeMount is 100 or more.
        mountCounter = 100;
        simpleStraightCounter = 0;
        roofCounter = 0; // Track this so we only spawn a certain amount on the roof.
        yardCounter = 0;
        roadCounter = 0;
        forceStraights = 0;
        turnSection = false;

        // Runs before the tutorialState reset below. If the tutorial is active with a non-zero
        // state, it rebuilds the chain at the player's position instead of the intro scene.
        InitializeTileMap(); //re-add initial tiles for a start of run state
        //Tile Generation Logic here ^^

        if(!tutorialActive) {
            // Only do this if just finished the tutorial
            tutorialState = 0;
        }

        turnSectionMax = UnityEngine.Random.Range(3,5);
        turnSection = false;
        turnSectionCounter = 0;
        
        // The cast assumes the equipped GameMode item is a GameModeItem; its ranges drive trench,
        // car, roof and yard lengths.
        gameMode = (GameModeItem) InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.GameMode);

        // Loads the weights for distance 0 and stores the next switch distance for ShuffleTiles.
        nextDictionaryDistance = TileWeightManager.GetInstance.SetDictionaryForDistance(0);
    }

    /// <summary>
    /// Called as the player leaves the head tile. The head is shifted off first, so the distance
    /// check and the tile generation after it work on the new head.
    /// </summary>
    public void ShuffleTiles() {
        ShiftTile();
        
        // Select the next set of tiles, once we've past the breakpoint for the distance.
        int currDistance = (int)PlayerController.GetInstance.RunDistance;
        // Dictionaries switch only on Road outside the tutorial, so a roof or yard section keeps
        // its set-specific weights until GenerateTile returns it to Road.
        if (tutorialActive == false &&
            currDistance > nextDictionaryDistance &&
            currentTileSet == TileSet.Road)
        {
            PrintDebug(" calling SetDictionaryForDistance with nextDictionaryDistance:" + nextDictionaryDistance);
            nextDictionaryDistance = TileWeightManager.GetInstance.SetDictionaryForDistance(currDistance);
        }

        StartCoroutine("CreateNextTile");
    }

    /// <summary>
    /// Runs one frame late so the tile just shifted off can finish and rejoin the pool first.
    /// Exactly one branch then appends tiles: menu, tutorial, turn section, or normal generation.
    /// </summary>
    private IEnumerator CreateNextTile() {
        // delay till next frame so that we give previous tile a chance to finished up and re-insert itself to re-use queue:
        yield return null;
        if(menuMode) {
            // If we're in menu mode, keep the hardcoded list of tiles
            currentTileSet = TileSet.StartingScene;
            SpawnSpecific("IntroRoad", Orientation.WEST);
        }
        else if(tutorialActive) {
            
            if(tutorialState == 0) {
                // Don't create a new tile if we're waiting for the player to press start
                while(GameHud.GetInstance.startGame == false) {
                    yield return null;
                }
            }
               
            Tutorial();
        }
        else if(turnSection) {
            TurnSection();
        }
        else {
            GenerateTile();
        }
    }

    /// <summary>
    /// Jumps the tutorial to resetState. Init keeps that state because tutorialActive stays true,
    /// and its rebuild places the chain at the player; Tutorial then appends the tile for that
    /// step.
    /// </summary>
    public void TutorialReset(int resetState) {
        tutorialState = resetState;
        Init();
        
        Tutorial();
    }

    /// <summary>
    /// Appends the tile for the current step and then increments tutorialState. Unlisted states up
    /// to 115, such as 1 to 4 or 112 to 115, fall through to a plain StraightRoad; states above 116
    /// finish the tutorial.
    /// </summary>
    private void Tutorial() {
        if(tutorialState == 0) {
            // First Tile 
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            // The accessory pulled for the TutorialTrigger type must be a TutorialTrigger; the
            // cast throws InvalidCastException otherwise.
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData();
            t.data.respawnHere = true;
        }
        else if(tutorialState == 5) {
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Swipe To Turn", 2, 0, true, true, true, false);
        }
        else if(tutorialState == 11) {
            // Generate another empty Road Tile
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Swipe Right", 1, .6f, false, true, false, false);
        }
        else if(tutorialState == 12) {
            // Generate a turn rights tile
            SpawnSpecific("Turn", Orientation.SOUTH);
        }
        else if(tutorialState == 13) {
            // Generate another empty Road Tile
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Swipe Right", 1, .6f, false, true, false, false);
        }
        else if(tutorialState == 14) {
            // Generate a turn rights tile
            SpawnSpecific("Turn", Orientation.SOUTH);
        }
        else if(tutorialState == 16) {
            // Generate another empty Road Tile
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Swipe Left", 1, .6f, false, true, false, false);
        }
        else if(tutorialState == 17) {
            // Generate a turn left tile
            SpawnSpecific("Turn", Orientation.EAST);
        }
        else if(tutorialState == 22) {
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Swipe Left", 1, .6f, false, true, false, false);
        }
        else if(tutorialState == 23) {
            // Generate a turn left tile
            SpawnSpecific("Turn", Orientation.EAST);
            
        }
        else if(tutorialState == 25) {
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Nice Job!", 1.5f, 0, true, false, false, false);
            t.data.respawnHere = true;
            
        }
        else if(tutorialState == 29) {
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Swipe Up to Jump", 2, 0, true, true, true, false);
        }
        else if(tutorialState == 36) {
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Swipe Up", 1, 0, false, true, false, false);
        }
        else if(tutorialState == 37) {
            // Generate a pit Tile
            SpawnSpecific("Pit", Orientation.WEST);
        }
        else if(tutorialState == 39) {
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Swipe Up", 1, 0, false, true, false, false);
        }
        else if(tutorialState == 40) {
            // Generate a pit Tile
            SpawnSpecific("Pit", Orientation.WEST);
            
        }
        else if(tutorialState == 42) {
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Nice Job!", 1.5f, 0, true, false, false, false);
            t.data.respawnHere = true;
            
        }
        else if(tutorialState == 46) {
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Swipe Down To Slide", 2, 0, true, true, true, false);
        }
        else if(tutorialState == 53) {
            // Prompt to slide low.
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Swipe Down", 1, 0, false, true, false, false);
        }
        else if(tutorialState == 54) {
            // Generate a sliding Truck.
            SpawnSpecific("SingleTruck", Orientation.WEST);
        }
        else if(tutorialState == 57) {
            // Generate a slide prompt.
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Swipe Down", 1, 0, false, true, false, false);

        }
        else if(tutorialState == 58) {
            // Generate a sliding Truck.
            SpawnSpecific("FlatbedTruck", Orientation.EAST);
            
        }
        else if(tutorialState == 60) {
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Nice Job!", 1.5f, 0, true, false, false, false);
            t.data.respawnHere = true;
            
        }
        else if(tutorialState == 64) {
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Tilt Device To Collect Gems", 3, 0, true, true, false, false);
        }
        else if(tutorialState == 71) {
            // Generate a standard tile with a gem ring.
            Tile normalTile = SpawnSpecific("StraightRoad", Orientation.WEST);
            // Ring groups come from the pool and are placed in a fixed lane per step, so players
            // practise tilting to both sides.
            RingGroup cash = Singleton<TilePool>.GetInstance.RemoveRingGroup();
            normalTile.SetRingGroup(TurnOrLaneOrientation.RIGHT, cash);
        }
        else if(tutorialState == 74) {
            // Generate a standard tile with a gem ring.
            Tile normalTile = SpawnSpecific("StraightRoad", Orientation.WEST);
            RingGroup cash = Singleton<TilePool>.GetInstance.RemoveRingGroup();
            normalTile.SetRingGroup(TurnOrLaneOrientation.LEFT, cash);
        }
        else if(tutorialState == 77) {
            // Generate a standard tile with a gem ring.
            Tile normalTile = SpawnSpecific("Trench_Small", Orientation.WEST);
            RingGroup cash = Singleton<TilePool>.GetInstance.RemoveRingGroup();
            normalTile.SetRingGroup(TurnOrLaneOrientation.RIGHT, cash);
        }
        else if(tutorialState == 80) {
            // Generate a standard tile with a gem ring.
            Tile normalTile = SpawnSpecific("Trench_Start", Orientation.EAST);
            RingGroup cash = Singleton<TilePool>.GetInstance.RemoveRingGroup();
            normalTile.SetRingGroup(TurnOrLaneOrientation.LEFT, cash);
        }
        else if(tutorialState == 81) {
            // Generate a standard tile with a gem ring.
            Tile normalTile = SpawnSpecific("Trench_Mid", Orientation.EAST);
            RingGroup cash = Singleton<TilePool>.GetInstance.RemoveRingGroup();
            normalTile.SetRingGroup(TurnOrLaneOrientation.LEFT, cash);
        }
        else if(tutorialState == 82) {
            // Generate a standard tile with a gem ring.
            Tile normalTile = SpawnSpecific("Trench_End", Orientation.EAST);
            RingGroup cash = Singleton<TilePool>.GetInstance.RemoveRingGroup();
            normalTile.SetRingGroup(TurnOrLaneOrientation.LEFT, cash);
        }
        else if(tutorialState == 84) {
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Nice Job!", 1.5f, 0, true, false, false, false);
            t.data.respawnHere = true;
            
        }
        else if(tutorialState == 88) {
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Fill Meter for Score Bonus!", 3, 0, true, true, false, false);
            t.data.respawnHere = true;
            
        }
        else if(tutorialState == 96) {
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("\nHitting trash will slow you down", 4, 0, true, true, false, false);
        }
        else if (tutorialState == 105) {
            // States 105 to 111 each place a different obstacle accessory on a straight road, one
            // per tile.
            SpawnAccessoryTutorialTile(TileType.StumbleSide, "SideCardboard");
        }
        else if(tutorialState == 106) {
            SpawnAccessoryTutorialTile(TileType.StumbleCenter, "PaintBucketGroupCenter");
        }
        else if(tutorialState == 107) {
            SpawnAccessoryTutorialTile(TileType.StumbleSide, "SideGarbageBag");
        }
        else if(tutorialState == 108) {
            SpawnAccessoryTutorialTile(TileType.StumbleCenter, "CenterGarbage");
        }
        else if(tutorialState == 109) {
            SpawnAccessoryTutorialTile(TileType.StumbleCenter, "BananaAccessoryCenter");
        }
        else if(tutorialState == 110) {
            SpawnAccessoryTutorialTile(TileType.StumbleCenter, "Televisions");
        }
        else if(tutorialState == 111) {
            SpawnAccessoryTutorialTile(TileType.StumbleSide, "PaintBucketGroup");
        }
        else if(tutorialState <= 115) {
            // Generate a standard tile
            Tile normalTile = SpawnSpecific("StraightRoad", Orientation.WEST);
        }
        else if(tutorialState == 116) {
            Tile trigger = SpawnAccessoryTutorialTile(TileType.TutorialTrigger, "TutorialTrigger");
            TutorialTrigger t = (TutorialTrigger) trigger.accessory;
            t.data = new TutorialTriggerData("Good Luck!", 2, 0, true, false, false, false);

        }
        else {
            // Any state above 116 ends the tutorial. It logs the session, appends one last
            // straight, notifies the HUD, and turns tutorialActive off so later tiles come from
            // normal generation.
            PlayerController player = PlayerController.GetInstance;
            // Finish tutorial
            StatsTracking.logEvent("Tutorial Finished",
                new string[] {"session time", "fails"},
                new string[] {StatsTracking.GetInstance.GetTotalSessionToDate(), player.tutorialFails.ToString()});

            StatsTracking.CommitLogTransaction();
            GameHud hud = GameHud.GetInstance;
            SpawnSpecific("StraightRoad", Orientation.WEST);
            
            hud.optionsPanelScript.TutorialFinished();
            tutorialActive = false;
            
            // Both startup counters go up by one on finishing, just as a normal launch would
            // count.
            KeychainPrefs.SetInt("StartupCount", KeychainPrefs.GetInt("StartupCount") + 1);
            KeychainPrefs.SetInt("AdStartupCount", KeychainPrefs.GetInt("AdStartupCount") + 1);
            
            // The run distance jumps to the game mode's start distance, so distance-based weights
            // and milestones begin from that value.
            player.RunDistance = gameMode.GetStartDistance();
        }
        // Runs for every branch, including the finishing one, so each call moves exactly one step
        // forward.
        tutorialState++;
    }

    // Extra level of abstraction if I ever need to add a default Quit.
    private Tile SpawnSpecific(string tileName, Orientation enterBy = Orientation.WEST) {
        // Pulls a named tile with turns disallowed and both previous-tile flags set to true, sets
        // how it is entered, and links it into the chain.
        Tile tile = GetTileFromPool(TileFormat.specific, tileName, false, true, true);
        tile.SetEnterOrientation(enterBy);
        ActivateTile(tile);
        return tile;
    }
    
    /// <summary>
    /// Builds a straight road carrying a Road-set obstacle of the given type and name.
    /// </summary>
    private Tile SpawnAccessoryTutorialTile(TileType typeToAdd, string accessoryName) {
        Tile tile = SpawnSpecific("StraightRoad");
        TilePool obstacleLibrary = Singleton<TilePool>.GetInstance;
        obstacleLibrary.AddAccessoryToTile(tile, obstacleLibrary.RemoveObstacle(TileSet.Road, typeToAdd, accessoryName));
        // ActivateTile broadcast OnPoolRemoval before the accessory was attached, so the accessory
        // gets its own broadcast here.
        tile.accessory.BroadcastMessage("OnPoolRemoval", SendMessageOptions.DontRequireReceiver);
        return tile;
    }
    
    /// <summary>
    /// Rebuilds the starting chain after FlushActiveTiles. A tutorial resumed past step 0 gets
    /// straights at the player; any other start gets the fixed intro house, turn and intro roads.
    /// Either way the set ends on Road.
    /// </summary>
    private void InitializeTileMap() {
        if(tutorialActive && tutorialState != 0) {
            currentTile = null;
            // currentTile was nulled just above, so ActivateTile makes this tile the head. It is
            // rotated -90 degrees about Y to face WEST at the player's position.
            Tile firstTile = GetTileFromPool(TileFormat.specific, "StraightRoad", true, false, false);
            firstTile.transform.parent = null;
            firstTile.transform.position = PlayerController.GetInstance.transform.position;
            firstTile.transform.rotation = Quaternion.AngleAxis(-90, Vector3.up);
            firstTile.globalOrientation = Orientation.WEST;
            ActivateTile(firstTile);
            
            SpawnSpecific("StraightRoad", Orientation.WEST);
            SpawnSpecific("StraightRoad", Orientation.WEST);
            SpawnSpecific("StraightRoad", Orientation.WEST);
            if(!UtilScript.isShittyDevice())  // Don't give shitty devices this offset
                SpawnSpecific("StraightRoad", Orientation.WEST);
        }
        else {
            // Set before the intro pulls so the pool looks for IntroHouse, IntroTurn and IntroRoad
            // in the starting scene set.
            currentTileSet = TileSet.StartingScene;
            currentTile = null; //make sure no lingering tile references

            Tile firstTile = GetTileFromPool(TileFormat.specific, "IntroHouse", true, false, false);
            firstTile.SetEnterOrientation(Orientation.SOUTH);
            firstTile.transform.parent = null;
            firstTile.transform.position = new Vector3(0f, -1.5f, -10f);
            firstTile.transform.rotation = Quaternion.identity;
            ActivateTile(firstTile);
            
            // Add another tile to create the turn
            firstTile = SpawnSpecific("IntroTurn", Orientation.SOUTH);

            for(int i = 0; i < 2; i++) {
                firstTile = SpawnSpecific("IntroRoad", Orientation.WEST);
            }
            // Devices for which UtilScript.isShittyDevice returns true get one tile less of
            // lead-in.
            if(!UtilScript.isShittyDevice())  // Don't give shitty devices this offset
                SpawnSpecific("IntroRoad", Orientation.WEST);
        }
        // Default switch to Roads.
        currentTileSet = TileSet.Road;
        
        // ActivateTile already sets this when the head is new; it is assigned again here after
        // every rebuild.
        PlayerController.GetInstance.currentTile = currentTile;
    }
    
    /// <summary>
    /// Appends one tile in normal play. It first runs the bark and ambient timers, advances the
    /// per-tile counters, and has BuildTiles create the tile, which ActivateTile then links. After
    /// that it handles any pending tombstone, the roof and yard exit rules, and the re-roll of
    /// section lengths.
    /// </summary>
    private void GenerateTile() {
        PlayerController player = PlayerController.GetInstance;

        // The counter is decremented after the comparison, so it fires only once it is already
        // negative. It is then reset to 45 to 64, and ambient is pushed to at least 10 if it was
        // under 5, so the two sounds never land a tile or two apart.
        if (barkCounter-- < 0) {
            if (barkSounds.Count > 0)
            {
                lastBark = player.GetRandomVO(barkSounds.Count, lastBark);
                // The last argument is one of -0.75, 0 or 0.75, since integer Random.Range(-1, 2)
                // returns -1, 0 or 1.
                SoundManager.GetInstance.PlaySoundFromResources(barkSounds[lastBark], SoundManager.SoundType.VO, 1.0f, 1.0f, UnityEngine.Random.Range(-1, 2)*0.75f);
            }
            //Reset our counter, and if an ambient sound was just recently played make sure current one doesn't conflict
            barkCounter = UnityEngine.Random.Range(45, 65);
            if (ambientCounter < 5) {
                ambientCounter = 10;
            }
        }
        if (ambientCounter-- < 0) {
            // A car-row head always gets ambient clip 10; other tiles pick at random from
            // ambientSoundsToUse.
            if (currentTile.myType == TileType.CarRow) {
                SoundManager.GetInstance.PlaySoundFromResources("Sounds/Game/SndGame_Ambient10", SoundManager.SoundType.Environment, 1.0f, 1.0f, 0);
            } else {
                SoundManager.GetInstance.PlaySoundFromResources(ambientSoundsToUse[UnityEngine.Random.Range(0, ambientSoundsToUse.Count)], SoundManager.SoundType.Environment, 1.0f, 1.0f, UnityEngine.Random.Range(-1, 2)*0.75f);
            }
            //Reset our counter, and if a bark was just recently played make sure current one doesn't conflict
            ambientCounter = UnityEngine.Random.Range(45, 65);
            if (barkCounter < 5) {
                barkCounter = 10;
            }
        }
        
        // These advance before BuildTiles so its rules see this tile counted. BuildTiles resets
        // several of them when it places a turn or an obstacle.
        powerupCounter++;
        mountCounter++;
        roadCounter--;
        tilesSinceLastTurn++;
        simpleStraightCounter++;

        Tile createdTile = BuildTiles();
        
        // Reads the head tile, not the new one, so the flag clears once the player is on a tile
        // with no countdown left.
        if(currentTile.tCounter <= 0) {
            preventTruck = false;
        }

        // Move the tile queue (this places the new tile, where its tombstone goes)
        ActivateTile(createdTile);

        // The tombstone waits for a free tile: no blocking object, no obstacle, and either no turn
        // countdown or a turn tile. Its name is cleared once placed, so it appears once; if the
        // tile is unsuitable, it waits for a later one.
        if (null != createdTile && null != tombstoneName && 0 < tombstoneName.Length)
        {
            if (null == createdTile.blockingObject && !createdTile.obstacle && (0 >= createdTile.tCounter || createdTile.turn))
            {
                // The tombstone sits 1.5 below the floor height of the tile's set, so roof tiles
                // use a different base.
                float tileFloor = createdTile.myTileSet == TileSet.Roof ? GameValues.roofFloor : GameValues.roadYardFloor;
                
                tombstone.Activate(tombstoneName, new Vector3(createdTile.transform.position.x, tileFloor - 1.5f, createdTile.transform.position.z));
                tombstoneName = null;
            }
        }

        if (TileSet.Roof == currentTileSet) {
            // The post-increment compares the old count. With roofTilesBeforeExit 30, the exit can
            // come on the 32nd check at the earliest, and it waits further until the new tile has
            // no turn countdown and is not a pit.
            if (roofCounter++ > roofTilesBeforeExit && null != createdTile && 0 >= createdTile.tCounter && !createdTile.pit) {
                currentTileSet = TileSet.Road;
                TileWeightManager.GetInstance.SetDictionaryForDistance((int)player.Distance);
                roofCounter = 0;
                roadCounter = 20;
                // A value of -5 delays the next turn or any-format choice in BuildTiles by five
                // more plain straights than the usual minStraight.
                simpleStraightCounter = -5;

                if (null != notifyTileSetChange) {
                    notifyTileSetChange(currentTileSet);
                }
            }
        }
        
         if (TileSet.Yard == currentTileSet) {
            // Exiting a yard also needs yardCanEnd, so the count may run past yardTilesBeforeExit
            // until BuildYard has produced an end piece.
            if (yardCounter++ > yardTilesBeforeExit && yardCanEnd) {
                currentTileSet = TileSet.Road;
                TileWeightManager.GetInstance.SetDictionaryForDistance((int)player.Distance);
                yardCounter = 0;
                roadCounter = 20;

                if (null != notifyTileSetChange) {
                    notifyTileSetChange(currentTileSet);
                }
            }
        }
        
        // If we're coming off a changing tile, reset the counter for the next set.
        if (TileType.ToRoof == currentTile.myType) {
            // The roof check reads the head tile, while the yard check below reads the tile after
            // it. Integer Random.Range leaves out the game mode's maximum.
            roofTilesBeforeExit = UnityEngine.Random.Range(gameMode.GetRoofMin(),gameMode.GetRoofMax());
        }
        else if (TileType.ToYard == currentTile.nextTile.myType) {
            yardTilesBeforeExit = UnityEngine.Random.Range(gameMode.GetYardMin(),gameMode.GetYardMax());
        }
	}
    
    /// <summary>
    /// Builds the forced run of turns that follows a FastTurn tile. Each call adds one Turn tile
    /// until the count passes turnSectionMax, then one StraightRoad that ends the section. For
    /// example, with a max of 3 the first three calls add turns and the fourth adds a straight.
    /// </summary>
    private void TurnSection() {
        PrintDebug("TurnSection() start");
        turnSectionCounter++;
        if(turnSectionCounter > turnSectionMax) {
            turnSection = false;
            Tile standardTile = GetTileFromPool(TileFormat.specific, "StraightRoad");
            turnSectionCounter = 0;
            ActivateTile(standardTile);
        }
        else {
            // Make a turn
            Tile turnTile = GetTileFromPool(TileFormat.specific, "Turn");
            Orientation enter;
            // About 65% of turns use the first entry point. Reading index 1 requires the Turn tile
            // to define at least two entry points.
            if(Random.value > .35) {
                enter = turnTile.enterPoints[0];
            }
            else {
                enter = turnTile.enterPoints[1];
            }
            turnTile.SetEnterOrientation(enter);
            ActivateTile(turnTile);
        }
    }
    
    // Adds the tile to the current list of tiles.
    private void ActivateTile(Tile newTile) {
        // If the root is null, replace it, and update the PlayerController as well.
        if (null != currentTile) {
            // With a head present, the new tile is assigned to the head's nextTile. With no head,
            // the new tile becomes the head and the player's current tile, which is how
            // InitializeTileMap starts each chain.
            currentTile.nextTile = newTile;
        }
        else {
            currentTile = newTile;
            PlayerController.GetInstance.currentTile = currentTile;
        }

        //Message the created tile that it is obtained and put in use so it can run its deactivate logic
        newTile.BroadcastMessage("OnPoolRemoval", SendMessageOptions.DontRequireReceiver);
        
        // Called once for every tile that is linked, whichever generation path produced it.
        FatGuyManager.GetInstance.click();
    }
    
    // Removes  first tile from cache and tells us to destroy it.
    private void ShiftTile() {
	    // Shift the first tile off the queue and destroy it.
	    Tile oldFirstTile = currentTile;

	    // Reset the current Tile.
	    currentTile = currentTile.nextTile;
        // Every powerup reads the player's tile, so it is updated as soon as the head moves.
        PlayerController.GetInstance.currentTile = currentTile; // Needed for so many power ups, best to store at the start

	    // Reset the remaining queue
	    // Undo the back references
        currentTile.transform.parent = null; // detach new current tile from going along for the ride with old tile
	    // The old head is unlinked and moved to doneQueue; the loop below returns all but the
	    // newest entry.
	    oldFirstTile.nextTile = null; // detach for good measure
        
        doneQueue.Enqueue(oldFirstTile);

        // After this loop exactly one tile stays queued. For example, [A] plus a new B becomes [A,
        // B]; A is sent to WaitAndReturnTile and B waits for the next shift.
        while (doneQueue.Count > 0)
        {
            oldFirstTile = doneQueue.Peek();

            if (doneQueue.Count > 1)
            {
                doneQueue.Dequeue();
                StartCoroutine("WaitAndReturnTile", oldFirstTile);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Parents the tile under this generator while it waits 0.3 seconds, so FlushActiveTiles can
    /// still find and return it if the run resets in the meantime.
    /// </summary>
    private IEnumerator WaitAndReturnTile(Tile doneTile)
    {
        doneTile.transform.parent = transform;
        yield return new WaitForSeconds(.3f);
        PrintDebug("WaitAndReturnTile( " + doneTile + " )");
        Singleton<TilePool>.GetInstance.ReturnTile(doneTile);
    }
    
    // Sets all non-null Tile instances to "Not in Use" (aka Free!)
    private void FlushActiveTiles() {
        // Returns every tile this generator holds: the live chain, the doneQueue entries, and any
        // tiles parented here by a stopped WaitAndReturnTile.
        PrintDebug("FlushActiveTiles() setting all tiles to Available");

        //Return all tiles used in the little queue remaining
        Tile iterTile = currentTile;
        TilePool iterPool = Singleton<TilePool>.GetInstance;
        // The loop follows whatever ReturnTile gives back and stops when that is null or a
        // destroyed Unity object.
        while (iterTile)
        {
            iterTile = iterPool.ReturnTile(iterTile);
        }

        while (doneQueue.Count > 0)
        {
            Tile doneTile = doneQueue.Dequeue();
            iterPool.ReturnTile(doneTile);
        }

        // Stopping the delayed returns leaves their tiles as children of this object, and the
        // search below hands them back at once.
        StopCoroutine("WaitAndReturnTile");

        Tile[] tilesToClear = GetComponentsInChildren<Tile>();
        foreach (Tile tile in tilesToClear)
        {
            iterPool.ReturnTile(tile);
        }
    }

    /// <summary>
    /// All tile requests draw from currentTileSet, so changing the set immediately changes which
    /// tiles the pool can return.
    /// </summary>
    private Tile GetTileFromPool(TileFormat type = TileFormat.any, string targetName = "", bool allowTurns = true, bool prevTileWasObstacle = false, bool prevTileStumble = false)
    {
        return Singleton<TilePool>.GetInstance.RemoveTileWithQualities(currentTileSet, type, targetName, allowTurns, prevTileWasObstacle, prevTileStumble);
    }

    /// <summary>
    /// Chooses the next backyard tile from the format of the tile before it. Formats not named
    /// below get BackyardEnd. When the set has already returned to Road, a YardToAlley tile is
    /// used.
    /// </summary>
    private Tile BuildYard(Tile prevTile)
    {
        Tile newTile;
        if (TileSet.Road == currentTileSet)
        {
            // BuildTiles still sends yard-set previous tiles here after GenerateTile switched back
            // to Road, so this piece bridges the yard into the road.
            newTile = GetTileFromPool(TileFormat.specific, "YardToAlley", true, false, false);
        }
        else if(prevTile.myBackYardFormat == BackYardTileFormat.end && tilesSinceLastTurn >= TileWeightManager.GetInstance.turnMax) {
            tilesSinceLastTurn = 0;
            simpleStraightCounter = 0;
            PrintDebug("BuildYard() turn");
            newTile = GetTileFromPool(TileFormat.turn, string.Empty, true, false, false);
        }
        else if(BackYardTileFormat.exclude == prevTile.myBackYardFormat) {
            PrintDebug("BuildYard() start from exclude");
            newTile = GetTileFromPool(TileFormat.specific, "BackyardStart", true, false, false);
        }
        else if(prevTile.myBackYardFormat == BackYardTileFormat.end) {
            PrintDebug("BuildYard() start from end");
            newTile = GetTileFromPool(TileFormat.specific, "BackyardStart", true, false, false);
        }
        else if(prevTile.myBackYardFormat == BackYardTileFormat.start) {
            PrintDebug("BuildYard() spacer from start");
            newTile = GetTileFromPool(TileFormat.specific, "BackyardSpacer1");
        }
        else if(prevTile.myBackYardFormat == BackYardTileFormat.spacer2) {
            PrintDebug("BuildYard() any from spacer2");
            // After the second spacer any yard-set tile may follow, but turns are disallowed.
            newTile = GetTileFromPool(TileFormat.any, string.Empty, false);
        }
        else if(prevTile.myBackYardFormat == BackYardTileFormat.middle) {
            PrintDebug("BuildYard() spacer from middle");
            newTile = GetTileFromPool(TileFormat.specific, "BackyardSpacer2");
        }
        else {
            newTile = GetTileFromPool(TileFormat.specific, "BackyardEnd");
        }
        if (TileSet.Road != currentTileSet)
        {
            // yardCanEnd is refreshed only while in the yard; the bridging YardToAlley pull leaves
            // it unchanged.
            yardCanEnd = BackYardTileFormat.end == newTile.myBackYardFormat;
        }
        return newTile;
    }

    /// <summary>
    /// Extends an open trench by one tile or closes it. For example, with a minimum of 2 and a
    /// maximum of 5, lengths 1 and 2 always continue, lengths 3 and 4 continue 65% of the time, and
    /// length 5 closes.
    /// </summary>
    private Tile BuildTrench()
    {
        Tile tile;

        pitLength++;
        // A positive forceStraights closes the trench at once, so a slide or powerup is followed
        // by level ground.
        continuePit = (pitLength <= gameMode.GetTrenchMin() || (Random.value < .65 && pitLength < gameMode.GetTrenchMax())) && !(forceStraights > 0);

        if(continuePit) {
            tile = GetTileFromPool(TileFormat.specific, "Trench_Mid");
        }
        else {
            if(invertedPit) {
                tile = GetTileFromPool(TileFormat.specific, "Trench_Start");
            }
            else {
                tile = GetTileFromPool(TileFormat.specific, "Trench_End");
            }
            pitLength = 0;
        }

        return tile;
    }

    /// <summary>
    /// Like BuildTrench but for car rows, using the game mode's car limits and not checking
    /// forceStraights. The pit continues with any pit-format tile and closes with a straight that
    /// cannot be a turn.
    /// </summary>
    private Tile BuildCar(Tile prevTile)
    {
        Tile tile;
        
        pitLength++;
        // separate for easier debug breakpoint
        bool mayContinue = pitLength <= gameMode.GetCarMin();
        bool couldContinue = Random.value < .65f && pitLength < gameMode.GetCarMax();
        continuePit = mayContinue || couldContinue;
        
        PrintDebug("BuildCar() pitLength: " + pitLength + " gameMode.GetCarMin(): " + gameMode.GetCarMin() + " gameMode.GetCarMax(): " + gameMode.GetCarMax());
        
        if (continuePit) {
            tile = GetTileFromPool(TileFormat.pit);
        } else {
            tile = GetTileFromPool(TileFormat.straight, string.Empty, false
                                   , prevTile.obstacle, prevTile.currentType == TileType.StumbleSide
                                   || prevTile.turn);
            pitLength = 0;
        }
        
        return tile;
    }
    
    /// <summary>
    /// A tile with no entry points is logged with a stack trace and treated as entered from NORTH.
    /// With several entry points, one is chosen uniformly.
    /// </summary>
    private Orientation GetNormalEntranceOrientation(Tile createdTile)
    {
        // paranoid start check
        if (createdTile.enterPoints.Length == 0)
        {
            PrintDebug("createdTile " + createdTile.name + " is missing Entrance Points");
            PrintDebug(System.Environment.StackTrace);
            return Orientation.NORTH;
        }

        if (createdTile.enterPoints.Length == 1)
        {
            return createdTile.enterPoints[0];
        }

        return createdTile.enterPoints[Random.Range(0, createdTile.enterPoints.Length)];
    }

    private Orientation GetPitOrientation(Tile prevTile)
    {
        // Pit tiles are entered opposite the previous tile's local exit, so a run of pit tiles
        // stays in one line.
        return prevTile.exitLocalOrientation.Opposite();
    }
    
    /// <summary>
    /// Creates the next tile from the tail of the chain. It goes through the rules in order: early
    /// straights, yard, open trench, open car row, forced straights, minimum straights, turn quota,
    /// then free choice. It then sets the tile's orientation, countdown, section switch, rings and
    /// powerups.
    /// </summary>
    private Tile BuildTiles() {
        Tile createdTile;
        Orientation createdTileEntranceYawAngle;

        Tile prevTile = currentTile;
        PlayerController theguy = PlayerController.GetInstance;
        // New tiles attach after the tail, so the tail becomes prevTile even when several tiles
        // are queued ahead of the player.
        while(prevTile.nextTile != null) {
            prevTile = prevTile.nextTile;
        }

        // In game modes other than Normal, the first 40 units of distance are plain straights with
        // no turns.
        if (theguy.Distance < 40f &&
            GameModeItem.GameMode.Normal != gameMode.myGameMode) {
            createdTile = GetTileFromPool(TileFormat.straight, string.Empty, false, true, false); //simple road tile
            createdTileEntranceYawAngle = GetNormalEntranceOrientation(createdTile);
        } else if (TileSet.Yard == prevTile.myTileSet || TileSet.Yard == currentTileSet) {
            createdTile = BuildYard(prevTile);
            // Set its entrypoints.
            createdTileEntranceYawAngle = GetNormalEntranceOrientation(createdTile);
        } else if (continuePit && prevTile.trench) {
            createdTile = BuildTrench();
            createdTileEntranceYawAngle = GetPitOrientation(prevTile);
        } else if (continuePit && prevTile.currentType == TileType.CarRow) {
            createdTile = BuildCar(prevTile);
            createdTileEntranceYawAngle = GetPitOrientation(prevTile);
        } else if(forceStraights-- > 0) {
            createdTile = GetTileFromPool(TileFormat.straight, string.Empty, false, prevTile.obstacle, true);
            createdTileEntranceYawAngle = GetNormalEntranceOrientation(createdTile);
        } else if(simpleStraightCounter < TileWeightManager.GetInstance.minStraight) {
            createdTile = GetTileFromPool(TileFormat.straight, string.Empty, false, true
                , prevTile.currentType == TileType.StumbleSide || prevTile.turn);
            createdTileEntranceYawAngle = GetNormalEntranceOrientation(createdTile);
        }
        else if (tilesSinceLastTurn >= TileWeightManager.GetInstance.turnMax)
        {
            // A turn is due, but it is only placed once the tail's turn countdown has run out and
            // the tail is not an obstacle; otherwise a straight is used and the quota stays met.
            if (prevTile.tCounter <= 0 && !prevTile.obstacle)
            {
                tilesSinceLastTurn = 0;
                simpleStraightCounter = 0;
                createdTile = GetTileFromPool(TileFormat.turn);
            }
            else
            {
                createdTile = GetTileFromPool(TileFormat.straight, string.Empty, false,
                    prevTile.obstacle,
                    prevTile.currentType == TileType.StumbleSide || prevTile.turn);
            }

            createdTileEntranceYawAngle = GetNormalEntranceOrientation(createdTile);
        }
        else
        {
            // Free choice allows turns only when the tail's countdown is done. A trench or car row
            // chosen here sets continuePit, so the next calls extend it.
            if (prevTile.tCounter <= 0 && !prevTile.obstacle)
            {
                createdTile = GetTileFromPool(TileFormat.any, string.Empty, true, prevTile.obstacle,
                    prevTile.currentType == TileType.StumbleSide || prevTile.turn);
                
                continuePit = createdTile.trench || TileType.CarRow == createdTile.currentType;

            }
            else if (!prevTile.obstacle)
            {
                createdTile = GetTileFromPool(TileFormat.any, string.Empty, false, prevTile.obstacle,
                    prevTile.currentType == TileType.StumbleSide || prevTile.turn);

                continuePit = createdTile.trench || TileType.CarRow == createdTile.currentType;
            }
            else
            {
                // After an obstacle only a straight may follow.
                createdTile = GetTileFromPool(TileFormat.straight, string.Empty, false, prevTile.obstacle,
                    prevTile.currentType == TileType.StumbleSide || prevTile.turn);
            }

            // Select the end points
            createdTileEntranceYawAngle = GetNormalEntranceOrientation(createdTile);

            // A non-turn adds one more to tilesSinceLastTurn, on top of GenerateTile's increment,
            // so this path reaches turnMax sooner.
            if (createdTile.turn)
            {
                tilesSinceLastTurn = 0;
            }
            else
            {
                tilesSinceLastTurn++;
            }

            if (createdTile.obstacle)
            {
                simpleStraightCounter = 0;
            }
        }

        createdTile.SetEnterOrientation(createdTileEntranceYawAngle);
	    // The next CreateNextTile will call TurnSection for a forced series of turns.
	    if(createdTile.currentType == TileType.FastTurn) {
		    turnSection = true;
        }
        
        // Set the tile active.
        createdTile.gameObject.active = true;
        
        // If we just generated a new tile, but we're still counting down b/c we just came off a turn, renew the counter.
	    if(!currentTile.turn && (prevTile.tCounter - 1) >= 0) {
		    // Inherits the countdown minus one from the tail unless the head is a turn. For
		    // example, a tail at 3 gives this tile 2.
		    createdTile.tCounter = prevTile.tCounter - 1;
	    }

	    if(createdTile.trench || createdTile.currentType == TileType.CarRow) {
		    // Only pit tiles update invertedPit, based on whether their name contains "End" or
		    // "Start"; BuildTrench uses it to pick the closing piece.
		    if(createdTile.name.Contains("End")) {
			    invertedPit = true;
            }
            else if(createdTile.name.Contains("Start")) {
			    invertedPit = false;
		    }
        }
        
        if (createdTile.myBackYardFormat == BackYardTileFormat.start) {
	        // A backyard start right after a turn or a ToYard tile has its fences switched off.
	        if(prevTile.turn || prevTile.currentType == TileType.ToYard) {
                BackyardFences fences = createdTile.GetComponentInChildren<BackyardFences>();
		        if(fences)
			        fences.forceDisable = true;
            }
        }

	    // Closeoff potentially obstructed areas.
	    if(createdTile.slide) {
		    // A slide is followed by two straights, which also closes any open trench in
		    // BuildTrench.
		    forceStraights = 2;
        }
	    
        // The section switch happens when the transition tile is built; -3 on
        // simpleStraightCounter delays turns and free choice by three more tiles.
        if(createdTile.myType == TileType.ToRoof && TileSet.Road == currentTileSet) {
            // Mark it, but don't generate further roof tiles yet - wait for us to reach the end.
            currentTileSet = TileSet.Roof;
            TileWeightManager.GetInstance.SetDictionaryForTileSet(currentTileSet);
            simpleStraightCounter = -3;

            if (null != notifyTileSetChange) {
                notifyTileSetChange(currentTileSet);
            }
	    }
	    else if(createdTile.myType == TileType.ToYard && TileSet.Road == currentTileSet) {
		    // Mark it, but don't generate further yard tiles yet - wait for us to reach the end.
		    currentTileSet = TileSet.Yard;
		    TileWeightManager.GetInstance.SetDictionaryForTileSet(currentTileSet);
		    simpleStraightCounter = -3;
            
            if (null != notifyTileSetChange) {
                notifyTileSetChange(currentTileSet);
            }
        }

        // The ring choice runs before powerups, because GetRingLayoutToAdd may set forbidPowerUp
        // on a roof-to-road tile.
        RingGroup.RingLayout ringLayout = GetRingLayoutToAdd(createdTile, prevTile);

        // Jump rings are dropped here, so ApplyLayout never gets FlatAndJump from this path.
        if (ringLayout == RingGroup.RingLayout.FlatAndJump)
        {
            ringLayout = RingGroup.RingLayout.OnlyFlat;
        }

        RingGroup selectedRingGroup = null;

        // A ring group is taken from the pool only when rings will show.
        if (ringLayout != RingGroup.RingLayout.NoRings)
        {
            selectedRingGroup = Singleton<TilePool>.GetInstance.RemoveRingGroup();
        }
        
        TurnOrLaneOrientation selectedRingGroupLane;
        
        if (ringLayout == RingGroup.RingLayout.NoRings)
        {
            selectedRingGroupLane = TurnOrLaneOrientation.BACK_OR_NONE;
        }
        else if (createdTile.currentType == TileType.ToRoof)
        {
            selectedRingGroupLane = TurnOrLaneOrientation.FRONT_OR_CENTER;
        }
        else if (prevTile.ringLane != TurnOrLaneOrientation.BACK_OR_NONE)
        {
            // A tile following a ringed tile keeps the same lane, so a ring run does not jump
            // lanes mid-way.
            selectedRingGroupLane = prevTile.ringLane;
        } 
        else
        {
            // ringBalance is a percentage for the centre lane; the rest splits evenly. For
            // example, 40 gives 40% centre, 30% right and 30% left.
            if (UnityEngine.Random.Range(0, 100) < TileWeightManager.GetInstance.ringBalance)
            {
                selectedRingGroupLane = TurnOrLaneOrientation.FRONT_OR_CENTER;
            }
            else if (UnityEngine.Random.value < .5)
            {
                selectedRingGroupLane = TurnOrLaneOrientation.RIGHT;
            }
            else
            {
                selectedRingGroupLane = TurnOrLaneOrientation.LEFT;
            }
        }
       
        createdTile.SetRingGroup(selectedRingGroupLane, selectedRingGroup);

        // do this after the tile sets all its rings to off
        if (null != selectedRingGroup)
        {
            // SetRingGroup turns the tile's rings off, so the layout must be applied afterwards or
            // it would be cleared.
            selectedRingGroup.ApplyLayout(ringLayout);
        }

        // Handle Power Ups
        // Not a turn
        // Not behind a truck
        if (!createdTile.turn && null == createdTile.blockingObject) {
            // Not on top of an obstacle
            // Not behind an obstacle
            if (!prevTile.obstacle || prevTile.currentType == TileType.StumbleSide) {
                // not on a slide entrance EXCEPT slide entrance that abuts backyard
                if (!createdTile.forbidPowerUp || BackYardTileFormat.exclude != createdTile.myBackYardFormat) {
                    //add mounts and powerups if able
                    PowerupManager powerupManager = PowerupManager.instance;
                    if (null == createdTile.accessory ||
                        (null != createdTile.accessory &&
                         (createdTile.currentType == TileType.StumbleSide ||
                         !createdTile.accessory.name.Contains("Beehive")))
                        ) {
                        // No Powerups on transition tiles to yard or roof
                        if (createdTile.currentType != TileType.ToYard && createdTile.currentType != TileType.ToRoof) {
                            // no power ups on Exclude back yard tile type
                            if (createdTile.currentType != TileType.Exclude || BackYardTileFormat.exclude != createdTile.myBackYardFormat) {
                                // A mount needs: no current mount, a non-obstacle tile, enough
                                // tiles since the last mount, more than 40 units run, and no
                                // active boost.
                                if (null == theguy.currMount && !createdTile.obstacle && mountCounter > TileWeightManager.GetInstance.minDistBeforeMount && theguy.Distance > 40f && false == theguy.boosting)
                                {
                                    PowerupControl MountPowerup = powerupManager.GetCurrentMount();
                                    
                                    if (null != MountPowerup) {
                                        MountPowerup.AddToScene(createdTile, createdTileEntranceYawAngle);
                                        mountCounter = 0;
                                        // AddToScene already moves up the mount, this is just for fringe rings
                                        if (createdTile.ringGroup != null && 
                                            createdTile.ringGroup.on && 
                                            Vector3.Distance(createdTile.ringGroup.transform.position, MountPowerup.transform.position) < 1.5) 
                                        {
                                            // Flips the mount's local z when it lands within 1.5
                                            // of a visible ring group, moving it to the opposite
                                            // side along that axis.
                                            MountPowerup.transform.localPosition = Vector3.Scale( new Vector3(1,1,-1), MountPowerup.transform.localPosition); 
                                        }
                                    }
                                }
                                // Counts down on every tile that passes the checks above, whether
                                // or not a roll follows.
                                powerupBuffer--;

                                // If we roll a powerup, clear the counter, so that way we don't have to wait extra tiles
                                // to drop a booster.
                                if (null == createdTile.accessory || createdTile.currentType == TileType.StumbleSide)
                                {
                                    // No roll while a powerup is still waiting to be placed or
                                    // within 5 eligible tiles of the last one.
                                    if (powerupBuffer < 0 && null == powerupControl) {

                                        // Chance per eligible tile for a random powerup; for
                                        // example, 20 per 1000 m gives 0.02.
                                        float percentDroppedCash = TileWeightManager.GetInstance.powerupsPer1000m / 1000f;
                                        float whichCashDrop = bucketsPerThousand / 1000f;

                                        // The index is clamped so milestones past the end keep
                                        // using the last threshold. Without NTP the last threshold
                                        // is always used.
                                        int bucksCutoffIndex = Mathf.Clamp(currentBucksMilestone, 0, bucksMilestones.Count - 1);
                                        
                                        if (false == theguy.connectedToNTP)
                                        {
                                            bucksCutoffIndex = bucksMilestones.Count - 1;
                                        }
                                        
                                        int runsUntilNextBuxDrop = bucksMilestones[bucksCutoffIndex];
                                        
                                        int spinsCutoffIndex = Mathf.Clamp(currentSpinsMilestone, 0, spinsMilestones.Count - 1);
                                        
                                        if (false == theguy.connectedToNTP)
                                        {
                                            spinsCutoffIndex = spinsMilestones.Count - 1;
                                        }
                                        
                                        int runsUntilNextSpinDrop = spinsMilestones[spinsCutoffIndex];

                                        // Daily distance above the threshold earns a cash drop.
                                        // With the defaults 1000, 2000 and 3000, milestones 0 and
                                        // 1 always give a wad; later ones give a bucket with
                                        // chance bucketsPerThousand/1000.
                                        if (theguy.DailyDistanceBux > runsUntilNextBuxDrop)
                                        {
                                            if (currentBucksMilestone <= Mathf.Clamp(bucksMilestones.Count - 2, 0, 9999))
                                            { // give nothing but wads of cash
                                                powerupControl = powerupManager.GetWadOfCash();
                                            }
                                            else if (UnityEngine.Random.value < whichCashDrop)
                                            {
                                                powerupControl = powerupManager.GetBucketOfCash();
                                            }
                                            else
                                            {
                                                powerupControl = powerupManager.GetWadOfCash();
                                            }
                                                
                                            // The new index and the leftover distance are saved,
                                            // and the threshold is taken off the player's total,
                                            // so the next drop needs the next threshold's worth of
                                            // distance.
                                            KeychainPrefs.SetInt("currentBucksMilestone", currentBucksMilestone + 1);
                                            KeychainPrefs.SetFloat("dailyRuns", theguy.DailyDistanceBux - runsUntilNextBuxDrop);
                                            theguy.DailyDistanceBux -= runsUntilNextBuxDrop;
                                            currentBucksMilestone++;
                                        }
                                        else if (theguy.DailyDistanceSpins > runsUntilNextSpinDrop)
                                        { // Daily Free Spin Generation
                                            // Spins are considered only when no cash milestone was
                                            // due on this tile, and they advance and persist in
                                            // the same way.
                                            powerupControl = powerupManager.GetFreeSpin();
                                            
                                            KeychainPrefs.SetInt("currentSpinsMilestone", currentSpinsMilestone + 1);
                                            KeychainPrefs.SetFloat("dailyRunsSpins", theguy.DailyDistanceSpins - runsUntilNextSpinDrop);
                                            theguy.DailyDistanceSpins -= runsUntilNextSpinDrop;
                                            currentSpinsMilestone++;
                                        }
                                        else if (UnityEngine.Random.value < percentDroppedCash || powerupCounter > TileWeightManager.GetInstance.maxDistBeforePwrUp)
                                        { //RANDOM POWERUPS
                                            // A roll or the maxDistBeforePwrUp ceiling still needs
                                            // at least minDistBeforePwrUp tiles and no active
                                            // powerup; the counter resets only when one is given.
                                            if (powerupCounter > TileWeightManager.GetInstance.minDistBeforePwrUp && !theguy.anyPowerUpActive) {
                                                powerupControl = powerupManager.GetRandomPowerup();
                                                powerupCounter = 0;
                                            }
                                        }
                                    }
                                }
                            }       
                        }
                    }
                }
            }
	    }

        // While a powerup is pending, forceStraights and powerupBuffer reset on every tile until
        // it is placed.
        if (null != powerupControl)
        {
		    forceStraights = 4;
            powerupBuffer = 5;
            // In the yard the powerup waits for a backyard start tile; elsewhere it needs the tile
            // and the tail to be free of obstacles.
            if (currentTileSet == TileSet.Yard)
            {
                if (createdTile.myBackYardFormat == BackYardTileFormat.start)
                {
                    powerupControl.AddToScene(createdTile, createdTileEntranceYawAngle);
                    powerupControl = null;
                }
            }
            else if (!createdTile.obstacle && !prevTile.obstacle)
            {
                powerupControl.AddToScene(createdTile, createdTileEntranceYawAngle);
                powerupControl = null;
            }
        }

        return createdTile;
	}

    /// <summary>
    /// Queues a tombstone for the next suitable generated tile; returns false in menu mode, where
    /// no tiles go through GenerateTile.
    /// </summary>
    public bool ShowTombstone(string friendName)
    {
        if (false == menuMode)
        {
            tombstoneName = friendName;
            return true;
        }
        return false;
    }

    /// <summary>
    /// True while a name is queued or the tombstone is still shown.
    /// </summary>
    public bool TombstonePending()
    {
        if ((null != tombstoneName && 0 < tombstoneName.Length) || tombstone.IsActive())
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Called with the new set whenever BuildTiles or GenerateTile switches among Road, Roof and
    /// Yard.
    /// </summary>
    public delegate void NotifyTileSetChange(TileSet tileset);

    #region HandleRingLayout

    /// <summary>
    /// ringRunGap counts tiles without rings since the last ringed one; ringRunLength counts ringed
    /// tiles in the current run.
    /// </summary>
    int ringRunGap = 0;
    int ringRunLength = 0;

    /// <summary>
    /// Decides the ring layout for the new tile. It limits runs to five ringed tiles, needs noRings
    /// empty tiles before a new run starts, and blocks rings on pits, car rows, some obstacles and
    /// roof-to-road tiles. Jump rings are trimmed over obstacles, and both counters are updated.
    /// </summary>
    private RingGroup.RingLayout GetRingLayoutToAdd(Tile createdTile, Tile prevTile)
    {
        bool addRingsToTile = RingGroup.RingLayout.NoRings != createdTile.ringLayout;

        // The early return adds to the gap but leaves ringRunLength unchanged.
        if (false == addRingsToTile)
        {
            ringRunGap++;
            return RingGroup.RingLayout.NoRings;
        }
        
        bool resetRun = false;
        // After five ringed tiles in a row the next one is blanked: ringRunLength is 5 here, so
        // this tile returns NoRings unless a new run can start.
        if (addRingsToTile && 4 < ringRunLength)
        {
            ringRunLength = 0;
            addRingsToTile = false;
            resetRun = true;
        }

        // cases where we are still going to run rings (or we ended our run with a 5th)
        bool prevTileHadRings = prevTile.ringGroup != null && prevTile.ringGroup.on;
        
        if (false == prevTileHadRings)
        { // starting a new run
            // A new run waits until at least noRings tiles without rings have passed.
            if (ringRunGap < TileWeightManager.GetInstance.noRings)
            { // try this, in case they sweep jump combo ruin the run
                ringRunLength = 0;
                addRingsToTile = false;
            }
            else if (RingGroup.RingLayout.NoRings != createdTile.ringLayout)
            {
                addRingsToTile = true;
            }
        }
        else if (false == resetRun)
        { // run was already running on the current tile, but didnt hit violations
            if (RingGroup.RingLayout.NoRings != createdTile.ringLayout)
            {
                addRingsToTile = true;
            }
        }

        // The first road tile after a roof gets neither rings nor powerups.
        if (prevTile.myTileSet == TileSet.Roof &&
            createdTile.myTileSet == TileSet.Road)
        {
            addRingsToTile = false;

            createdTile.forbidPowerUp = true;
        }

        RingGroup.RingLayout createdTileRingLayout = createdTile.ringLayout; // Inertia Refactor priviledges

        // adding the rings afterall, evaluate current tile for which ring layout to add
        if (true == addRingsToTile)
        {
            bool isSlideAvoidDeath = TileType.SlideAvoidDeath == createdTile.currentType;
            bool isYardCenterObstacle =
                TileSet.Yard == createdTile.myTileSet && TileType.StumbleCenter == createdTile.currentType;
            bool isRakeObstacle = null != createdTile.accessory && createdTile.accessory.name.Contains("Rake");

            // Jump rings are removed where a jump would hit a slide-avoid-death tile or a yard
            // centre obstacle other than a rake; a jump-only layout then gets no rings.
            if ((isSlideAvoidDeath || (isYardCenterObstacle && false == isRakeObstacle)) &&
                (RingGroup.RingLayoutIncludesJump(createdTileRingLayout)))
            {
                if (RingGroup.RingLayout.FlatAndJump == createdTileRingLayout)
                {
                    createdTileRingLayout = RingGroup.RingLayout.OnlyFlat;
                }
                else if (RingGroup.RingLayout.OnlyJump == createdTileRingLayout)
                {
                    addRingsToTile = false;
                }
            }
            else if (null != createdTile.accessory && RingGroup.RingLayout.FlatAndJump == createdTileRingLayout)
            {
                // On other tiles with an accessory, only the jump rings of FlatAndJump are kept.
                createdTileRingLayout = RingGroup.RingLayout.OnlyJump;
            }

            // Car rows, pit rows, road Exclude tiles, pit jump-lean tiles, Manhole tiles, and
            // tiles whose own or previous accessory forbids rings get none.
            if (TileType.CarRow == createdTile.currentType ||
                TileType.PitRow == createdTile.currentType ||
                (createdTile.accessory && false == createdTile.accessory.allowRings)
                || (TileType.Exclude == createdTile.currentType &&
                    TileSet.Road == createdTile.myTileSet) // STINGER suppress rings on back yard transition tile
                || (TileType.JumpLeanAvoidDeath == createdTile.currentType &&
                    createdTile.pit)
                || createdTile.name.Contains("Manhole")
                || (prevTile.accessory &&
                    false == prevTile.accessory.allowRings))
            {
                addRingsToTile = false;
            }
        }

        // A ringed tile extends the run and clears the gap; any other tile ends the run, grows the
        // gap, and returns NoRings.
        if (addRingsToTile)
        {
            ringRunLength++;
            ringRunGap = 0;
        }
        else
        {
            ringRunLength = 0;
            ringRunGap++;

            createdTileRingLayout = RingGroup.RingLayout.NoRings;
        }
        
        return createdTileRingLayout;
    }

    #endregion HandleRingLayout
}
