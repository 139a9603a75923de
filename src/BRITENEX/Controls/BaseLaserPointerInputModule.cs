using BRITENEX.Controls.Raycasters;
using UnityEngine;
using UnityEngine.UI;

namespace BRITENEX.Controls {
  /// <summary>
  /// Laser modules need LaserPointerUIRaycaster on each canvas; these overrides swap the stock
  /// GraphicRaycaster for it.
  /// </summary>
  public abstract class BaseLaserPointerInputModule : BaseVRInputModule {
    public GameObject Controller{ get; set; }

    public override void UpdateAllRaycasters(GameObject rootGameObject) {
      // Replace all GraphicRaycasters on this GameObject w/ our custom class
      GraphicRaycaster[] raycasters = rootGameObject.GetComponents<GraphicRaycaster>();
      // GetComponentsInChildren also returns the root's components. The root is still covered by
      // the second pass, because a raycaster replaced in the first pass is no longer a
      // GraphicRaycaster.
      ReplaceAllGraphicRaycasters(raycasters);

      // Replace all GraphicRaycasters on all children too
      raycasters = rootGameObject.GetComponentsInChildren<GraphicRaycaster>(true);
      ReplaceAllGraphicRaycasters(raycasters);
    }

    public override void UpdateAllRaycasters() {
      // Replace all GraphicRaycasters in the scene w/ our custom class
      GraphicRaycaster[] raycasters = FindObjectsOfType<GraphicRaycaster>();
      ReplaceAllGraphicRaycasters(raycasters);
    }

    /// <summary>
    /// The exact type check leaves subclasses, including already-swapped raycasters, untouched, so
    /// running this again changes nothing.
    /// </summary>
    private void ReplaceAllGraphicRaycasters(GraphicRaycaster[] raycasters) {
      // Loop through all raycasters
      foreach (var raycaster in raycasters) {
        // Only replace normal GraphicRaycasters
        if (raycaster.GetType() == typeof(GraphicRaycaster)) {
          // Grab a reference to the game object
          var go = raycaster.gameObject;

          // Destroy the GraphicRaycaster component
          DestroyImmediate(raycaster);

          // Add in our custom raycaster
          go.AddComponent<LaserPointerUIRaycaster>();
        }
      }
    }
  }
}
