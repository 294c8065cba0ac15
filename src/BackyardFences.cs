/*
 * Pool hooks for a fence piece: normally its trigger is on while in use and off in the pool, and
 * touching the player switches the trigger off and runs the base class's removal handling. With
 * forceDisable set, removal deactivates all children instead, and the return reactivates them and
 * clears the flag.
 */
using UnityEngine;

public class BackyardFences : PhysicsObjects {

  public bool forceDisable;

  void OnPoolReturn()
  {
    if (forceDisable)
    {
      for (int i = 0; i < transform.GetChildCount(); i++)
        transform.GetChild(i).gameObject.active = true;
      forceDisable = false;
    }
    else
    {
      base.OnPoolReturn();
      collider.enabled = false;
    }
  }

  public void OnTriggerEnter(Collider other)
  {
    if (!other.CompareTag("Player"))
      return;

    // Turning the collider off first makes the player trigger fire once per use.
    collider.enabled = false;
    base.OnPoolRemoval();
  }

  void OnPoolRemoval()
  {
    if (forceDisable)
    {
      for (int i = 0; i < transform.GetChildCount(); i++)
        transform.GetChild(i).gameObject.active = false;
    }
    else
    {
      collider.enabled = true;
    }
  }
}
