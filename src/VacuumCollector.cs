/*
 * Registers its own transform as RingCollect's suction point in Start and passes rings that reach
 * it on to the HUD flight.
 */
using UnityEngine;

public class VacuumCollector : MonoBehaviour {
  RingCollect ringCollector;
  // Use this for initialization
  void Start () {
    ringCollector = RingCollect.GetInstance; 
    ringCollector.SetSuctionPoint(transform);
  }
  
  /// <summary>
  /// Rings reaching the suction point switch from the suction list to the HUD list, and a 0.15 s
  /// timeout running on this object then marks them arrived.
  /// </summary>
  void OnTriggerEnter(Collider collision){
    if (collision.gameObject.collider.CompareTag("Ring")){
      Ring ring = collision.gameObject.GetComponent<Ring>();
      StartCoroutine(ringCollector.RingTimeout(ring));
      if(ringCollector.collecting.Contains(ring)){
        ringCollector.collecting.Remove(ring);
      }
      if(!ringCollector.collectingToHud.Contains(ring)){
        ringCollector.collectingToHud.Add(ring);
      }
    }
  }
}
