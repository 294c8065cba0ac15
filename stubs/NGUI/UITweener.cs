// Stand-in for NGUI 2's UITweener and TweenPosition: while enabled, a tween moves its factor from 0 to 1
// (or back) over `duration` seconds after `delay`, in unscaled time unless ignoreTimeScale is off, and
// applies it (TweenPosition: transform.localPosition between from and to). A one-shot tween that reaches
// its end calls onFinished, then sends callWhenFinished to eventReceiver, then switches itself off.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
	public enum Style { Once, Loop, PingPong }
	public delegate void OnFinished(UITweener tween);

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public bool ignoreTimeScale = true;
	public float delay;
	public float duration = 1f;
	public int tweenGroup;
	public GameObject eventReceiver;
	public string callWhenFinished;
	public OnFinished onFinished;

	float mFactor, mStartTime, mLastReal = -1f;
	int mDir = 1;
	bool mStarted;

	public float tweenFactor { get { return mFactor; } }
	float amountPerDelta { get { return (duration > 0f ? 1f / duration : 1000f) * mDir; } }

	void OnEnable() { mLastReal = Time.realtimeSinceStartup; }

	void Update()
	{
		float delta = ignoreTimeScale ? NGUITools.RealDelta(ref mLastReal) : Time.deltaTime;
		float time = ignoreTimeScale ? Time.realtimeSinceStartup : Time.time;
		if (!mStarted)
		{
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;

		mFactor += amountPerDelta * delta;
		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= System.MathF.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f) { mFactor = 1f - (mFactor - System.MathF.Floor(mFactor)); mDir = -1; }
			else if (mFactor < 0f) { mFactor = -mFactor; mFactor -= System.MathF.Floor(mFactor); mDir = 1; }
		}

		if (style == Style.Once && (mDir > 0 ? mFactor >= 1f : mFactor <= 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			if (onFinished != null) onFinished(this);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			// A callback that turned the tween around keeps it running.
			if (mFactor == 1f && mDir > 0 || mFactor == 0f && mDir < 0) enabled = false;
		}
		else Sample(mFactor, false);
	}

	public void Sample(float factor, bool isFinished)
	{
		float v = Mathf.Clamp01(factor);
		if (method == Method.EaseIn) v = v * v;
		else if (method == Method.EaseOut) v = 1f - (1f - v) * (1f - v);
		else if (method == Method.EaseInOut) v = v < 0.5f ? 2f * v * v : 1f - 2f * (1f - v) * (1f - v);
		OnUpdate(v, isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	public void Play(bool forward)
	{
		mDir = forward ? 1 : -1;
		enabled = true;
	}

	// Back to the start of the current direction (and the delay counts again).
	public void Reset()
	{
		mStarted = false;
		mFactor = mDir < 0 ? 1f : 0f;
		Sample(mFactor, false);
	}

	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.mDir = 1;
		comp.duration = duration;
		comp.style = Style.Once;
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.onFinished = null;
		comp.enabled = true;
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;

	public Vector3 position { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void OnUpdate(float factor, bool isFinished) { position = from * (1f - factor) + to * factor; }

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.from = comp.position;
		comp.to = pos;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
