/*
 * A pickup or mount as it lies on the road and as it rides with the runner. AddToScene puts it on a
 * tile (the tile's currentPowerUp) on the ground between the entrance and the middle, facing the
 * way the runner comes; RemoveFromScene takes it off again and parks it out of view, with its
 * colliders off so it cannot be hit twice. Activate1 puts accessory 1 (or, without one, the pickup
 * itself) on the given bone; DetachFromStreaker leaves it where the runner died and DeActivate
 * parks it again. isBeingUsed is true from AddToScene or Activate1 until the pickup is free to be
 * drawn again.
 */
using UnityEngine;

public class PowerupControl : MonoBehaviour
{
	public PowerupManager.PowerupType powerupType;
	public InventoryManager.UpgradeableType upgradeType;
	public bool isMount;
	// Prefix of the mount's slide clips, e.g. "pogo" gives pogoSlideEnter.
	public string animationPrefix;

	public PowerUpAccessory powerUpAccessory1;
	public PowerUpAccessory powerUpAccessory2;
	[HideInInspector]
	public PowerUpAccessory powerUpAccessory1Instance;
	[HideInInspector]
	public PowerUpAccessory powerUpAccessory2Instance;

	public ParticleSystem particleOnActivate;
	public ParticleSystem particleOnFollow;
	public Vector3 activatedParticleOffset;
	public Vector3 followParticleOffset;
	public bool particlesFollowJump;

	[HideInInspector]
	public bool isBeingUsed;

	Tile myTile;

	public void AddToScene(Tile tile, Orientation entrance)
	{
		if (myTile != null && myTile != tile && myTile.currentPowerUp == this)
		{
			myTile.currentPowerUp = null;
		}
		myTile = tile;
		tile.currentPowerUp = this;
		isBeingUsed = true;

		transform.parent = tile.transform;
		transform.localRotation = Quaternion.AngleAxis(entrance.Opposite().ToDegrees(), Vector3.up);
		// The runner stands 1.5 below the floor value; half a radius in from the entrance.
		transform.localPosition = new Vector3(0, tile.floor - 1.5f, 0) + entrance.AsUnitVector() * (tile.radius * 0.5f);
		Renderers(true);
		Colliders(true);
	}

	public void RemoveFromScene(Tile tile)
	{
		if (tile != null && tile.currentPowerUp == this)
		{
			tile.currentPowerUp = null;
		}
		if (myTile != null && myTile.currentPowerUp == this)
		{
			myTile.currentPowerUp = null;
		}
		myTile = null;
		isBeingUsed = false;
		Renderers(false);
		Colliders(false);
		EnableParticlesOnBillboard(false);
		Park(transform, PowerupManager.instance != null ? PowerupManager.instance.transform : null);
	}

	public void Activate1(Transform parent)
	{
		isBeingUsed = true;
		Transform rider = transform;
		if (powerUpAccessory1Instance != null)
		{
			rider = powerUpAccessory1Instance.transform;
			if (powerUpAccessory1Instance.myRenderer != null)
			{
				powerUpAccessory1Instance.myRenderer.enabled = true;
			}
		}
		else
		{
			Colliders(false);
			Renderers(true);
		}
		rider.parent = parent;
		rider.localPosition = Vector3.zero;
		rider.localRotation = Quaternion.identity;
	}

	public void DeActivate()
	{
		isBeingUsed = false;
		if (powerUpAccessory1Instance != null)
		{
			Park(powerUpAccessory1Instance.transform, TilePool.GetInstance != null ? TilePool.GetInstance.transform : null);
		}
		else if (myTile == null)
		{
			Renderers(false);
			Park(transform, PowerupManager.instance != null ? PowerupManager.instance.transform : null);
		}
	}

	// Leaves the ridden model in the world where the runner's body is, so it stays behind.
	public void DetachFromStreaker(Transform streaker)
	{
		Transform rider = powerUpAccessory1Instance != null ? powerUpAccessory1Instance.transform : transform;
		for (Transform t = rider.parent; t != null; t = t.parent)
		{
			if (t == streaker)
			{
				rider.parent = null;
				return;
			}
		}
	}

	public void Renderers(bool enable)
	{
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
		{
			r.enabled = enable;
		}
	}

	void Colliders(bool enable)
	{
		foreach (Collider c in GetComponentsInChildren<Collider>())
		{
			c.enabled = enable;
		}
	}

	// The sparkles of the floating pickup: every particle system under it except the two effects.
	public void EnableParticlesOnBillboard(bool enable)
	{
		foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
		{
			if (p == particleOnActivate || p == particleOnFollow)
			{
				continue;
			}
			if (enable)
			{
				p.Play();
			}
			else
			{
				p.Stop();
			}
		}
	}

	// PowerupModel reports the first time the pickup comes into view: it starts sparkling then.
	public void BecameVisible()
	{
		if (myTile != null)
		{
			EnableParticlesOnBillboard(true);
		}
	}

	// Plays a clip on the ridden model (accessory 1, else the pickup) when it has that clip.
	public void PlayAnimation(string animationName)
	{
		Animation anim = null;
		if (powerUpAccessory1Instance != null && powerUpAccessory1Instance.animatableObj != null)
		{
			anim = powerUpAccessory1Instance.animatableObj.GetComponent<Animation>();
		}
		if (anim == null)
		{
			anim = GetComponentInChildren<Animation>();
		}
		if (anim != null && anim[animationName] != null)
		{
			anim.CrossFade(animationName);
		}
	}

	void Park(Transform t, Transform parent)
	{
		t.parent = parent;
		t.position = TilePool.GetInstance != null ? TilePool.GetInstance.transform.position : Vector3.zero;
		t.localRotation = Quaternion.identity;
	}
}
