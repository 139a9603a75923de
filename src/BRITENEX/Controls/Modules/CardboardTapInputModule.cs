using UnityEngine;

namespace BRITENEX.Controls.Modules
{
    /// <summary>
    /// Cardboard mode where the gaze points and a tap on the screen clicks.
    /// </summary>
    public class CardboardTapInputModule : BaseReticleInputModule
    {
        public override bool CanEnableModule()
        {
            return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
        }

        public override void UpdateAllRaycasters()
        {
        }

        public override void UpdateAllRaycasters(GameObject rootGameObject)
        {
        }

        public override void Process()
        {
            base.Process();
            if (_pointerData != null)
                ProcessPress(Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0));
        }
    }
}
