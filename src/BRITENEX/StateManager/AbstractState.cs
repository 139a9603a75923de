/*
 * Base for Unity component states: subclasses implement activation, navigation and reload hooks,
 * can refuse popping, and share an optional spinner.
 */
using UnityEngine;

namespace BRITENEX.StateManager
{
    public abstract class AbstractState : MonoBehaviour, IState
    {
        /// <summary>
        /// Set from code and hidden in the inspector; when null, ShowSpinner and HideSpinner do
        /// nothing.
        /// </summary>
        [HideInInspector] public GameObject Spinner;

        #region Public methods

        public abstract void OnActivate();

        public abstract void OnMoveNext();

        public abstract void OnMovePrevious();

        public abstract void OnReload();

        public void ShowSpinner()
        {
            if (Spinner == null)
            {
                return;
            }

            Spinner.gameObject.SetActive(true);
        }

        public void HideSpinner()
        {
            if (Spinner == null)
            {
                return;
            }

            Spinner.gameObject.SetActive(false);
        }

        /// <summary>
        /// Allows popping by default; subclasses override it to return false to keep the state.
        /// </summary>
        public virtual bool CanPopState()
        {
            return true;
        }

        #endregion
    }
}
