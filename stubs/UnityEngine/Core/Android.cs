// Stand-in for the Unity engine: the Android Java bridge and AOT. There is no Java VM: a Java object of a class that stubs/ stands in for
// (a class of this assembly with the same full name, such as com.jalsavex.vr.unity.ExoPlayerBridge) is backed by that stand-in, whose
// methods and fields its calls and the raw JNI calls reach by name; a proxy's methods are called by name, as Java calls them. Every other
// class answers blank: object results are blank Java objects, others defaults.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        readonly Type _class;
        readonly object _object;
        IntPtr _raw;

        public AndroidJavaObject(string className, params object[] args)
        {
            _class = typeof(AndroidJavaObject).Assembly.GetType(className.Replace('/', '.'));
            if (_class != null && !(this is AndroidJavaClass)) _object = Activator.CreateInstance(_class, args.Select(Unwrap).ToArray());
        }
        AndroidJavaObject(object backing) { _object = backing; _class = backing.GetType(); }

        public void Call(string methodName, params object[] args) => Invoke(_object, methodName, args);
        public T Call<T>(string methodName, params object[] args) => Result<T>(Invoke(_object, methodName, args));
        public T Get<T>(string fieldName) => Result<T>(_object == null ? null : _class.GetField(fieldName, Members)?.GetValue(_object));
        public T GetStatic<T>(string fieldName) => Result<T>(_class?.GetField(fieldName, Members)?.GetValue(null));
        public IntPtr GetRawObject() => _object == null ? IntPtr.Zero : _raw != IntPtr.Zero ? _raw : (_raw = Ref(_object));
        // Methods are looked up by name on the object itself.
        public IntPtr GetRawClass() => GetRawObject();
        public void Dispose() { }

        static object Unwrap(object arg) => arg is AndroidJavaObject o ? o._object : arg;
        static T Result<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)(value == null ? new AndroidJavaObject("java.lang.Object") : new AndroidJavaObject(value));
            return value == null ? default(T) : (T)value;
        }

        // Calls the method of that name and argument count, if the target has one.
        internal static object Invoke(object target, string methodName, object[] args)
        {
            args = (args ?? new object[0]).Select(Unwrap).ToArray();
            var method = target?.GetType().GetMethods(Members).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            try { return method?.Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        // The JNI references handed out (raw objects, method names, strings), by number.
        static readonly List<object> Refs = new List<object>();
        internal static IntPtr Ref(object o) { Refs.Add(o); return (IntPtr)Refs.Count; }
        internal static object Deref(IntPtr r) => (long)r > 0 && (long)r <= Refs.Count ? Refs[(int)r - 1] : null;
    }
    public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }
    /// <summary>A Java interface that C# answers: the stand-ins call its methods by name.</summary>
    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface) { }
        internal void Call(string methodName, params object[] args) => AndroidJavaObject.Invoke(this, methodName, args);
    }
    /// <summary>An argument of a raw JNI call: only the object reference is passed.</summary>
    public struct jvalue { public IntPtr l; }
    public static class AndroidJNI
    {
        public static IntPtr GetMethodID(IntPtr clazz, string name, string sig) => AndroidJavaObject.Ref(name);
        // A reference that this bridge handed out is passed as its object; any other (a native plugin's surface) as the pointer.
        public static void CallVoidMethod(IntPtr obj, IntPtr methodID, jvalue[] args) =>
            AndroidJavaObject.Invoke(AndroidJavaObject.Deref(obj), (string)AndroidJavaObject.Deref(methodID), args.Select(a => AndroidJavaObject.Deref(a.l) ?? (object)a.l).ToArray());
        public static IntPtr NewStringUTF(string s) => AndroidJavaObject.Ref(s);
    }
}

namespace com.unity3d.player
{
    /// <summary>The app's Java side: its activity, which runs what is posted to its UI thread at once.</summary>
    public static class UnityPlayer
    {
        public static readonly Activity currentActivity = new Activity();
        public class Activity { public void runOnUiThread(UnityEngine.AndroidJavaRunnable action) => action(); }
    }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute { public MonoPInvokeCallbackAttribute(Type type) { } }
}
