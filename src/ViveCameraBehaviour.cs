using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Puts the SteamVR render scale back to full whenever the app regains input focus.
/// </summary>
public class ViveCameraBehaviour : MonoBehaviour
{
    void Awake()
    {
        SteamVR_Events.InputFocus.Listen(OnInputFocus);
    }

    /// Handles changes of input focus
    void OnInputFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            // Reset the scene resolution scale to 1
            SteamVR_Camera.sceneResolutionScale = 1f;
        }
    }
}
