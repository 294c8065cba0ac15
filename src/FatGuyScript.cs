/*
 * Drives a pooled bystander prop that idles and then plays a startled clip, with a voice bark,
 * when the running player comes within 7 units on the ground plane. On leaving the pool, the prop
 * asks FatGuyManager whether to appear at all, and Enable switches its renderers, colliders and
 * idle animation together. Update starts no new clip while one is playing or the player is dying,
 * and falls back to the idle clip once a clip ends. A prop with oneAnimationOnly only loops its
 * default clip and appears only on tiles whose exit faces west.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FatGuyScript : CommonBehaviour, TileStateController
{
    public enum FatGuyType
    {
        Backyard,
        Rooftop,
        Manhole,
        Truck,
        Alley,
    }

    public FatGuyType myType;

    public bool isActive;
    bool reset;
    float soundTimer;

    public Animation myAnimation;
    public Renderer[] myRenderers;
    public Renderer specialTree; //do not disable
    public Transform leftLegJoint;
    public Transform rightLegJoint;
    public Collider myCollider;
    public Collider manholeCollider;

    public bool oneAnimationOnly;

    void Awake()
    {
        myAnimation = GetComponent<Animation>();
        myRenderers = GetComponentsInChildren<Renderer>();
        StartCoroutine(ResetAnimation());
    }

    static string[] BARK_SOUNDS = new string[] {
                                "Sounds/VO/Environment/FatGuy/SndVO_MaleBark_FatGuy1",
                                "Sounds/VO/Environment/FatGuy/SndVO_MaleBark_FatGuy2",
                                "Sounds/VO/Environment/FatGuy/SndVO_MaleBark_FatGuy3",
                                "Sounds/VO/Environment/FatGuy/SndVO_MaleBark_FatGuy4",
                                "Sounds/VO/Environment/FatGuy/SndVO_MaleBark_FatGuy5",
                                "Sounds/VO/Environment/FatGuy/SndVO_MaleBark_FatGuy6"
                                }; 
    
    void Update()
    {
      PlayerController player = Singleton<PlayerController>.GetInstance;

      // A prop without myCollider keeps updating even when inactive.
      if ((!isActive && myCollider != null) || myAnimation.isPlaying || 
        player.isPlayingDeath || player.dead || player.dying)
            return;

      PrintDebug(" Update() startGame:" + GameHud.GetInstance.startGame + " reset:" + reset + " playing:" + myAnimation.isPlaying + " myType:" + myType);
        if (PlayerDistanceCheck(player) && GameHud.GetInstance.startGame)
        {
            if (myType == FatGuyType.Rooftop || myType == FatGuyType.Manhole)
            {
                StartCoroutine(PlayAnimation("roofStartled"));
            }
            else
            {
                StartCoroutine(PlayAnimation("startled"));
            }
        }
        else if (!reset && !myAnimation.isPlaying)
        {
            StartCoroutine(ResetAnimation());
        }
    }

    void LateUpdate()
    {
        if (myType == FatGuyType.Manhole)
        {
            // Runs after animation each frame, so the manhole pose keeps the legs scaled to zero.
            rightLegJoint.localScale = leftLegJoint.localScale = Vector3.zero;
        }
    }

    bool PlayerDistanceCheck(PlayerController player)
    {
        if (oneAnimationOnly)
            return false;

        // Distance ignores height, so a rooftop prop startles when the player passes within 7
        // units beneath it.
        if (Vector2.Distance(new Vector2(player.transform.position.x, player.transform.position.z), new Vector2(transform.position.x, transform.position.z)) < 7.0f)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    IEnumerator PlayAnimation(string clip)
    {
        if (!isActive)
        {
            yield break;
        }
        if (audio)
        {
            if (Time.time > soundTimer)
            {
              SoundManager.GetInstance.PlaySoundFromResources(BARK_SOUNDS[UnityEngine.Random.Range(0,BARK_SOUNDS.Length)], SoundManager.SoundType.Environment, 1f, 1f, 0f);
            }
            // The cooldown is pushed back even when no bark plays, so repeated startles stay
            // silent until 2 s pass with none.
            soundTimer = Time.time + 2.0f;
        }

        reset = false;
        myAnimation.CrossFade(clip);
        yield return new WaitForSeconds(myAnimation[clip].length);
    }

    public IEnumerator ResetAnimation()
    {
      PrintDebug("ResetAnimation()");
      if (specialTree) specialTree.enabled = true;

        if (myAnimation == null)
        {
            yield break;
        }
        else if (oneAnimationOnly)
        {
            myAnimation.Play();
        }
        else if (myType == FatGuyType.Rooftop || myType == FatGuyType.Manhole)
        {
            myAnimation.Play("roofTopIdle");
        }
        else
        {
            myAnimation.Play("idle");
        }

        reset = true;
    }

    public void Enable(bool turnOn)
    {
      if (myCollider != null)
      {
        myCollider.enabled = turnOn;
        // The manhole collider is the opposite of the main one, so it stays on while the prop is
        // hidden.
        if (manholeCollider != null)
          manholeCollider.enabled = !turnOn;
      }

      isActive = turnOn;
      if (myRenderers == null)
        myRenderers = GetComponentsInChildren<Renderer>();
      foreach (var renderer in myRenderers)
        renderer.enabled = turnOn;

      if (turnOn)
      {
        StartCoroutine(ResetAnimation());
      }
    }

    public void OnPoolReturn()
    {
        Enable(false);
    }

    public void OnPoolRemoval()
    {
        if (oneAnimationOnly)
        {
            Tile tile = null;
            // Walks up the parents to the nearest Tile; with no Tile found, the prop goes straight
            // on to the manager check.
            for (Transform t = transform; null == tile && null != t; t = t.parent)
            {
                tile = t.GetComponent<Tile>();
            }

            if (null != tile && tile.exitLocalOrientation != Orientation.WEST)
            {
                return;
            }
        }

        // Each pool removal asks the manager, so most removals leave the prop hidden and inactive.
        if (FatGuyManager.GetInstance.IsNowAGoodTimeForAFatGuy())
        {
            Enable(true);
        }

        return;
    }
}
