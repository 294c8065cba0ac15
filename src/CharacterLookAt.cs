/*
 * Turns the prop to face the player while it is out of the pool and the game has started, but only
 * when the player is more than 20 units away on the ground (x-z) plane, so it stops turning up
 * close.
 */
using UnityEngine;

public class CharacterLookAt : MonoBehaviour, TileStateController
{
  bool isActive;

  public void OnPoolRemoval()
  {
    isActive = true;
  }

  public void OnPoolReturn()
  {
    isActive = false;
  }

  void Update()
  {
    if (isActive)
    {
      Transform player = Singleton<PlayerController>.GetInstance.transform;
    
      if (Vector2.Distance(new Vector2(player.position.x, player.position.z), new Vector2(transform.position.x, transform.position.z)) > 20.0f && GameHud.GetInstance.startGame)
      {
        transform.LookAt(player);
      }
    }
  }
}
