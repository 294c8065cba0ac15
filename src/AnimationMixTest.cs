/*
 * Plays a run animation. Once game time passes five seconds, it blends in a stumble limited to the
 * spine while the run is limited to the hips. After the stumble's length, it also lets the run
 * drive the master joint.
 */
using UnityEngine;
using System.Collections;

public class AnimationMixTest : MonoBehaviour {
    public Transform hipJoint;
    public Transform spineJoint;
    public Transform masterJoint;
    bool mixed = false;
	
	// Use this for initialization
	void Start () {
	   animation.Play("tricycleRun");
	}
	
	// Update is called once per frame
	void Update () {
	    if (!mixed && Time.time > 5){
            StartCoroutine("PlayBlended");
        }
	}

    IEnumerator PlayBlended(){
        // Set first so that Update, which checks the flag every frame, starts this coroutine only
        // once.
        mixed = true;
        animation["beehiveStumble"].AddMixingTransform(spineJoint);
        animation["tricycleRun"].AddMixingTransform(hipJoint);
        animation.Blend("beehiveStumble");
        yield return new WaitForSeconds(animation["beehiveStumble"].length);
        animation["tricycleRun"].AddMixingTransform(masterJoint);
    }
}
