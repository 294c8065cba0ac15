// Stand-in for UnityEngine's MonoBehaviour: coroutines (by IEnumerator or by method name), Invoke,
// InvokeRepeating, CancelInvoke, IsInvoking and print. The lifecycle messages are sent by EngineHost.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Coroutines are registered with EngineHost and advanced once straight away. On a destroyed or
	/// inactive object, or when a named method does not return IEnumerator, an error is logged and
	/// null is returned. Invoke and its kin only forward to EngineHost.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool started, startQueued;

		public Coroutine StartCoroutine(IEnumerator routine) { return BeginCoroutine(routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.FindMethod(GetType(), methodName, value, out object[] args);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return BeginCoroutine((IEnumerator)m.Invoke(this, args), methodName);
		}

		Coroutine BeginCoroutine(IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (IsDestroyed || go == null || !go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine, methodName);
			EngineHost.coroutines.Add(c);
			c.Advance();
			return c;
		}

		public void StopCoroutine(string methodName) { EngineHost.StopCoroutines(this, methodName); }
		public void StopAllCoroutines() { EngineHost.StopCoroutines(this, null); }

		public void Invoke(string methodName, float time) { EngineHost.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineHost.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { EngineHost.CancelInvokes(this, null); }
		public void CancelInvoke(string methodName) { EngineHost.CancelInvokes(this, methodName); }
		public bool IsInvoking() { return EngineHost.IsInvoking(this, null); }
		public bool IsInvoking(string methodName) { return EngineHost.IsInvoking(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
