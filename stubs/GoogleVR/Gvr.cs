// Stand-in for Google VR SDK (GvrControllerInput, GvrSettings, GvrTrackedController, GvrPermissionsRequester): no controller; tests set the state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class GvrControllerInput
{
    public static bool ClickButton, AppButton, IsTouching; // test hooks: held state of the Daydream controller
    public static Vector2 TouchPos;                        // test hook: touch position on the pad

    static bool[] _now = new bool[3], _was = new bool[3];
    static int _frame = -1;
    static bool[] Live => new[] { ClickButton, AppButton, IsTouching };

    // Inside a frame the set state is sampled once per frame and Down/Up compare with the previous
    // sample; between frames the live state is compared with the last sample.
    static bool Edge(int i, bool down)
    {
        if (Player.InFrame && _frame != Time.frameCount) { _frame = Time.frameCount; _was = _now; _now = Live; }
        bool n = Player.InFrame ? _now[i] : Live[i], w = Player.InFrame ? _was[i] : _now[i];
        return down ? n && !w : !n && w;
    }

    public static bool ClickButtonDown => Edge(0, true);
    public static bool ClickButtonUp => Edge(0, false);
    public static bool AppButtonDown => Edge(1, true);
    public static bool TouchDown => Edge(2, true);
    public static bool TouchUp => Edge(2, false);
}

public static class GvrSettings
{
    public enum UserPrefsHandedness { Right, Left }
    public static UserPrefsHandedness Handedness => UserPrefsHandedness.Right;
}

public class GvrTrackedController : MonoBehaviour { }

public class GvrPermissionsRequester
{
    public class PermissionStatus
    {
        public PermissionStatus(bool granted) { Granted = granted; }
        public bool Granted { get; }
    }

    public static GvrPermissionsRequester Instance { get; } = new GvrPermissionsRequester();
    public static readonly HashSet<string> GrantedPermissions = new HashSet<string>(); // test hook
    public static bool UserGrants = true; // test hook: the user's answer to a permission dialog

    public bool IsPermissionGranted(string permission) => GrantedPermissions.Contains(permission);
    public bool[] HasPermissionsGranted(string[] permissions) => permissions.Select(IsPermissionGranted).ToArray();

    public void RequestPermissions(string[] permissions, Action<PermissionStatus[]> callback)
    {
        if (UserGrants) GrantedPermissions.UnionWith(permissions);
        callback?.Invoke(permissions.Select(p => new PermissionStatus(IsPermissionGranted(p))).ToArray());
    }
}
