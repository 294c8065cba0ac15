/*
 * The arm that carries the game camera during a run. The intro parents the camera to it and calls
 * SetInitialCameraPos, which keeps the camera's place on the arm; from then on the arm stands on
 * the runner (x and z at once, height easing to the floor he runs on, so jumps do not bob the
 * view) and Turn swings it 90 degrees with him (turning is true meanwhile). ScreenShake jolts the
 * camera for a moment; a big one (a death) also drops it low behind the runner (dropCamera, which
 * hides the chaser) until ResetCamera. SetCameraPositionRotation takes the camera off the arm back
 * to the main-menu view it had when the scene started, and SetMainMenuOffsets puts the arm back to
 * its own starting pose.
 */
using UnityEngine;

public class CameraArm : MonoBehaviour
{
	public static CameraArm instance;

	public Transform cameraTransform;
	public float turnSpeed = 360f;
	public float followSpeed = 5f;
	public float shakeAmount = 0.15f;
	public float dropHeight = 1.5f;

	[HideInInspector]
	public bool turning;
	[HideInInspector]
	public bool dropCamera;

	Vector3 menuPosition;
	Quaternion menuRotation;
	Vector3 armPosition;
	Vector3 camOffset;
	Quaternion camRotation;
	bool following;
	float yaw;
	float targetYaw;
	float shakeEnd;
	float shakeScale;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		Transform cam = Cam();
		if (cam != null)
		{
			menuPosition = cam.position;
			menuRotation = cam.rotation;
		}
		armPosition = transform.position;
	}

	Transform Cam()
	{
		if (cameraTransform == null && GameHud.GetInstance != null && GameHud.GetInstance.GameCamera != null)
		{
			cameraTransform = GameHud.GetInstance.GameCamera.transform;
		}
		if (cameraTransform == null && Camera.main != null)
		{
			cameraTransform = Camera.main.transform;
		}
		return cameraTransform;
	}

	// Right is 1, left -1: the run direction then turns by 90 degrees the same way.
	public void Turn(float dir)
	{
		if (!turning)
		{
			yaw = transform.rotation.eulerAngles.y;
			targetYaw = Mathf.Round(yaw / 90f) * 90f;
		}
		targetYaw += 90f * dir;
		turning = true;
	}

	public void ScreenShake(bool big)
	{
		shakeEnd = Time.time + (big ? 0.6f : 0.3f);
		shakeScale = big ? 2f : 1f;
		if (big)
		{
			dropCamera = true;
		}
	}

	public void StopShaking()
	{
		shakeEnd = 0;
	}

	// Back to the plain run view: no shake, drop or turn; the arm faces the way the runner runs.
	public void ResetCamera()
	{
		StopShaking();
		dropCamera = false;
		turning = false;
		PlayerController player = PlayerController.GetInstance;
		if (following && player != null && player.moveDirection != Vector3.zero)
		{
			transform.rotation = Quaternion.LookRotation(player.moveDirection);
		}
		PlaceCamera(Vector3.zero);
	}

	public void SetCameraPositionRotation()
	{
		following = false;
		turning = false;
		StopShaking();
		Transform cam = Cam();
		if (cam != null)
		{
			cam.parent = null;
			cam.position = menuPosition;
			cam.rotation = menuRotation;
		}
	}

	public void SetMainMenuOffsets()
	{
		following = false;
		turning = false;
		dropCamera = false;
		transform.position = armPosition;
		transform.rotation = Quaternion.identity;
	}

	public void SetInitialCameraPos()
	{
		Transform cam = Cam();
		if (cam != null && cam.parent == transform)
		{
			camOffset = cam.localPosition;
			camRotation = cam.localRotation;
		}
		armPosition = new Vector3(armPosition.x, transform.position.y, armPosition.z);
		turning = false;
		dropCamera = false;
		following = true;
	}

	void PlaceCamera(Vector3 shake)
	{
		Transform cam = Cam();
		if (!following || cam == null || cam.parent != transform)
		{
			return;
		}
		cam.localPosition = camOffset + shake + (dropCamera ? Vector3.down * dropHeight : Vector3.zero);
		cam.localRotation = camRotation;
	}

	void LateUpdate()
	{
		PlayerController player = PlayerController.GetInstance;
		if (!following || player == null)
		{
			return;
		}
		if (turning)
		{
			yaw = Mathf.MoveTowards(yaw, targetYaw, turnSpeed * Time.deltaTime);
			transform.rotation = Quaternion.Euler(0, yaw, 0);
			turning = yaw != targetYaw;
		}
		Vector3 p = player.transform.position;
		float y = Mathf.Lerp(transform.position.y, armPosition.y + player.floor, Mathf.Clamp(followSpeed * Time.deltaTime, 0f, 1f));
		transform.position = new Vector3(p.x, y, p.z);

		Vector3 shake = Vector3.zero;
		if (Time.time < shakeEnd)
		{
			float a = shakeAmount * shakeScale;
			shake = new Vector3(Random.Range(-a, a), Random.Range(-a, a), 0);
		}
		PlaceCamera(shake);
	}
}
