/*
 * Counts rings and animates them: a ring touched directly or pulled in by the vacuum goes into a
 * list that Update eases toward either the suction point or the HUD destination each frame. A ring
 * moves from collecting to collectingToHud when it reaches a trigger. Once its movedToHud flag is
 * set, by RingTimeout or a collector trigger, FinalRingCollection credits its value through
 * AddRings and resets it for reuse. SetSuctionPoint must be called before vacuuming starts,
 * because Update reads suckTowards then.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RingCollect : MonoBehaviour {
  float earnedRings = 0;
  float spentRings = 0;
  float bestSoFar = 0;

  public float totalCollected;
  public float currentTotal; //Used for animation and updating total continuously
  /// <summary>
  /// Reading gives earnedRings minus spentRings; writing sets earnedRings so that the read gives
  /// the value written, so currRings++ in AddRings adds one earned ring.
  /// </summary>
  public float currRings { 
    get { return earnedRings - spentRings; } set { earnedRings = value + spentRings;} 
  }
  public float EarnedRings { get { return earnedRings; } set { earnedRings = value; } }
  public float SpentRings { get { return spentRings; } set { spentRings = value; } }
  public AudioClip ring;
  private GameHud gameHud;
  private SoundManager soundManager;
  private float pitch; 
  private float sinceLastRing;
  [HideInInspector]
  public List<Ring> collecting = new List<Ring>();
  [HideInInspector]
  public List<Ring> collectingToHud = new List<Ring>();
  /// <summary>
  /// Rings finished during this frame's HUD loop, removed after it so that loop's indices stay
  /// valid.
  /// </summary>
  private List<Ring> finishedCollecting = new List<Ring>();
  private TileGenerator tileGenerator;
  private PlayerController player;
  private Transform suckTowards;
  public GameObject ringDest = null;
  /// <summary>
  /// Both flying speeds are scaled by 10 and clamped in Update, so the default of 1 gives a factor
  /// of 10.
  /// </summary>
  float ringFlyingSpeed = 1;
  float ringFlyingSpeedToHud = 1;
  float ringDetectDistance = 3.5f;

  public static RingCollect myInstance = null;

  public static RingCollect GetInstance{
    get{
      return myInstance;
    }
  }

  /// <summary>
  /// Keeps one instance: a later copy destroys its own GameObject and myInstance still points at
  /// the first.
  /// </summary>
  void Awake(){
    if( myInstance != null ){
      Destroy( gameObject );
      return;
    }
    myInstance = this;
  }

  // Use this for initialization
  void Start () {
    soundManager = SoundManager.GetInstance;
    gameHud = GameHud.GetInstance;
    tileGenerator = TileGenerator.GetInstance;
    player = PlayerController.GetInstance;
    ringDest = ObjectFinder.mapping[ObjectFinder.ObjectName.RingDestination];
    Init();
  }

  public void SetSuctionPoint(Transform vacuumObj){
    suckTowards = vacuumObj;
  }

  void Update(){
    //We need to do a little detection here for the case when the player
    //happens to stop at the start of a tile which would not call onTriggerEnter
    if(player.vacuuming){
      if(tileGenerator.currentTile.ringGroup != null && tileGenerator.currentTile.ringGroup.on){
        VacuumRings(tileGenerator.currentTile.ringGroup);
      }
      if(tileGenerator.nextTile && tileGenerator.nextTile.ringGroup != null && tileGenerator.nextTile.ringGroup.on){
        VacuumRings(tileGenerator.nextTile.ringGroup);
      }
      
      // Aims half a unit ahead along the run direction so pulled rings lead the moving player.
      Vector3 movingVacuumPosition = suckTowards.position + (player.moveDirection * 0.5f);
      
      for(int i = 0; i < collecting.Count; i++){
        Ring ring = collecting[i];
        // Each frame the ring moves a fraction of the remaining gap: factor 10 at 60 fps is about
        // 0.17 per frame, an easing approach that slows as it closes in.
        ring.transform.Translate( ( movingVacuumPosition - ring.transform.position) * ( Time.deltaTime * Mathf.Clamp(ringFlyingSpeed*(10),6,400) ) );
      }
    }
    for(int i = 0; i < collectingToHud.Count; i++){
      Ring ring = collectingToHud[i];
      Vector3 movement = ( ringDest.transform.position - ring.transform.position ) * ( Time.deltaTime * Mathf.Clamp(ringFlyingSpeedToHud * (10),5,400) );
      ring.transform.Translate(movement);
      // movedToHud is set by RingTimeout or RingCollector, and the ring is credited on the next
      // pass of this loop.
      if(ring.movedToHud){
        finishedCollecting.Add(ring);
        FinalRingCollection(ring);
      }
    }
    for(int i = 0; i < finishedCollecting.Count; i++){
      collectingToHud.Remove(finishedCollecting[i]);
    }
    finishedCollecting.Clear();
  }

  /// <summary>
  /// Pulls in uncollected rings of a group that sit inside a box around the player: up to
  /// ringDetectDistance (3.5) ahead on the travel axis, and within 3.5 either side across it.
  /// </summary>
  private void VacuumRings(RingGroup ringGroup){
    for( int i=0; i < ringGroup.rings.Count; i++ ){
      Ring ring = ringGroup.rings[i];
      if(!ring.collected){
        if( player.moveDirection.x == 1 ){
          // Example moving +x with the player at (10,0,0): a ring at (12,0,2) passes, since 12 <
          // 13.5 and -3.5 < 2 < 3.5.
          if( ring.transform.position.x < player.transform.position.x + (ringDetectDistance) ){
            if ( ring.transform.position.z < player.transform.position.z + ringDetectDistance ){
              if ( ring.transform.position.z > player.transform.position.z - ringDetectDistance ){
                    VacuumCollectRing(ring);
              }
            }
            // Once the forward test passes, the other direction checks are skipped whether or not
            // the side test passed.
            continue;
          }
        }
        if( player.moveDirection.x == -1 ){
          if( ring.transform.position.x > player.transform.position.x - (ringDetectDistance) ){
            if ( ring.transform.position.z < player.transform.position.z + ringDetectDistance ){
              if ( ring.transform.position.z > player.transform.position.z - ringDetectDistance ){
                    VacuumCollectRing(ring);
              }
            }
            continue;
          }
        }
        if( player.moveDirection.z == 1 ){
          if( ring.transform.position.z < player.transform.position.z + (ringDetectDistance) ){
            if ( ring.transform.position.x < player.transform.position.x + ringDetectDistance ){
              if ( ring.transform.position.x > player.transform.position.x - ringDetectDistance ){
                    VacuumCollectRing(ring);
              }
            }
            continue;
          }
        }
        if( player.moveDirection.z == -1 ){
          if( ring.transform.position.z > player.transform.position.z - (ringDetectDistance) ){
            if ( ring.transform.position.x < player.transform.position.x + ringDetectDistance ){
              if ( ring.transform.position.x > player.transform.position.x - ringDetectDistance ){
                    VacuumCollectRing(ring);
              }
            }
          }
        }
      }
    }
  }

  private void VacuumCollectRing(Ring ring){
    // Marked collected even when the ring is already listed; the guard below stops it being added
    // or chimed twice.
    ring.collected = true;
    
    if(!collecting.Contains(ring) && !collectingToHud.Contains(ring)){
      collecting.Add(ring);
      // Rings less than 0.5 s apart raise the pitch by 0.01 up to about 1.3, which takes 30 quick
      // rings; a longer gap resets it to 1.
      if(Time.time - sinceLastRing > 0.5f){
        pitch = 1;
        sinceLastRing = Time.time;
      }
      else{
        if(pitch < 1.3f){
          pitch += 0.01f;
        }
        sinceLastRing = Time.time;
      }
      soundManager.PlayRingSound(pitch);
    }
  }

  public void Init(){
    currRings = 0;
    currentTotal = 0;
    totalCollected = 0;
    bestSoFar = KeychainPrefs.GetFloat("bestScoreInt");
    // Overwrites the zero set above with the stored running total.
    currentTotal = KeychainPrefs.GetFloat("totalCollected");
    sinceLastRing = Time.time;
  }

  public void AddRings(int ringCount){
    //Only apply the vacuum multiplier if they acquired those rings while the
    //vacuum is running.
    if(player.vacuuming){
      // The multiplier applies when the ring is credited, so a ring still in flight when the
      // vacuum ends counts once.
      ringCount *= VacuumManager.selfRef.multiplier;
    }
    currentTotal += ringCount;
    if (currRings > bestSoFar) {
      bestSoFar = currRings;
    }
    // The HUD is told once per ring: a value of 1 with multiplier 2 calls AddRing twice.
    for( int i = 0; i < ringCount; i++){
      currRings++;
      gameHud.AddRing();
    }
  }


  void OnTriggerEnter(Collider collision){
    if(collision.gameObject.collider.CompareTag("Ring")){
      Ring ring = collision.GetComponent<Ring>();
      // While vacuuming, VacuumCollector hands rings to the HUD list instead of this trigger.
      if(!player.vacuuming && !collectingToHud.Contains(ring)){
        if(ring.myCollider.enabled){
          // The collider is checked first, so a ring starts only one timeout; after 0.15 s its
          // flight ends and it is credited.
          StartCoroutine(RingTimeout(ring));
          ring.myCollider.enabled = false;
        }
        if(collecting.Contains(ring)){
          collecting.Remove(ring);
        }
        if(!collectingToHud.Contains(ring)){
          collectingToHud.Add(ring);
          if(Time.time - sinceLastRing > 0.5f){
            pitch = 1;
            sinceLastRing = Time.time;
          }
          else{
            if(pitch < 1.3f){
              pitch += 0.01f;
            }
            sinceLastRing = Time.time;
          }
          soundManager.PlayRingSound(pitch);
        }
      }
    }
  }
  
  /// <summary>
  /// Credits at once every ring of the group that is still flying, taking it out of both lists so
  /// Update never touches it again.
  /// </summary>
  public void EarlyAbortRingGroupCollect(RingGroup ringGroup)
  {
    foreach (Ring ring in ringGroup.rings)
    {
      if (collecting.Contains(ring) || collectingToHud.Contains(ring))
        {
          collecting.Remove(ring);
          collectingToHud.Remove(ring);
          FinalRingCollection(ring);
       }
    }
  }
  
  private void FinalRingCollection(Ring aRing)
  {
    AddRings(aRing._value);
    // Clearing the flags and hiding the renderer let the ring be reused without being credited
    // twice.
    aRing.collected = false;
    aRing.movedToHud = false;
    aRing.myRenderer.enabled = false;
  }
  
  bool Equals(Color arg1, Color arg2){
    if (arg1.g == arg2.g && arg1.b == arg2.b && arg1.a == arg2.a)
      return true;
    return false;
  }

  public IEnumerator RingTimeout(Ring ring){
    yield return new WaitForSeconds(0.15f); 

    if(!ring.movedToHud){
      ring.movedToHud = true;
    }
    // remove from sparkling list if they haven't triggered yet
    GemParticleManager gemManager = GemParticleManager.instance;
    if (gemManager)
    {
      gemManager.gemsToSparkle.Remove(ring.transform);
    }
  }
}
