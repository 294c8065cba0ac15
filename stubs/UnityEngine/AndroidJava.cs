// Stand-in for UnityEngine's AndroidJavaObject, AndroidJavaClass and AndroidJNI. No Java runtime is here: every
// construction and call is recorded in EngineHost.JavaCalls ("new Class(args)", "Class.method(args)"). A Java class
// whose native side stubs/ plays has a C# class of the same full name there: its constructor, methods and statics
// answer (an object it returns is a new AndroidJavaObject of it). Others answer the default of the asked type, except
// that an AndroidJavaObject asked for is a new recording object.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal readonly string className;
		readonly Type nativeType;	// the C# class playing the Java class, if stubs/ has one
		readonly object native;	// its object (none for an AndroidJavaClass: statics only)

		public AndroidJavaObject(string className, params object[] args) : this(className, true, args) { }
		internal AndroidJavaObject(string className, bool record, object[] args, object native = null)
		{
			this.className = className;
			if (record) Record("new " + className, args);
			nativeType = native != null ? native.GetType() : record ? typeof(AndroidJavaObject).Assembly.GetType(className) : null;
			this.native = native ?? (nativeType != null && !(this is AndroidJavaClass) ? Activator.CreateInstance(nativeType, args ?? new object[0]) : null);
		}

		public void Call(string methodName, params object[] args) { Answer<object>(methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
		public void CallStatic(string methodName, params object[] args) { Answer<object>(methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName, args); }
		public T GetStatic<T>(string fieldName) { return Answer<T>(fieldName, null); }
		public void Dispose() { }

		static void Record(string what, object[] args)
		{
			EngineHost.JavaCalls.Add(what + "(" + string.Join(", ", (args ?? new object[0]).Select(a => a is AndroidJavaObject j ? j.className : a?.ToString() ?? "null")) + ")");
		}
		T Answer<T>(string method, object[] args)
		{
			Record(className + "." + method, args);
			args = args ?? new object[0];
			MethodInfo m = nativeType?.GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length && (x.IsStatic || native != null));
			object r = m?.Invoke(m.IsStatic ? null : native, args);
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(r == null ? className + "." + method : r.GetType().FullName, false, null, r);
			return r is T t ? t : default(T);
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
