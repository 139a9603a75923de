/*
 * Gives each LensFlare on this object or its active children a random brightness once, when the
 * object starts.
 */
using UnityEngine;

namespace BRITENEX.App.Managers
{
    public class FlaresRandomizer : MonoBehaviour
    {
        private void Start()
        {
            LensFlare[] lensFlares = GetComponentsInChildren<LensFlare>();
            foreach (LensFlare lensFlare in lensFlares)
            {
                // The float overload can return either bound, so 0.4 itself is possible.
                lensFlare.brightness = Random.Range(0.35f, 0.4f);
            }
        }
    }
}
