/*
 * Drives the chaser that runs behind the player and catches them after enough trips. Every frame,
 * updatePosition puts it followDistance + 1 units behind the player along the player's forward
 * axis. Every 0.1 s, SlowUpdate reads the tile under it to start a jump or slide, then calls
 * AdjustDistance. AdjustDistance raises targetStep over time, maps it to targetFollow = targetStep
 * * multiplier + 1.3, and eases followDistance toward it; Trip lowers targetStep, which pulls the
 * chaser in until a tackle ends the run. SetStartVars must run before play, and
 * LoadGeneralAnimations must load clips before any animation is played by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Chaser : MonoBehaviour
{

    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    [HideInInspector]public bool makeInvisible;
    public GameHud gameHud;
    PlayerController player;
    public GameOverScript gameoverScript;
    public Transform blobShadowProjector;

    private Transform myPlayerTransform;
    private PauseHandler pauseHandler;

    /// <summary>
    /// Body mesh of the default or zombie chaser. Gnome variants turn it off and use gnomeRenderers
    /// or gnomeHerdRenderers instead.
    /// </summary>
    public SkinnedMeshRenderer myRenderer;
    public MeshRenderer shadowRenderer;
    public Transform masterJoint;

    SoundManager soundManager;
    TileGenerator tileGenerator;
    Tile currentTile;

    Vector3 lastTile;

    public float runSpeed;
    public float followDistance = 2.0f;

    public float gravity;
    private float currSpeed;
    private float verticalSpeed;
    private Vector3 moveDirection;
    public float tiltRate = 2.5f;
    private Transform myTransform;

    Animation _animation;
    string currName;

    public bool dead = false;
    public bool speaking;
    public bool tackle;
    bool jumping = false;
    /// <summary>
    /// Time.time of the last targetStep change. AdjustDistance adds one step each time
    /// timeBetweenDecrease seconds pass after it, and Trip resets it so a trip also delays the next
    /// step.
    /// </summary>
    private float sinceLastDecrease = -1f;
    [HideInInspector]public bool stumbleEnabled;

    /// <summary>
    /// Single live chaser. Awake destroys any later copy.
    /// </summary>
    public static Chaser instance;

    /// <summary>
    /// Chase level. Higher means farther back, and AdjustDistance raises it up to 7; Trip lowers it
    /// and can take it below zero. It drives the follow distance, footstep volume, jump
    /// eligibility, visibility and which taunt is spoken.
    /// </summary>
    public float targetStep;
    /// <summary>
    /// Distance that followDistance eases toward. It is recomputed only when targetStep changes, so
    /// a new multiplier takes effect at the next step change or trip.
    /// </summary>
    float targetFollow;
    /// <summary>
    /// Scales targetStep into a distance. AdjustDistance sets it to 0.55 normally and 2 while the
    /// player is boosting; CalculateOffset tells the two modes apart by the value 2.
    /// </summary>
    float multiplier;

    public List<string> tauntSounds;
    private int lastTaunt;
    /// <summary>
    /// Mirrors the last ActivateRenderers call so AdjustDistance toggles visibility only on a
    /// change.
    /// </summary>
    private bool renderersOn;

    /// <summary>
    /// Product key of the equipped Fun item ("gnomeHerd" or "gnomeChaser"), otherwise "default".
    /// ActivateRenderers picks the visible model from it.
    /// </summary>
    [HideInInspector]public string funType = "default";
    [HideInInspector]public bool defaultChaser = true;
    /// <summary>
    /// Seconds between automatic targetStep increases: 5 normally, 1 while boosting.
    /// </summary>
    float timeBetweenDecrease = 5f;
    public List<Renderer> gnomeRenderers;
    public List<Renderer> gnomeHerdRenderers;
    public List<GnomeHop> gnomeHopScripts;
    [HideInInspector]public bool gnomeHerd = false;
    public bool zombieChaser = false;

    void Awake()
    {
        // A second instance destroys its whole GameObject, so only the first keeps the static
        // reference and the repeating SlowUpdate.
        if (instance != null)
        {
            Destroy(this.gameObject);
        }
        else
        {
            instance = this;

            _animation = animation;
            // SlowUpdate runs 10 times per second, so each per-tick distance change in
            // AdjustDistance happens ten times a second.
            InvokeRepeating("SlowUpdate", 0.1f, 0.1f);
        }
    }

    /// <summary>
    /// Fills tauntSounds with resource paths rather than clips, one per AudioClip found in the
    /// gender folder. The currStreaker argument is not used.
    /// </summary>
    public void LoadSounds(string currStreaker)
    {
        string gender = "Male";
        if(zombieChaser)
        {
            gender = "Zombie";
        }
        tauntSounds = new List<string>();
        Object[] tauntClips = Resources.LoadAll("Sounds/VO/Chaser/" + gender + "/Taunt", typeof(AudioClip));
        for(int i = 0; i < tauntClips.Length; i++)
        {
            tauntSounds.Add("Sounds/VO/Chaser/" + gender + "/Taunt/" + tauntClips[i].name);
        }
    }

    void Start()
    {
        player = Singleton<PlayerController>.GetInstance;
        tileGenerator = Singleton<TileGenerator>.GetInstance;

        myTransform = transform;
        pauseHandler = PauseHandler.GetInstance;
        soundManager = SoundManager.GetInstance;
        Init();

        // Drops every clip that is not playing, two frames after startup.
        StartCoroutine("UnloadAllAnimations");
    }

    /// <summary>
    /// Resets the chaser for a new run and picks funType from the equipped Fun item.
    /// </summary>
    public void Init()
    {
        myTransform = transform;
        currSpeed = runSpeed;
        dead = false;
        tackle = false;
        stumbleEnabled = false;
        if (_animation)
        {
            _animation.Stop();
        }

        myTransform.position = new Vector3(0, -1.5f, -7.667566f);
        myTransform.rotation = Quaternion.identity;
        moveDirection = new Vector3(0, 0, 1);
        // Starting level 1 gives targetFollow = 1 * 0.75 + 1.3 = 2.05, and followDistance starts
        // there.
        targetStep = 1f;
        sinceLastDecrease = Time.time;
        multiplier = .75f;
        targetFollow = targetStep * multiplier + 1.3f;
        followDistance = targetFollow;

        if (InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Fun) != null)
        {
            string funKey = InventoryManager.instance.GetCurrentlyEquipped(StoreManager.EquipType.Fun).productKey;
            if (funKey == "gnomeHerd" || funKey == "gnomeChaser")
            {
                // Restarting each GnomeHop script resyncs the herd's hopping at the start of the
                // run.
                if(funKey == "gnomeHerd")
                {
                    foreach (GnomeHop i in gnomeHopScripts)
                    {
                        i.StopHopping();
                        i.StartHopping();
                    }
                }

                funType = funKey;
            }
            else
            {
                funType = "default";
            }
        }
        else
        {
            funType = "default";
        }
    }

    public void SetStartVars()
    {
        // updatePosition reads this transform every frame once the game starts, so this call has
        // to come first.
        myPlayerTransform = player.transform;
    }

    /// <summary>
    /// Plays the intro at 0.7 speed and returns its real duration. A 1.4 s clip returns 1.4 / 0.7 =
    /// 2 s, so the caller can wait that long.
    /// </summary>
    public float IntroAnimation()
    {
        if(zombieChaser)
        {
            LoadAndPlayAnimation("chaserzombieintro", 0.7f);
            return _animation["chaserzombieintro"].length / 0.7f;
        }
        else
        {
            LoadAndPlayAnimation("intro", 0.7f);
            return _animation["intro"].length/0.7f;
        }
    }

    public void RunAfterIntro()
    {
        _animation.Stop();

        LoadAndPlayAnimation(zombieChaser ? "chaserzombierun" : "run");
        StartCoroutine(DelaySayLine());
    }

    /// <summary>
    /// Speaks a line two seconds after the run starts, and only in the tutorial with the default
    /// chaser.
    /// </summary>
    IEnumerator DelaySayLine()
    {
        yield return new WaitForSeconds(2f);
        if (tileGenerator.tutorialActive && defaultChaser)
        {
            StartCoroutine(SayLine());
        }
    }

    /// <summary>
    /// Animation event added twice per run cycle by LoadAnimationEvents. The clip is picked from
    /// three variants, since Random.Range with ints excludes its top value 4. Volume falls as the
    /// chaser drops back: targetStep 1 gives (8 - 1) / 7 = 1.0 and targetStep 7 gives 1/7 ≈ 0.14.
    /// </summary>
    void Footstep()
    {
        if (!player.isPlayingDeath)
        {
            if (!dead)
            {
                if (!gnomeHerd)
                {
                    soundManager.PlaySoundFromResources("Sounds/Game/SndGame_ChaserFootstep" + Random.Range(1, 4), SoundManager.SoundType.GameSounds, (8 - targetStep) / 7);
                }
            }
        }
    }

    public void ResetLoopingSounds()
    {

    }

    public void TackleAnimation()
    {
        // Skipped while a tackle is running, and when the next tile is a turn or the player has
        // not yet made the current tile's turn.
        if (tackle || tileGenerator.nextTile.turn || (tileGenerator.currentTile.turn && !tileGenerator.currentTile.playerAlreadyTurned)) return;
        tackle = true;
        followDistance = 1.5f;
        player.TackleAnimation();

        _animation.Stop();
        LoadAndPlayAnimation("tackle");

        shadowRenderer.enabled = false;

        StartCoroutine(LineUpTackle());
    }

    IEnumerator DeactivateBox()
    {
        yield return new WaitForSeconds(.75f);
    }

    /// <summary>
    /// Ends any jump or slide, drops the chaser to the player's last floor height, and waits until
    /// gameHud.startGame is false. After another 0.5 s it resolves the tackle in one of three ways:
    /// the tutorial resets and play goes on, the gnome herd causes a timed game over, or the player
    /// is caught.
    /// </summary>
    IEnumerator LineUpTackle()
    {
        StopCoroutine("JumpRoutine");
        jumping = false;
        StopCoroutine("SlideRoutine");
        myTransform.position = new Vector3(myTransform.position.x, player.lastFloorTouched - 1.5f, myTransform.position.z);
        while (gameHud.startGame == true)
        {
            yield return new WaitForSeconds(.01f);
        }
        yield return new WaitForSeconds(.5f);

        if (tileGenerator.tutorialActive)
        {
            // The tutorial never ends on a tackle. Play restarts with the chaser at level 2, at
            // distance 2.
            gameHud.startGame = true;
            tackle = false;
            stumbleEnabled = false;
            shadowRenderer.enabled = true;
            followDistance = 2;
            targetStep = 2;
            LoadAndCrossFadeAnimation(zombieChaser ? "chaserzombierun" : "run");
            player.TutorialReset();
        }
        else if (gnomeHerd)
        {
            player.currentDeathType = GameOverScript.DeathType.GnomeInvasion;
            StartCoroutine(player.GameOverTimeOut(1.5f));
            StartCoroutine(gameHud.ShowMessage("GNOM GNOM GNOM GNOM...", GameHud.ChaseFaceType.gnome));
        }
        else
        {
            player.currentDeathType = GameOverScript.DeathType.Caught;
            player.GameOver(true);
        }
    }

    void Update()
    {
        updatePosition();
    }

    void SlowUpdate()
    {
        if (player.dying || player.dead || player.isPlayingDeath == true)
        {
            // During the player's death, followDistance jumps at once to the far value 7 *
            // multiplier + 1.3 (5.15 at multiplier 0.55).
            followDistance = 7 * multiplier + 1.3f;
        }

        // Outside play, and while paused, the chaser does not read tiles or change distance.
        // During a death sequence it keeps running so the distance can still widen.
        if (gameHud.startGame == false && player.dying == false && player.dead == false && !player.isPlayingDeath|| pauseHandler.IsPaused)
        {
            return;
        }

        CheckBelow();

        AdjustDistance();
    }

    void updatePosition()
    {
        if (gameHud.startGame == false && player.dying == false && player.dead == false && !player.isPlayingDeath|| pauseHandler.IsPaused)
        {
            return;
        }

        // Puts the blob shadow under the root joint, just below the floor of the current tile set.
        // That floor is the road or yard floor, or the roof floor on roof tiles.
        float floor = GameValues.roadYardFloor;
        switch (tileGenerator.currentTile.myTileSet)
        {
            case TileSet.Roof:
                floor = GameValues.roofFloor;
                break;
            default:
                break;
        }
        blobShadowProjector.transform.position = new Vector3(masterJoint.position.x, floor - 1.49f, masterJoint.position.z);

        Vector3 myPlayerPosition;

        // When grounded, height follows the player's current floor. While JumpRoutine runs and the
        // chaser is above -1.5, it keeps its own y so the jump arc is not overwritten.
        if (myTransform.position.y < -1.5f || !jumping)
        {
            myPlayerPosition = new Vector3(myPlayerTransform.position.x, -1.5f + player.GetCurrentFloor(), myPlayerTransform.position.z);
        }
        else
        {
            myPlayerPosition = new Vector3(myPlayerTransform.position.x, myTransform.position.y, myPlayerTransform.position.z);
        }

        if (tackle)
        {
            followDistance = 2.5f;
        }

        // Places the chaser (followDistance + 1) units behind the player and facing the same way.
        // A followDistance of 2.05 puts it 3.05 units back.
        myTransform.position = myPlayerPosition + myPlayerTransform.forward * -followDistance - myPlayerTransform.forward;

        myTransform.rotation = myPlayerTransform.rotation;
    }

    void Jump()
    {
        // Near the top of the chase levels (5 and up), the chaser skips the jump.
        if (targetStep < 5)
            StartCoroutine("JumpRoutine");
    }

    void Slide()
    {
        StartCoroutine("SlideRoutine");
    }

    /// <summary>
    /// Lifts the chaser toward a point 3 units up in steps of 0.25 for the first half of the jump
    /// clip, then toward 3 units below the reached height until 80% of the clip. After that it
    /// returns to the run loop. The jumping flag keeps updatePosition from resetting the height
    /// meanwhile.
    /// </summary>
    IEnumerator JumpRoutine()
    {
        jumping = true;

        _animation.Stop();
        LoadAndPlayAnimation("jump");

        float animLength = _animation["jump"].length;
        verticalSpeed = .25f;
        float startTime = Time.time;
        Vector3 targetPos = myTransform.position + new Vector3(0, 3f, 0);

        Vector3 stepPos = Vector3.zero;
        while (Time.time - startTime < animLength * .5f * Time.timeScale)
        {
            yield return new WaitForSeconds(.01f);
            stepPos = Vector3.MoveTowards(transform.position, targetPos, verticalSpeed);
            myTransform.position = new Vector3(transform.position.x, stepPos.y, transform.position.z);
        }

        targetPos = myTransform.position - new Vector3(0, 3f, 0);
        while (Time.time - startTime < animLength * .8f * Time.timeScale)
        {
            yield return new WaitForSeconds(.01f);
            stepPos = Vector3.MoveTowards(transform.position, targetPos, verticalSpeed);
            myTransform.position = new Vector3(transform.position.x, stepPos.y, transform.position.z);
        }
        LoadAndPlayAnimation(zombieChaser ? "chaserzombierun" : "run");


        jumping = false;

    }

    /// <summary>
    /// Plays the slide clip once for its full length, then goes back to the run loop.
    /// </summary>
    IEnumerator SlideRoutine()
    {
        _animation.Stop();
        LoadAndPlayAnimation("slide");

        float animLength = _animation["slide"].length;

        yield return new WaitForSeconds(animLength);

        LoadAndPlayAnimation(zombieChaser ? "chaserzombierun" : "run");
    }

    void Turn(Tile currentTile)
    {
        StartCoroutine(TurnRoutine());
    }

    /// <summary>
    /// Polls every 0.01 s until the chaser is within 1.5 units of the tracked tile's center along
    /// moveDirection, then turns moveDirection 90 degrees to match the player's last turn. A right
    /// turn (turn = 1) from (0,0,1) gives (1,0,0). The routine stops early if no tile is tracked.
    /// </summary>
    IEnumerator TurnRoutine()
    {
        float distance = 5f;
        int turn = 0;

        while (distance > 1.5f)
        {
            if (currentTile == null)
            {
                yield break;
            }

            if (Mathf.Abs(moveDirection.x) == 1)
            {
                distance = (currentTile.transform.position.x - transform.position.x) * moveDirection.x;
            }
            if (Mathf.Abs(moveDirection.z) == 1)
            {
                distance = (currentTile.transform.position.z - transform.position.z) * moveDirection.z;
            }

            yield return new WaitForSeconds(.01f);
        }

        if (player.lastTurn == TurnOrLaneOrientation.LEFT)
        {
            turn = -1;
        }

        if (player.lastTurn == TurnOrLaneOrientation.RIGHT)
        {
            turn = 1;
        }

        if (turn != 0)
        {
            {
                moveDirection = new Vector3(turn * moveDirection.z, 0, -turn * moveDirection.x);
            }
        }
    }

    /// <summary>
    /// Reacts once per new tile. A tile counts as new when tileGenerator's current tile sits at a
    /// different position from the tracked one. The reaction is a slide for slide-death tiles and a
    /// jump for the three jump tile types.
    /// </summary>
    void CheckBelow()
    {
        if (tackle) return;
        if (currentTile == null)
        {
            currentTile = tileGenerator.currentTile;
        }
        if (tileGenerator.currentTile.transform.position != currentTile.transform.position)
        {
            currentTile = tileGenerator.currentTile;
        }
        else return;

        if (currentTile.currentType == TileType.SlideAvoidDeath)
        {
            Slide();
        }
        else if (currentTile.currentType == TileType.Jump || currentTile.currentType == TileType.JumpLeanAvoidDeath || currentTile.currentType == TileType.JumpSlideAvoidDeath)
        {
            Jump();
        }
    }

    public bool IsMoving()
    {
        return currSpeed > 0.0f;
    }

    private void ApplyGravity()
    {
        verticalSpeed -= gravity * Time.deltaTime;
    }

    /// <summary>
    /// Picks a voice clip by chase level and variant, plays it, and holds speaking true until the
    /// clip ends plus 0.5 s, so lines never overlap. Afterwards it pushes player.lookBackTimer
    /// further negative the closer the chaser is. Level 3 or more gives -100, level 1 to 2 gives
    /// -200, and level 0 or below gives -1000.
    /// </summary>
    public IEnumerator SayLine()
    {
        // The level is captured before waiting, so the look-back choice uses the level at the
        // moment the line started.
        int myTargetStep = (int)targetStep;
        if (speaking || player.dead) yield break;
        string clip;
        if(zombieChaser)
        {
            lastTaunt = player.GetRandomVO(tauntSounds.Count, lastTaunt);
            clip = tauntSounds[lastTaunt];
        }
        else if (defaultChaser)
        {
            // The default chaser growls when far (level above 0) or very close (level -2 or
            // below). It picks a taunt only at levels 0 and -1, passing Count - 1 to GetRandomVO.
            if (myTargetStep > 0)
                clip = "Sounds/VO/Chaser/SndVO_MaleChaser_growl";
            else if (myTargetStep > -2)
            {
                lastTaunt = player.GetRandomVO(tauntSounds.Count - 1, lastTaunt);
                clip = tauntSounds[lastTaunt];
            }
            else
                clip = "Sounds/VO/Chaser/SndVO_MaleChaser_growl";

            if (tileGenerator.tutorialActive && defaultChaser)
            {
                lastTaunt = player.GetRandomVO(tauntSounds.Count - 1, lastTaunt);
                clip = tauntSounds[lastTaunt];
            }
        }
        else
        {
            clip = "Sounds/Game/SndGame_GnomeCheer";
        }

        float pitch = 1;
        // A lowered pitch applies only to the single gnome chaser, because ActivateRenderers
        // clears both defaultChaser and gnomeHerd only in that branch.
        if (!defaultChaser && !gnomeHerd)
        {
            pitch = .3f;
        }

        float soundMultiplier = 1;
        if (targetStep > 2)
        {
            soundMultiplier = .5f;
        }

        float clipLength = soundManager.PlaySoundFromResources(clip, SoundManager.SoundType.VO, soundMultiplier, pitch);
        speaking = true;
        yield return new WaitForSeconds(clipLength * Time.timeScale + .5f);
        speaking = false;

        if (myTargetStep > 2)
            player.lookBackTimer = -100f;
        else if (myTargetStep > 0)
            player.lookBackTimer = -200f;
        else
            player.lookBackTimer = -1000f;

        if (tileGenerator.tutorialActive && defaultChaser)
            player.lookBackTimer = -1000f;
    }

    /// <summary>
    /// Puts the chaser back far away, at level 6 and distance 4, with no tackle, and visible again.
    /// </summary>
    public void Resurrect()
    {
        dead = false;
        stumbleEnabled = false;
        tackle = false;
        followDistance = 4f;
        targetStep = 6f;
        LoadAndCrossFadeAnimation(zombieChaser ? "chaserzombierun" : "run");
        shadowRenderer.enabled = true;
    }

    public void GameOver()
    {
        if (!tackle)
            ActivateRenderers(false);

        StartCoroutine("UnloadAllAnimations");
    }

    /// <summary>
    /// Runs at 10 Hz. It adds one level every timeBetweenDecrease seconds up to 7, decides on a
    /// tackle or a change in visibility, and then eases followDistance toward targetFollow.
    /// </summary>
    private void AdjustDistance()
    {
        if (Time.time - sinceLastDecrease > timeBetweenDecrease)
        {
            if (targetStep < 7)
            {
                sinceLastDecrease = Time.time;
                targetStep++;
                targetFollow = targetStep * multiplier + 1.3f;
            }
        }

        // A tackle needs both a level of 0 or below and a distance of at most 0.5. At multiplier
        // 0.55, level -1 gives targetFollow 0.75 and level -2 gives 0.2, so normally only a level
        // of -2 or lower lets the distance get small enough.
        if (targetStep <= 0 && followDistance <= .5f)
        {
            TackleAnimation();
        }
        else if (targetStep <= 5)
        {
            // Levels 5 and under keep the chaser shown unless the camera is dropped. Level 6 hides
            // it.
            if (!renderersOn && !CameraArm.instance.dropCamera)
            {
                ActivateRenderers(true);
            }
            else if (CameraArm.instance.dropCamera && renderersOn)
            {
                ActivateRenderers(false);
            }
        }
        else if (targetStep == 6)
        {
            if (renderersOn)
            {
                ActivateRenderers(false);
            }
            speaking = false;
        }
        else if (targetStep > 7)
        {
            targetStep = 7;
            targetFollow = (targetStep * multiplier + 1.3f);
        }
        // Once the level is above 4, trips can pull the chaser in again.
        if (targetStep > 4)
        {
            stumbleEnabled = true;
        }

        if (!player.boosting)
        {
                timeBetweenDecrease = 5f;
                multiplier = .55f;
            
            // Normal mode closes a gap slowly: 0.05 per tick, scaled by
            // GameValues.timeStepMultiplier. It falls back faster, at 0.4 per tick, and snaps to
            // the target once within that band. From 1.30 toward 2.05 it takes 15 ticks (1.5 s) if
            // the multiplier is 1.
            float distanceChange = (followDistance - targetFollow);

            if ((player.dying || player.dead || player.isPlayingDeath) && followDistance < targetFollow)
            {
                followDistance += 0.8f * GameValues.timeStepMultiplier;
            }
            else if (distanceChange < -0.05f)
            {
                followDistance += 0.05f * GameValues.timeStepMultiplier;
            }
            else if (distanceChange > 0.4f)
            {
                followDistance -= 0.4f * GameValues.timeStepMultiplier;
            }
            else
            {
                followDistance = targetFollow;
            }
        }
        else
        {

            // While boosting, levels rise every second and each level is worth 2 units.
            // followDistance moves a fixed 0.0386 per tick either way and does not snap, so it can
            // settle up to 0.0386 away from the target.
            timeBetweenDecrease = 1f;
            multiplier = 2f;
            float catchUpAmount = 0.0386f;
            float distanceChange = (followDistance - targetFollow);
            if (distanceChange < -catchUpAmount)
            {
                followDistance += catchUpAmount*GameValues.timeStepMultiplier;
            }
            else if (distanceChange > catchUpAmount)
            {
                followDistance -= catchUpAmount*GameValues.timeStepMultiplier;
            }
        }

        // Rounds to 3 decimals, so 2.05049 becomes 2.05.
        followDistance = (Mathf.Round(followDistance * 1000)) / 1000;
    }

    /// <summary>
    /// Lets at most one trip count per tile, and only after stumbleEnabled is set. A big trip takes
    /// 3 levels off and caps the result at 2; from level 5 it gives 2, and from level 1 it gives
    /// -2.
    /// </summary>
    public void Trip(bool bigTrip)
    {
        if (!stumbleEnabled || (tileGenerator.currentTile == player.lastTripTile))
        {
            return;
        }
        player.lastTripTile = tileGenerator.currentTile;

        sinceLastDecrease = Time.time;
        if (bigTrip)
        {
            StartCoroutine(gameHud.EmptyMeter(true));
            targetStep -= 3;
            if (targetStep > 2)
            {
                targetStep = 2;
            }
            targetFollow = targetStep * multiplier + 1.3f;
            StartCoroutine(SayLine());
        }
        else
        {
            // A small trip takes one level off. A line is spoken only when the cap at 2 applies,
            // for example level 5 becomes 4, is capped to 2, and speaks.
            targetStep -= 1;
            if (targetStep > 2)
            {
                targetStep = 2;
                StartCoroutine(SayLine());
            }
            targetFollow = targetStep * multiplier + 1.3f;
        }
    }

    /// <summary>
    /// Turns followDistance into a rounded offset with a different divisor for each mode. Normal
    /// mode at 5.15 gives 5.15 / (4.5 * 0.55) ≈ 2.081, and boost mode at 15.3 gives 15.3 / 3.4 =
    /// 4.5.
    /// </summary>
    public float CalculateOffset()
    {
        if (multiplier == 2f)
            return (Mathf.Round((1000 * followDistance) / (1.7f * multiplier))) / 1000;
        else
            return (Mathf.Round((1000 * followDistance) / (4.5f * multiplier))) / 1000;
    }

    /// <summary>
    /// Swaps the body mesh, and for the zombie or default chaser also the material, from Resources.
    /// Other variants keep the current material.
    /// </summary>
    public void UpdateChaserFaces()
    {
        if(zombieChaser)
        {
            MeshFilter mesh = (MeshFilter)Resources.Load("Chasers/Zombie/chaserMesh", typeof(MeshFilter));
            myRenderer.sharedMesh = mesh.sharedMesh;

            myRenderer.material = Resources.Load("Chasers/Zombie/chaserMaterial") as Material;
        }
        else if (defaultChaser)
        {
            MeshFilter mesh = (MeshFilter)Resources.Load("Chasers/Male/chaserMesh", typeof(MeshFilter));
            myRenderer.sharedMesh = mesh.sharedMesh;

            myRenderer.material = Resources.Load("Chasers/Male/chaserMaterial") as Material;
        }
        else
        {
            MeshFilter mesh = (MeshFilter)Resources.Load("Chasers/Male/chaserMesh", typeof(MeshFilter));
            myRenderer.sharedMesh = mesh.sharedMesh;
        }
    }

    /// <summary>
    /// Shows or hides the chaser for the current funType and resets defaultChaser and gnomeHerd
    /// from it. Only the chosen model's renderers follow enable; the other gnome set and the body
    /// mesh are turned off. The shadow always follows enable.
    /// </summary>
    public void ActivateRenderers(bool enable)
    {

        if (enable)
        {
            renderersOn = true;
        }
        else
        {
            renderersOn = false;
        }

        defaultChaser = false;
        gnomeHerd = false;
        shadowRenderer.enabled = enable;
        if (funType == "gnomeChaser")
        {
            foreach (Renderer i in gnomeRenderers)
            {
                i.enabled = enable;
            }
            foreach (Renderer i in gnomeHerdRenderers)
            {
                i.enabled = false;
            }
            myRenderer.enabled = false;
        }
        else if (funType == "gnomeHerd")
        {
            gnomeHerd = true;
            // The herd starts hopping again even when it is being hidden.
            foreach(GnomeHop i in gnomeHopScripts)
            {
                i.StartHopping();
            }
            foreach (Renderer i in gnomeHerdRenderers)
            {
                i.enabled = enable;
            }
            foreach (Renderer i in gnomeRenderers)
            {
                i.enabled = false;
            }
            myRenderer.enabled = false;
        }
        else
        {
            defaultChaser = true;
            myRenderer.enabled = enable;
        }
    }

    /// <summary>
    /// Replaces the body material's shader with the one named in Shader.Find.
    /// </summary>
    public void MakeShittyShader()
    {
        myRenderer.material.shader = Shader.Find("Mobile/Unlit (Supports Lightmap)");
    }

    /// <summary>
    /// Copies every clip from the intro and run prefabs for the current variant, plus jump, slide
    /// and tackle, into this Animation component under their own state names. It then adds the
    /// footstep events.
    /// </summary>
    public void LoadGeneralAnimations()
    {
        if(zombieChaser)
        {
            Animation animationIntro = (Animation)Resources.Load("Animations/Chaser/chaserzombieintro", typeof(Animation));
            foreach (AnimationState state in animationIntro)
            {
                _animation.AddClip(state.clip, state.name);
            }

            Animation animationRun = (Animation)Resources.Load("Animations/Chaser/chaserzombierun", typeof(Animation));
            foreach (AnimationState state in animationRun)
            {
                _animation.AddClip(state.clip, state.name);
            }
        }
        else
        {
            Animation animationIntro = (Animation)Resources.Load("Animations/Chaser/intro", typeof(Animation));
            foreach (AnimationState state in animationIntro)
            {
                _animation.AddClip(state.clip, state.name);
            }

            Animation animationRun = (Animation)Resources.Load("Animations/Chaser/run", typeof(Animation));
            foreach (AnimationState state in animationRun)
            {
                _animation.AddClip(state.clip, state.name);
            }
        }

        Animation animationJump = (Animation)Resources.Load("Animations/Chaser/jump", typeof(Animation));
        foreach (AnimationState state in animationJump)
        {
            _animation.AddClip(state.clip, state.name);
        }

        Animation animationSlide = (Animation)Resources.Load("Animations/Chaser/slide", typeof(Animation));
        foreach (AnimationState state in animationSlide)
        {
            _animation.AddClip(state.clip, state.name);
        }
        Animation animationTackle = (Animation)Resources.Load("Animations/Chaser/tackle", typeof(Animation));
        foreach (AnimationState state in animationTackle)
        {
            _animation.AddClip(state.clip, state.name);
        }

        LoadAnimationEvents(string.Empty);
    }

    /// <summary>
    /// Sets the clip's playback speed and plays it at once. The clip has to be loaded already,
    /// because indexing by name returns no state for a missing clip.
    /// </summary>
    public void LoadAndPlayAnimation(string animationName, float speed = 1f)
    {
        _animation[animationName].speed = speed;
        _animation.Play(animationName);
    }

    /// <summary>
    /// Same as LoadAndPlayAnimation but blends from the current clip instead of cutting.
    /// </summary>
    public void LoadAndCrossFadeAnimation(string animationName, float speed = 1f)
    {
        _animation[animationName].speed = speed;
        _animation.CrossFade(animationName);
    }

    /// <summary>
    /// Adds two Footstep events to whichever run clips are loaded, at a quarter and three quarters
    /// of the cycle. On a 0.8 s loop they fire at 0.2 s and 0.6 s.
    /// </summary>
    void LoadAnimationEvents(string clipName)
    {
        AnimationEvent _event = new AnimationEvent();
        if (_animation["run"])
        {
            _event.time = (0.25f * _animation["run"].length);
            _event.functionName = "Footstep";
            _animation["run"].clip.AddEvent(_event);

            _event = new AnimationEvent();
            _event.time = (0.75f * _animation["run"].length);
            _event.functionName = "Footstep";
            _animation["run"].clip.AddEvent(_event);
        }
        if (_animation["chaserzombierun"] != null)
        {
            _event = new AnimationEvent();
            _event.time = (0.25f * _animation["chaserzombierun"].length);
            _event.functionName = "Footstep";
            _animation["chaserzombierun"].clip.AddEvent(_event);

            _event = new AnimationEvent();
            _event.time = (0.75f * _animation["chaserzombierun"].length);
            _event.functionName = "Footstep";
            _animation["chaserzombierun"].clip.AddEvent(_event);
        }
    }

    /// <summary>
    /// Waits two frames, then removes every clip not currently playing and asks Unity to free
    /// unused assets. The clips are first copied into a list because the component's states cannot
    /// be removed while it is being enumerated.
    /// </summary>
    IEnumerator UnloadAllAnimations()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        List<AnimationClip> clipList = new List<AnimationClip>();
        foreach (AnimationState state in _animation)
        {
            clipList.Add(state.clip);
        }

        foreach (AnimationClip clip in clipList)
        {
            if (!_animation.IsPlaying(clip.name) && _animation[clip.name] != null)
            {
                _animation.RemoveClip(clip);
            }
        }

        Resources.UnloadUnusedAssets();
    }
}
