/*
 * Turns off occlusion culling on the main camera while the intro plays, turns it back on when the
 * animation reports its end, and then tells the AppManager singleton that the intro is over.
 */
using BRITENEX.Utils;
using UnityEngine;

namespace BRITENEX.App.Intro
{
    public class IntroSceneBehaviour : MonoBehaviour
    {
        private void Awake()
        {
            if (Camera.main)
            {
                Camera.main.useOcclusionCulling = false;
            }
        }

        public void OnIntroAnimationEnded()
        {
            if (Camera.main)
            {
                Camera.main.useOcclusionCulling = true;
            }

            Singleton<AppManager>.Instance.OnIntroEnded();
        }
    }
}
