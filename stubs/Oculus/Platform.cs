// Stand-in for the Oculus Platform SDK (Oculus.Platform CAPI, Request, Models) as AndroidPlatform.cs calls it: no platform service, so init fails.
namespace Oculus.Platform.Models
{
    public class PlatformInitialize { }
}

namespace Oculus.Platform
{
    public class Request<T>
    {
        public Request(ulong requestID) { }
    }

    public static class CAPI
    {
        public static bool ovr_UnityInitWrapper(string appId) => false;
        public static ulong ovr_UnityInitWrapperAsynchronous(string appId) => 0; // 0: no request issued
    }
}
