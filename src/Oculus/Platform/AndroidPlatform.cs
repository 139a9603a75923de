/*
 * Starts the Oculus Platform on Android for an app ID. Initialize blocks and returns the wrapper's
 * success flag, while AsyncInitialize wraps the asynchronous call's result in a Request. Both
 * throw UnityException for a null or empty ID.
 */
using Oculus.Platform.Models;

namespace Oculus.Platform
{
  public class AndroidPlatform
  {

    public bool Initialize(string appId)
    {
      if (string.IsNullOrEmpty(appId))
        throw new UnityEngine.UnityException("AppID must not be null or empty");

      return CAPI.ovr_UnityInitWrapper(appId);
    }

    public Request<PlatformInitialize> AsyncInitialize(string appId)
    {
      if (string.IsNullOrEmpty(appId))
      {
        throw new UnityEngine.UnityException("AppID must not be null or empty");
      }
      return new Request<PlatformInitialize>(CAPI.ovr_UnityInitWrapperAsynchronous(appId));
    }
  }
}
