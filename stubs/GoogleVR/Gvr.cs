// Stand-in for Google VR SDK (GvrControllerInput, GvrSettings, GvrTrackedController, GvrPermissionsRequester): no controller; tests set the state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class GvrControllerInput
{
    public static bool ClickButton, AppButton, IsTouching; // test hooks: held state of the Daydream controller
    public static Vector2 TouchPos;                        // test hook: touch position on the pad

    static bool _click, _app, _touch, _pClick, _pApp, _pTouch;
    static int _frame = -1;

    // Samples the set state once per frame; Down/Up compare with the previous sample.
    static void Sample()
    {
        if (_frame == Time.frameCount) return;
        _frame = Time.frameCount;
        _pClick = _click; _pApp = _app; _pTouch = _touch;
        _click = ClickButton; _app = AppButton; _touch = IsTouching;
    }

    public static bool ClickButtonDown { get { Sample(); return _click && !_pClick; } }
    public static bool ClickButtonUp { get { Sample(); return !_click && _pClick; } }
    public static bool AppButtonDown { get { Sample(); return _app && !_pApp; } }
    public static bool TouchDown { get { Sample(); return _touch && !_pTouch; } }
    public static bool TouchUp { get { Sample(); return !_touch && _pTouch; } }
}

public static class GvrSettings
{
    public enum UserPrefsHandedness { Error = -1, Right, Left }
    public static UserPrefsHandedness Handedness { get; set; } = UserPrefsHandedness.Right; // test hook
}

public class GvrTrackedController : MonoBehaviour { }

public class GvrPermissionsRequester
{
    public class PermissionStatus
    {
        public PermissionStatus(string name, bool granted) { Name = name; Granted = granted; }
        public string Name { get; }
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
        callback?.Invoke(permissions.Select(p => new PermissionStatus(p, IsPermissionGranted(p))).ToArray());
    }
}
