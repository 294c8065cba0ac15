// Stand-in for NGUI 2's click receivers: UIButton (isEnabled switches the object's collider, as in NGUI),
// UIButtonMessage (sends its functionName to its target on a click), UICheckbox (toggles on a click and tells
// onStateChange and its eventReceiver) and UISlider (tells onValueChange and its eventReceiver of a new value).
// A click is the host sending "OnClick" to the GameObject, as NGUI's UICamera would.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	bool mEnabled = true;

	// With a collider, the collider's state is the button's state (a disabled collider gets no clicks).
	// Without one, the state is kept here and the click receivers on the object honour it.
	public bool isEnabled
	{
		get { Collider col = collider; return col != null ? col.enabled : mEnabled; }
		set { mEnabled = value; Collider col = collider; if (col != null) col.enabled = value; }
	}

	internal static bool Clickable(GameObject go)
	{
		UIButton b = go.GetComponent<UIButton>();
		return b == null || b.isEnabled;
	}
}

public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren;

	void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick && UIButton.Clickable(gameObject)) Send();
	}

	void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject to = target != null ? target : gameObject;
		if (!includeChildren)
		{
			to.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
			return;
		}
		foreach (Transform t in to.GetComponentsInChildren<Transform>())
			t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

public class UICheckbox : MonoBehaviour
{
	public delegate void OnStateChange(bool state);

	public bool startsChecked = true;
	public GameObject eventReceiver;
	public string functionName = "OnActivate";
	public OnStateChange onStateChange;
	bool mChecked = true, mStarted;

	public bool isChecked { get { return mChecked; } set { Set(value); } }

	void Awake() { mChecked = startsChecked; }
	void Start() { mStarted = true; }

	void OnClick()
	{
		if (enabled && UIButton.Clickable(gameObject)) isChecked = !isChecked;
	}

	// Before Start a value is only stored; afterwards a change is told to onStateChange and the receiver.
	void Set(bool state)
	{
		if (!mStarted)
		{
			mChecked = startsChecked = state;
			return;
		}
		if (mChecked == state) return;
		mChecked = state;
		if (onStateChange != null) onStateChange(mChecked);
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
	}
}

public class UISlider : MonoBehaviour
{
	public delegate void OnValueChange(float val);

	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	public OnValueChange onValueChange;
	[SerializeField] float rawValue = 1f;

	public float sliderValue { get { return rawValue; } set { Set(value, false); } }

	void Start() { Set(rawValue, true); }

	void Set(float value, bool force)
	{
		value = Mathf.Clamp01(value);
		if (!force && value == rawValue) return;
		rawValue = value;
		if (onValueChange != null) onValueChange(value);
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
	}
}
