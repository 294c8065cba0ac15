/*
 * Builds and maintains a chain of pooled track tiles. Assigning nextTile walks to the end of the
 * chain, and each tile then turns its successor to face its exit, parents it, moves it out by both
 * radii and places a trigger seam on the shared edge. The entry orientation picks the exit, and a
 * T tile (more exits than entries) can later be switched to its other arm with FlipTExit. Ring
 * groups are re-placed whenever the exit changes, and the pool callbacks toggle scenery, turn
 * zones, power-ups and the layer between 12 and 11.
 */
using System.Collections.Generic;
using UnityEngine;

public class Tile : CommonBehaviour, TileStateController {
    public TileSet myTileSet;
    public TileType myType;
    public TileType currentType;
    public BackYardTileFormat myBackYardFormat;
    public float radius = 5f;
    public bool jump = false;
    public bool slide = false;
    public bool stumble = false;
    public bool pit = false; 
    public bool trench = false;   // Trench (not a good pit)
    public bool obstacle = false;
    public bool turn = false;
    public bool middlePit = false;
    public bool startPit = false;
	public bool forbidPowerUp = false;
	public bool forbidAccessory = false;
    public bool playerAlreadyTurned = false; //used to determine if the player already took the turn.
    /// <summary>
    /// Kept by turn tiles but reset to 0 on pool return for all other tiles; while positive,
    /// IsOnLeft always returns false.
    /// </summary>
    public int tCounter = 0;
    public Collider slideCollider = null;
    public RingGroup.RingLayout ringLayout;
    public TurnOrLaneOrientation ringLane = TurnOrLaneOrientation.BACK_OR_NONE;
    public int numberToAddToPool = 4;
    public Transform blockingObject = null;
    public Transform directionReference = null;
    public bool permanentBlockingObject = false;  // ( Not reset when pooled )
    [HideInInspector]
    public List<Material> blockingMaterials;
    [HideInInspector]
    public PowerupControl currentPowerUp = null;
    public List<Renderer> sceneryObjects;
    public TileAccessory accessory;
    [HideInInspector]
    public bool pitStartWithEnd = false;
    
        
    private TruckAds myTruckAds = null;
    private TileTurnZone turnZone = null;

    [HideInInspector]
    public Orientation globalOrientation;
    private Orientation enterLocalOrientation;
    public Orientation[] enterPoints;
    public Orientation[] exitPoints;
    public Orientation exitLocalOrientation;
    /// <summary>
    /// Roof tiles use roofFloor and every other set uses roadYardFloor; ring groups and the turn
    /// zone are placed at this height.
    /// </summary>
    public float floor {
        get {
            return myTileSet == TileSet.Roof ? GameValues.roofFloor : GameValues.roadYardFloor;
        }
    }
    private TileSeam seam = null;
    [SerializeField]
    private Tile theNextTile = null;
    /// <summary>
    /// A null value clears only this tile's direct link. If a successor already exists, the value
    /// is passed down the chain, so A-&gt;B with A.nextTile = C ends up as B.nextTile = C, and only
    /// the last tile stores and positions it.
    /// </summary>
    public Tile nextTile {
        get {
            return theNextTile;
        }
        set {
            if (null == value) {
                theNextTile = null;
                return;
            }
            if (null != theNextTile) {
                theNextTile.nextTile = value;
                return;
            }
            PrintDebug("setting next tile to " + value);
            theNextTile = value;
            PositionNextTile();
        }
    }
    /// <summary>
    /// When the enter and exit arrays have the same length, the exit at the index of the matching
    /// entry is used. Otherwise (T tiles, or no match) the first exit that differs from the entry
    /// is used, and if none differs the exit stays unchanged.
    /// </summary>
    public void SetEnterOrientation(Orientation newEnterOrientation) {
        enterLocalOrientation = newEnterOrientation;
        if (enterPoints.Length == exitPoints.Length) {
            for (int index = 0; index < enterPoints.Length; index++) {
                if (enterPoints[index] == newEnterOrientation) {
                    SetExitOrientation(exitPoints[index]);
                    return;
                }
            }
        }
        for (int index = 0; index < exitPoints.Length; index++) {
            if (exitPoints[index] != newEnterOrientation) {
                SetExitOrientation(exitPoints[index]);
                return;
            }
        }
    }
    public void FlipTExit(TurnOrLaneOrientation newExitOrientation) {
        // If this is not a T, this function does nothing
        if (enterPoints.Length == exitPoints.Length) {
            return;
        }

        PrintDebug("FlipTExit( " + newExitOrientation + " ) current is " + ExitIsOriented());
        // T is already set the right way
        if ( newExitOrientation == ExitIsOriented() ) {
            return;
        }
        // Find the exit point that is not the entrance or the new exit
        for ( int index = 0; index < exitPoints.Length; index++ ) {
             
            // On a T the exit that is neither the entrance nor the current exit is the other arm.
            if ( exitPoints[index] != enterLocalOrientation && exitPoints[index] != exitLocalOrientation ) {
                // Runs before SetExitOrientation, which then resets the direct successor's
                // orientation to NORTH and respins it, so only tiles further down keep the
                // reversed value.
                FlipTExitChildNotify();
                SetExitOrientation( exitPoints[index] );
                return;
            }
        }
    }

    /// <summary>
    /// Recurses through every tile after this one and reverses each global orientation.
    /// </summary>
    private void FlipTExitChildNotify() {
        if (null != theNextTile) {
            theNextTile.globalOrientation = theNextTile.globalOrientation.Opposite();
            theNextTile.FlipTExitChildNotify();
        }
    }


    /// <summary>
    /// Both the successor's placement and the ring group depend on the exit, so both are refreshed
    /// here.
    /// </summary>
    public void SetExitOrientation(Orientation newExitOrientation) {
        exitLocalOrientation = newExitOrientation;
        PositionNextTile();
        SetRingGroup( ringLane, ringGroup);
    }

    /// <summary>
    /// The exit-minus-entry difference is cast to a turn direction; FlipTExit compares it with the
    /// requested side.
    /// </summary>
    public TurnOrLaneOrientation ExitIsOriented() {
        return (TurnOrLaneOrientation) exitLocalOrientation.Difference(enterLocalOrientation);
    }

    public RingGroup ringGroup;
    /// <summary>
    /// A null group is only stored. BACK_OR_NONE switches the group off, FORWARD keeps it centred
    /// 0.3 above the floor, and other lanes shift it sideways along the exit turned by ringLane, by
    /// 0.7 on roofs or 1.5 otherwise. The set is taken from TileGenerator's current tile set, not
    /// from myTileSet.
    /// </summary>
    public void SetRingGroup( TurnOrLaneOrientation ringLane, RingGroup ringGroup ) {
        this.ringLane = ringLane;
        this.ringGroup = ringGroup;
        if ( null == ringGroup ) {
            return;
        }
        Vector3 pos = new Vector3( 0, floor + 0.3f, 0 );
        if ( TurnOrLaneOrientation.BACK_OR_NONE == ringLane ) {
            ringGroup.Off();
            return;
        } else if ( TurnOrLaneOrientation.FORWARD == ringLane ) {
            pos = pos;
        } else {
            float laneOffset = Singleton<TileGenerator>.GetInstance.currentTileSet == TileSet.Roof ? .70f : 1.5f;
            pos = exitLocalOrientation.ThenTurn(ringLane).AsUnitVector() * laneOffset + pos;
        }
        
        Transform ringTransform = ringGroup.transform;
        // The exit is converted to a world direction using this tile's global orientation, so the
        // rings face along the way out.
        ringTransform.rotation = Quaternion.AngleAxis(exitLocalOrientation.ToGlobalGiven( globalOrientation ).ToDegrees(), Vector3.up);
        // Parenting comes before localPosition so the offset is measured from this tile's centre.
        ringTransform.parent = transform;
        ringTransform.localPosition = pos;
        ringGroup.On();
    }

    /// <summary>
    /// Turns this tile until its entry faces opposite the parent's exit. The result is relative to
    /// the current globalOrientation, so the caller resets it first.
    /// </summary>
    private void SpinOrientationTo(Orientation parentExitOrientation) {
        int difference = enterLocalOrientation.Difference(parentExitOrientation.Opposite());
        globalOrientation = globalOrientation.ApplyDifference(difference);
    }
    private void PositionNextTile() {
        if (null == theNextTile) {
            return;
        }
        // Resetting to NORTH keeps repeated calls from adding turns on top of an earlier spin.
        theNextTile.globalOrientation = Orientation.NORTH;
        theNextTile.SpinOrientationTo( exitLocalOrientation.ToGlobalGiven( globalOrientation ) );
        theNextTile.transform.rotation = Quaternion.AngleAxis(theNextTile.globalOrientation.ToDegrees(), Vector3.up);
        theNextTile.transform.parent = transform;
        // Default radii of 5 and 5 put the centres 9.999 apart, so the two edges overlap by 0.001.
        theNextTile.transform.localPosition = (radius + nextTile.radius - 0.001f) * exitLocalOrientation.AsUnitVector();
        // The seam is created once and reused whenever the successor is re-placed.
        if (null == seam) {
            GenerateSeam();
        }
        seam.transform.localRotation = Quaternion.AngleAxis(exitLocalOrientation.ToDegrees(), Vector3.up);
        // Places the seam on the exit edge, one radius from the centre.
        seam.transform.localPosition = exitLocalOrientation.AsUnitVector() * radius;

        seam.gameObject.SetActiveRecursively(true);
    }
    /// <summary>
    /// Adds a kinematic trigger that is 10 wide, 10 high and 1 deep and raised 5 so it sits on the
    /// ground. This lets it detect overlaps without being pushed by physics.
    /// </summary>
    private void GenerateSeam() {
        GameObject mySeam = new GameObject("Seam");
        mySeam.transform.parent = transform;
        Rigidbody mySeamRigidbody = mySeam.AddComponent<Rigidbody>();
        mySeamRigidbody.isKinematic = true;
        mySeamRigidbody.useGravity = false;
        BoxCollider mySeamCollider = mySeam.AddComponent<BoxCollider>();
        mySeamCollider.isTrigger = true;
        mySeamCollider.center = new Vector3(0, 5, 0);
        mySeamCollider.size = new Vector3(10, 10, 1);
        seam = mySeam.AddComponent<TileSeam>();
    }
    /// <summary>
    /// Adds a 4.2 by 4.2 trigger column at floor height, shifted 0.25 along the opposite of the
    /// entry orientation. It is only made for turn tiles and is destroyed when the tile returns to
    /// the pool.
    /// </summary>
    private void GenerateTurnZone() {
        GameObject myTurnZone = new GameObject("TurnZone");
        myTurnZone.transform.parent = transform;
        Rigidbody myTurnZoneRigidbody = myTurnZone.AddComponent<Rigidbody>();
        myTurnZoneRigidbody.isKinematic = true;
        myTurnZoneRigidbody.useGravity = false;
        BoxCollider myTurnZoneCollider = myTurnZone.AddComponent<BoxCollider>();
        myTurnZoneCollider.isTrigger = true;
        turnZone = myTurnZone.AddComponent<TileTurnZone>();
        myTurnZoneCollider.center = new Vector3(0, 5, 0);
        myTurnZoneCollider.size = new Vector3(4.2f, 10, 4.2f);
        Vector3 position = new Vector3(0, floor, 0);
        position = position + enterLocalOrientation.Opposite().AsUnitVector() * 0.25f;
        myTurnZone.transform.localPosition = position;
        myTurnZone.transform.localRotation = Quaternion.identity;
    }
    public void OnPoolRemoval() {
        Renderers(true);
        for (int index = 0; index < sceneryObjects.Count; index++) {
            Renderer renderer = sceneryObjects[index];
            if ( null == renderer ) {
                continue;
            }
            // Random.value above 0.85 shows each scenery renderer about 15% of the time, so each
            // reuse of a tile looks different.
            renderer.enabled = Random.value > 0.85f;
        }
        if (turn && null == turnZone) {
            GenerateTurnZone();
        }
        UtilScript.SetLayerRecursively(gameObject, 12);
    }

    /// <summary>
    /// Turn tiles keep tCounter, and only Straight tiles have obstacle cleared. The turn zone is
    /// destroyed so the next OnPoolRemoval builds a fresh one, and any power-up is detached from
    /// this tile.
    /// </summary>
    public void OnPoolReturn() {
        playerAlreadyTurned = false;
        if (!turn) 
        {
            tCounter = 0; 
        }
        if( TileType.Straight == myType ) 
        {
            obstacle = false;
        } 
        
        if (turn && turnZone != null) {
            Destroy(turnZone.gameObject);
            turnZone = null;
        }
        if ( currentPowerUp ) {
            currentPowerUp.RemoveFromScene( this );
        }
        Renderers(false);
        UtilScript.SetLayerRecursively(gameObject, 11);
    }

    /// <summary>
    /// Sets currentType from myType, hides the truck ads and switches shaders on child mesh
    /// renderers. Renderers tagged DoNotFade are skipped entirely, and in the inner loop materials
    /// whose name contains "Ridge" keep their shader.
    /// </summary>
    void Awake() {
        myTruckAds = transform.GetComponent<TruckAds>();
        blockingMaterials = new List<Material>();
        currentType = myType;
        Renderers(false);
        foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>()) {
            if(renderer.tag.Equals("DoNotFade")) 
                continue;
            renderer.material.shader = Shader.Find("Alpha Test - Vertex Lit");
            foreach (Material renderWithMaterial in renderer.materials) {
                if (!renderWithMaterial.name.Contains("Ridge")){
                    renderWithMaterial.shader = Shader.Find("Alpha Test - Vertex Lit");
                }
            }
        }
    }
    /// <summary>
    /// Only the TruckAds component, when present, is affected.
    /// </summary>
    private void Renderers(bool enabled) {
        
        if( myTruckAds != null )
            myTruckAds.HandleTruckAds( enabled );
    }
    /// <summary>
    /// Judges the side from the player's axis-aligned move direction. When moving +z, an object
    /// with a smaller x than the player counts as left. Only exact ±1 components match, and there
    /// is no player or tCounter is positive, the result is false.
    /// </summary>
    bool IsOnLeft( Transform obj ) {
        if ( tCounter > 0 ) {
            return false;
        }
        PlayerController player = Singleton<PlayerController>.GetInstance;
        if ( null == player ) {
            return false;
        }
        if ( 1 == player.moveDirection.z && obj.position.x < player.transform.position.x ) {
            return true;
        } else if ( -1 == player.moveDirection.z && obj.position.x > player.transform.position.x ) {
            return true;
        } else if ( 1 == player.moveDirection.x && obj.position.z > player.transform.position.z ) {
            return true;
        } else if ( -1 == player.moveDirection.x && obj.position.z < player.transform.position.z ) {
            return true;
        }
        return false;
    }
}
