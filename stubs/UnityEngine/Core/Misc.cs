// Stand-in for the Unity engine: UnityEngine.Assertions (the code only sets raiseExceptions), UnityEngine.Networking and UnityEngine.PlayerLoop (imported, nothing called).
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static bool raiseExceptions;
    }
}

namespace UnityEngine.Networking
{
    public static class UnityWebRequest { }
}

namespace UnityEngine.PlayerLoop
{
    public struct Update { }
}
