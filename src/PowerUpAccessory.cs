/*
 * The model a power-up or mount puts on the runner (pelican, vacuum, tricycle...). PowerupManager
 * instantiates it beside its PowerupControl; myRenderer is what the managers blink or fade and
 * animatableObj holds the Animation that plays the mount's clips. Both fall back to the first found
 * under this object.
 */
using UnityEngine;

public class PowerUpAccessory : MonoBehaviour
{
	public Renderer myRenderer;
	public GameObject animatableObj;

	void Awake()
	{
		if (myRenderer == null)
		{
			myRenderer = GetComponentInChildren<Renderer>();
		}
		if (animatableObj == null)
		{
			Animation anim = GetComponentInChildren<Animation>();
			if (anim != null)
			{
				animatableObj = anim.gameObject;
			}
		}
	}
}
