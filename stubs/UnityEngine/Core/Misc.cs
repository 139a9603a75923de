// Stand-in for the Unity engine: UnityEngine.Assertions, UnityEngine.Networking and UnityEngine.PlayerLoop (the code imports these).
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception { public AssertionException(string message) : base(message) { } }
    public static class Assert
    {
        public static bool raiseExceptions = false;
        public static void IsTrue(bool condition, string message = null) { if (condition) return; if (raiseExceptions) throw new AssertionException(message ?? "Value was False"); Debug.LogAssertion(message ?? "Value was False"); }
    }
}

namespace UnityEngine.Networking
{
    public static class UnityWebRequest
    {
        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");
    }
}

namespace UnityEngine.PlayerLoop
{
    public struct Update { }
}
