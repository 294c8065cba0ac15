/*
 * Marks a ring as arrived when it enters this trigger, so RingCollect credits it on its next
 * Update, and drops it from the gem sparkle list.
 */
using UnityEngine;

public class RingCollector : MonoBehaviour {

  // Use this for initialization
  void Start () {
  
  }

  void OnTriggerEnter(Collider collision){
    if (collision.gameObject.collider.CompareTag("Ring")){
      Ring ring = collision.gameObject.GetComponent<Ring>();
      if(!ring.movedToHud){
        collision.gameObject.GetComponent<Ring>().movedToHud = true;
      }
      // remove from sparkling list if they haven't triggered yet
      GemParticleManager gemManager = GemParticleManager.instance;
      if (gemManager)
      {
        gemManager.gemsToSparkle.Remove(ring.transform);
      }
    }
  }
}
