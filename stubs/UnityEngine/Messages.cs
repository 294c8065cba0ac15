// Part of the UnityEngine stand-in: finds and calls MonoBehaviour methods by name (lifecycle messages,
// SendMessage, Invoke, coroutines by name), private ones and those of base classes included; cached per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Finds methods with at most one parameter by name on a MonoBehaviour type and its bases up to
	/// MonoBehaviour, keeping one per override or parameter type (the most derived comes first),
	/// and caches them per type and name. FindMethod prefers a one-parameter method the value fits,
	/// else a parameterless one. Call and Send invoke it, report exceptions, and start any returned
	/// IEnumerator as a coroutine.
	/// </summary>
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static MethodInfo[] Methods(Type type, string name)
		{
			if (cache.TryGetValue((type, name), out MethodInfo[] found)) return found;
			var list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1) continue;
					if (!list.Exists(o => o.GetBaseDefinition() == m.GetBaseDefinition() || Same(o, m))) list.Add(m);
				}
			return cache[(type, name)] = list.ToArray();
		}
		static bool Same(MethodInfo a, MethodInfo b)
		{
			ParameterInfo[] pa = a.GetParameters(), pb = b.GetParameters();
			return pa.Length == pb.Length && (pa.Length == 0 || pa[0].ParameterType == pb[0].ParameterType);
		}

		// The method a message with this value calls: one taking the value, else a parameterless one.
		internal static MethodInfo FindMethod(Type type, string name, object value, out object[] args)
		{
			MethodInfo[] ms = Methods(type, name);
			args = new object[1] { value };
			foreach (MethodInfo m in ms)
			{
				ParameterInfo[] p = m.GetParameters();
				if (p.Length == 1 && (value == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(value))) return m;
			}
			args = Array.Empty<object>();
			foreach (MethodInfo m in ms) if (m.GetParameters().Length == 0) return m;
			if (ms.Length > 0) Debug.LogError("Failed to call function " + name + " of class " + type.Name + ": the argument does not fit");
			return null;
		}

		internal static bool Has(MonoBehaviour mb, string name) { return Methods(mb.GetType(), name).Length > 0; }

		internal static bool Call(MonoBehaviour mb, string name, object value = null)
		{
			if (mb.IsDestroyed) return false;
			MethodInfo m = FindMethod(mb.GetType(), name, value, out object[] args);
			if (m == null) return false;
			Invoke(mb, m, args);
			return true;
		}

		internal static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			object r;
			try { r = m.Invoke(mb, args); }
			catch (TargetInvocationException e) { EngineHost.Report(e.InnerException ?? e); return; }
			if (r is IEnumerator e2) mb.StartCoroutine(e2);
		}

		internal static bool Send(GameObject go, string name, object value)
		{
			bool got = false;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && !mb.IsDestroyed && Methods(mb.GetType(), name).Length > 0) got |= Call(mb, name, value);
			return got;
		}

		internal static void CheckReceiver(bool got, GameObject go, string name, SendMessageOptions options)
		{
			if (!got && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver! (object " + go.name + ")");
		}
	}
}
