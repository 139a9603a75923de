/*
 * Sets up the void scenery once the base has started. The user panel, invite and seat controls are
 * disabled, and only the scenery button stays interactable, so changing scenery is the one panel
 * action left.
 */
using BRITENEX.Utils;
using BRITENEX.App.UI;

namespace BRITENEX.App.SceneryManagement
{
    /// <summary>
    /// Manages the void scene.
    /// </summary>
    public class VoidSceneryBehaviour : SceneryBehaviour
    {
        #region MonoBehaviour

        private new void Start()
        {
            base.Start();

            // Dis/Enable some UI components
            UISceneManager.Instance.UIControl.UserPanel.interactable = false;
            UISceneManager.Instance.UIControl.InviteButton.interactable = false;
            UISceneManager.Instance.UIControl.SceneryButton.interactable = true;
            UISceneManager.Instance.UIControl.SeatButton.interactable = false;
        }

        #endregion
    }
}
