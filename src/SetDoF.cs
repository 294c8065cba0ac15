/*
 * Switches between the depth-of-field camera with its post-effect components and a plain camera,
 * keeping exactly one camera enabled.
 */
using UnityEngine;

public class SetDoF : MonoBehaviour
{
	public IOSPostEffects PostEffect;
	public IOSPostEffectsFinalBlit PostEffect_Bilt;
	public Camera PostEffect_Camera;

	public Camera NoDof_Camera;

	public bool dofActive;

	void Awake()
	{
        SetDof(dofActive);
        bool isShitty = UtilScript.isShittyDevice();
        // This call runs last, so its result is the state kept after Awake: weak devices never get
        // the costly depth of field, others keep the configured setting.
        SetDof(dofActive && !isShitty);
	}

	private void SetDof( bool state ) {
		PostEffect.enabled = state;
		PostEffect_Bilt.enabled = state;
		PostEffect_Camera.enabled = state;
		NoDof_Camera.enabled = !state;
	}
}
