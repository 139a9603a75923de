using UnityEngine;

/// <summary>
/// An empty component with no fields or behaviour here.
/// </summary>
public class OculusManager : MonoBehaviour {
  public OculusManager() {}
}
