// Stand-in for UnityEngine's AndroidJavaObject, AndroidJavaClass and AndroidJNI. No Java runtime is here: every
// construction and call is recorded in EngineHost.JavaCalls ("new Class(args)", "Class.method(args)") and answers
// the default of the asked type, except that an AndroidJavaObject asked for is a new recording object.
using System;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal readonly string className;

		public AndroidJavaObject(string className, params object[] args) : this(className, true, args) { }
		internal AndroidJavaObject(string className, bool record, object[] args)
		{
			this.className = className;
			if (record) Record("new " + className, args);
		}

		public void Call(string methodName, params object[] args) { Record(className + "." + methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return Answer<T>(className + "." + methodName, args); }
		public void CallStatic(string methodName, params object[] args) { Record(className + "." + methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(className + "." + methodName, args); }
		public T GetStatic<T>(string fieldName) { return Answer<T>(className + "." + fieldName, null); }
		public void Dispose() { }

		static void Record(string what, object[] args)
		{
			EngineHost.JavaCalls.Add(what + "(" + string.Join(", ", (args ?? new object[0]).Select(a => a is AndroidJavaObject j ? j.className : a?.ToString() ?? "null")) + ")");
		}
		static T Answer<T>(string what, object[] args)
		{
			Record(what, args);
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(what, false, null);
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, true, null) { }
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread() { EngineHost.JavaCalls.Add("AndroidJNI.AttachCurrentThread()"); return 0; }
	}
}
