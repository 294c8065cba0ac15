/*
 * Sets up the player's mount and the pool of pickup power-ups, and hands out random pickups. A
 * single instance is kept in the static instance field. Start rebuilds everything through
 * InitMountAndPowerups, which destroys the instances in all three lists and then instantiates one
 * copy of each owned or special prefab. InitPowerUps parks those copies out of view and moves the
 * Resurrect, cash and free-spin types into a side bin that GetRandomPowerup never draws from;
 * their getters return the cached references. The mount is handled on its own: InitMount loads it
 * from Resources and UnloadMount tears it down, accessories included.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PowerupManager : MonoBehaviour 
{
	public enum PowerupType
	{
		Invulnerable=0,
		Shadow,
		Vacuum,
		Rings,
		Tricycle,
		Pogo,
		Skateboard,
		Mower,
		None,
		Resurrect,
		WadOCash,
		BucketOCash,
		FreeSpin
	};

	/// <summary>
	/// The one live mount instance. InitMount reuses it when the requested mount type matches and
	/// replaces it otherwise.
	/// </summary>
	PowerupControl currentMount;
	PowerupControl resurrectPwrUp;
	PowerupControl wadOCashPwrUp;
	PowerupControl bucketOCashPwrUp;
	PowerupControl freeSpinPwrUp;

	//holds the prefabs
	public List<GameObject> powerupPrefabs = new List<GameObject>();

	//holds the instances
	List<PowerupControl> powerupInstances = new List<PowerupControl>();
	/// <summary>
	/// Drawn pickups move here from powerupInstances, the draw pool. They go back into the pool in
	/// one batch once the pool runs empty, so every pickup is drawn once before any repeats.
	/// </summary>
	List<PowerupControl> powerupInstancesUsed = new List<PowerupControl>();
	/// <summary>
	/// Instances kept out of random draws: Resurrect, BucketOCash, WadOCash and FreeSpin. They are
	/// still destroyed on re-init.
	/// </summary>
	List<PowerupControl> powerupOtherBin = new List<PowerupControl>();
	
	public static PowerupManager instance;
	
	private struct WeightedPwrUpProbability{
		public PowerupControl pwrUp{get;set;}
		public float weight{get;set;}
		public float cumulative{get;set;}
	}

	void Awake()
	{
		//there can only be one
		if(instance != null  )
		{
			// A second manager destroys its own GameObject, so the first one stays the static
			// instance.
			Destroy(gameObject);
		}
		else
			instance = this;
	}
	
	// Use this for initialization
	void Start () 
	{
		// The argument has no effect, because InitMountAndPowerups never reads useRandom.
		InitMountAndPowerups(true);
	}

	/// <summary>
	/// Cleans up current mount instances, using the list of prefabs, instantiate each one once (are we using more than one instance?)
	/// </summary>
	public void InitMountAndPowerups(bool useRandom = false)
	{
		// All three lists must be cleared before rebuilding, since every list holds live
		// GameObjects and their accessories.
		ClearPowerupInstances(powerupInstances);
		ClearPowerupInstances(powerupInstancesUsed);
		ClearPowerupInstances(powerupOtherBin);
		
		InitPowerUps(powerupPrefabs, powerupInstances);
	}
	
	/// <summary>
	/// Init the mount their mount dependent on their current game selectedMount.
	/// </summary>
	/// <param name='launchedFromMenu'>
	/// Launched from menu.
	/// </param>
	/// <param name='pickRandom'>
	/// Pick random.
	/// </param>
	public void InitMount(bool launchedFromMenu = false, bool pickRandom = false, MountItem specificMount = null)
	{
		// A specificMount takes priority over pickRandom. With neither, mount stays null and the
		// existing mount, its accessories and its animations are released.
		PlayerController pc = PlayerController.GetInstance;
		
		StoreItem mount = null;
		
		//mount item can be sent in from the MountManager
		if(specificMount != null)
		{
			mount = specificMount;
		}
		else if(pickRandom)
		{
			mount = StoreManager.instance.GetRandomMount();
		}
		
		//only set the mount if it isn't null
		if(mount != null)
		{
			MountItem mt = (MountItem)mount;
			
			//keep the current mount if it exists....
			//when returning to character screen, these two values from mount model manager differ
			//it's ok to change the mount if we go to the MOUNT STORE screen
			if(currentMount != null && currentMount.powerupType == mt.mountType)
			{
				//make it visible agin...
				if(!launchedFromMenu)
				{
					// The same mount type is kept and only moved back into place: z 0 in game, z
					// 12 when launched from the menu.
					currentMount.transform.position = new Vector3(0,-1f,0);
				}
				else
				{
					currentMount.transform.position = new Vector3(0,-1f,12f);
				}
			}
			else
			{
				// The old mount, its accessories and its animations are released first, so a None
				// selection ends with no mount at all.
				UnloadMount();
				
				//using huge assets here for animations (models are not as big probably)
				//this is needed, or the game will crash when the user tries to trade mounts and then go back to the gently
				if(mt.mountType == PowerupManager.PowerupType.None)
				{
					return;
				}
				
				// The mount's animations load first. Unused assets are then freed and a collection
				// forced before the mount prefab is loaded.
				pc.LoadMountAnimations(mt.mountType);
				Resources.UnloadUnusedAssets();
				System.GC.Collect();
				
				// The prefab path is built from the enum name, e.g. PowerupType.Tricycle loads
				// "Mounts/Tricycle".
				PowerupControl mountPrefab = (PowerupControl)Resources.Load("Mounts/"+ mt.mountType, typeof(PowerupControl));
				
				PowerupControl newMount;
				if(!launchedFromMenu)
				{
					newMount = (PowerupControl)Instantiate(mountPrefab, new Vector3(0,-1f,0), Quaternion.identity);
				}
				else
				{
					newMount = (PowerupControl)Instantiate(mountPrefab, new Vector3(0,-1f,12f), Quaternion.identity);
				}
				//this is here for TouchBase.clear....this is so it can clear everything outside of the mount renderer
				newMount.transform.parent = this.transform;
				
				//check if the current mount has an accessory, if so, spawn it (only one accessory (2 colors))
				if(newMount.powerUpAccessory1)
				{
					// The accessory is parented to the TilePool, not to the mount, so destroying
					// the mount leaves it behind. UnloadMount destroys it through
					// powerUpAccessory1Instance.
					GameObject acc1Instance = (GameObject)Instantiate(newMount.powerUpAccessory1.gameObject, TilePool.GetInstance.transform.position, Quaternion.identity);
					PowerUpAccessory cloneAcc1 = acc1Instance.GetComponent<PowerUpAccessory>();
					cloneAcc1.transform.parent = TilePool.GetInstance.transform;
					//set its reference in the mount
					newMount.powerUpAccessory1Instance = cloneAcc1;
				}
				
				currentMount = newMount;
			}
			
			// Runs for both a reused and a freshly spawned mount, so the mount is always rendered
			// after a non-null selection.
			currentMount.Renderers(true);
		}
		else
		//delete mount if nothing is selected (don't need the second if statement)
		if(currentMount)
		{
			UnloadMount();
		}
	}

	/// <summary>
	/// Unloads the current mount entirely.
	/// </summary>
	public void UnloadMount()
	{
		// Accessories live under the TilePool, so each must be destroyed on its own before the
		// mount object.
		if(currentMount != null)
		{
			//destroy accessory instances (two color's)
			if(currentMount.powerUpAccessory1Instance != null)
			{
				Destroy(currentMount.powerUpAccessory1Instance.gameObject);
			}
			
			if(currentMount.powerUpAccessory2Instance != null)
			{
				Destroy(currentMount.powerUpAccessory2Instance.gameObject);						
			}
			
			//destroy the mount
			Destroy(currentMount.gameObject);
		}
		
	

		// Runs even when there is no mount, so mount animations are always released.
		PlayerController.GetInstance.UnoadMountAnimations();

	}
	
	/// <summary>
	/// Builds the pickup instances from the prefab list, one copy per qualifying prefab.
	/// </summary>
	void InitPowerUps(List<GameObject> prefabs, List<PowerupControl> instances)
	{
		bool useRandom = false;
		
		InventoryManager inv = InventoryManager.instance;
		
		foreach(GameObject p in prefabs)
		{
			
			//get the type of powerup
			PowerupType type = p.GetComponent<PowerupControl>().powerupType;
			InventoryManager.UpgradeableType upgradeType = p.GetComponent<PowerupControl>().upgradeType;
			
			//how may powerups are here?
			int count = inv.GetItemCount(upgradeType);
			
			//if there are any powerUps or we are just initing a set value, instantiate it
			//always put away from view
			if( (count > 0 || (type == PowerupType.Resurrect || type == PowerupType.BucketOCash || type ==  PowerupType.WadOCash || type == PowerupType.FreeSpin) && !useRandom ) && !useRandom )
			{
				// A prefab qualifies if the inventory count for its upgrade type is above zero, or
				// if it is one of the four special types. The local useRandom is always false, so
				// the useRandom clauses never reject one. Copies are parked at the TilePool
				// position and parented to this manager.
				GameObject pPowerup = (GameObject)Instantiate(p, TilePool.GetInstance.transform.position, Quaternion.identity);
				
				
				PowerupControl pcontrol = pPowerup.GetComponent<PowerupControl>();
				pcontrol.transform.parent = this.transform;
				
				//check if the current powerup has an accessory, if so, spawn it (only one accessory (2 colors))
				if(pcontrol.powerUpAccessory1)
				{
					// Accessories for both colours are parented to the TilePool, and each is
					// recorded on its power-up so ClearPowerupInstances can destroy it.
					GameObject acc1Instance = (GameObject)Instantiate(pcontrol.powerUpAccessory1.gameObject, TilePool.GetInstance.transform.position, Quaternion.identity);
					PowerUpAccessory cloneAcc1 = acc1Instance.GetComponent<PowerUpAccessory>();
					cloneAcc1.transform.parent = TilePool.GetInstance.transform;
					//set its reference in the powerup
					pcontrol.powerUpAccessory1Instance = cloneAcc1;
				}
				
				if(pcontrol.powerUpAccessory2)
				{
					GameObject acc2Instance = (GameObject)Instantiate(pcontrol.powerUpAccessory2.gameObject, TilePool.GetInstance.transform.position, Quaternion.identity);
					PowerUpAccessory cloneAcc2 = acc2Instance.GetComponent<PowerUpAccessory>();
					cloneAcc2.transform.parent = TilePool.GetInstance.transform;
					//set its reference in the powerup
					pcontrol.powerUpAccessory2Instance = cloneAcc2;
				}
				
				instances.Add(pcontrol);
			}
		}
		
		//move the pelican power up (or any other power up we want)
		for(int i=0;i < powerupInstances.Count;i++)
		{
			// Special types are cached and moved to powerupOtherBin, so GetRandomPowerup cannot
			// return them and GetPelican and the other getters can.
			if(powerupInstances[i].powerupType == PowerupType.Resurrect)
			{
				resurrectPwrUp = powerupInstances[i];
				powerupOtherBin.Add(powerupInstances[i]);
				powerupInstances.Remove(powerupInstances[i]);
			}
		}
		
		//move the bucket of cash power up (or any other power up we want)
		for(int i=0;i < powerupInstances.Count;i++)
		{
			if(powerupInstances[i].powerupType == PowerupType.BucketOCash)
			{
				bucketOCashPwrUp = powerupInstances[i];
				powerupOtherBin.Add(powerupInstances[i]);
				powerupInstances.Remove(powerupInstances[i]);
			}
		}
		
		//move the wad of cash power up (or any other power up we want)
		for(int i=0;i < powerupInstances.Count;i++)
		{
			if(powerupInstances[i].powerupType == PowerupType.WadOCash)
			{
				wadOCashPwrUp = powerupInstances[i];
				powerupOtherBin.Add(powerupInstances[i]);
				powerupInstances.Remove(powerupInstances[i]);
			}
		}
		
		//move the free spin power up (or any other power up we want)
		for(int i=0;i < powerupInstances.Count;i++)
		{
			if(powerupInstances[i].powerupType == PowerupType.FreeSpin)
			{
				freeSpinPwrUp = powerupInstances[i];
				powerupOtherBin.Add(powerupInstances[i]);
				powerupInstances.Remove(powerupInstances[i]);
			}
		}
	}
	
	/// <summary>
	/// Returns a pickup that is not in use and not Resurrect, moving it from the pool to the used
	/// list. It returns null when nothing qualifies.
	/// </summary>
	public PowerupControl GetRandomPowerup()
	{
		//refresh if empty!
		if(powerupInstances.Count == 0)
		{
			// An empty pool is refilled from the used list, which starts a new round of draws.
			powerupInstances.AddRange(powerupInstancesUsed);
			powerupInstancesUsed.Clear();
		}
		
		if(powerupInstances.Count == 0)
		{
			return null;
		} 
		else 
		{
			//get a random index
			int index = Random.Range(0,powerupInstances.Count);
			
			// A random index is tried first. If that pickup is null, in use or Resurrect, a linear
			// scan takes the first one that qualifies.
			PowerupControl pControl = powerupInstances[index];
			
			if(pControl != null && !pControl.isBeingUsed  && pControl.powerupType != PowerupType.Resurrect )
			{
				//pull it out of the main list and throw it to the used list
				powerupInstances.Remove(pControl);
				powerupInstancesUsed.Add(pControl);
				
				return pControl;
			}
			else
			{
				//go through the list until an available powerup is found and pull it out
				foreach(PowerupControl p in powerupInstances)
				{
					if(p != null && !p.isBeingUsed && p.powerupType != PowerupType.Resurrect )
					{		
						// Removing while enumerating is acceptable here because the method returns
						// straight away.
						powerupInstances.Remove(p);
						powerupInstancesUsed.Add(p);
						return p;
					}
				}
			}
		}
		return null;
	}
	
	public PowerupControl GetPelican()
	{
		return resurrectPwrUp;	
	}
	
	public PowerupControl GetWadOfCash()
	{
		return wadOCashPwrUp;	
	}
	
	public PowerupControl GetBucketOfCash()
	{
		return bucketOCashPwrUp;	
	}
	
	public PowerupControl GetFreeSpin()
	{
		return freeSpinPwrUp;	
	}
	
	public PowerupControl GetCurrentMount()
	{
		return currentMount;	
	}
	
	/// <summary>
	/// Only instances flagged isBeingUsed, in the pool or drawn, are touched, and each receives the
	/// negation of enable.
	/// </summary>
	public void ToggleAllParticles(bool enable)
	{
		if(enable == true)
		{
			foreach(PowerupControl pc in powerupInstances.Concat(powerupInstancesUsed))
			{
				if(pc.isBeingUsed)
				{
					pc.EnableParticlesOnBillboard(false);
				}
			}
		}
		else
		{
			foreach(PowerupControl pc in powerupInstances.Concat(powerupInstancesUsed))
			{
				if(pc.isBeingUsed)
				{
					pc.EnableParticlesOnBillboard(true);
				}
			}			
		}
	}
	
	/// <summary>
	/// Destroys each instance together with its TilePool-parented accessories, then empties the
	/// list.
	/// </summary>
	void ClearPowerupInstances( List<PowerupControl> listToClear)
	{
		//remove all of the instances
		foreach(PowerupControl p in listToClear)
		{
			//destroy accessory instances (two color's)
			if(p.powerUpAccessory1Instance != null)
			{
				Destroy(p.powerUpAccessory1Instance.gameObject);
			}
			
			if(p.powerUpAccessory2Instance != null)
			{
				Destroy(p.powerUpAccessory2Instance.gameObject);
			}
			
			Destroy(p.gameObject);
		}
		
		listToClear.Clear();
	}
}
