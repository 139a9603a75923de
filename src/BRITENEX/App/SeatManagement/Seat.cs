/*
 * Makes a seat object pickable by pointer while a select mode is on. EnableSelectMode turns on the
 * seat's box colliders if it is authorized, or paints every child mesh with an unauthorized
 * material if not. DisableSelectMode turns the colliders off and restores the cached base
 * material. While enabled, hovering an authorized seat adds an outline material to its child
 * meshes and calls the camera reticle's Select, leaving restores the single base material, and a
 * click raises the static OnSeatSelected event with this seat. The base material is cached only on
 * the first EnableSelectMode call.
 */
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BRITENEX.App.SeatManagement
{
    public class Seat : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Static, so one event instance is shared by every Seat; listeners receive whichever
        /// authorized seat was clicked.
        /// </summary>
        [HideInInspector] public static SeatEvent OnSeatSelected = new SeatEvent();

        private const string RESOURCE_OUTLINE_MAT = "Theater/Materials/Theater-M_SeatOutline";
        private const string RESOURCE_UNAUTHORIZED_MAT = "Theater/Materials/Theater-M_SeatUnAuthorized";

        /// <summary>
        /// Stays -1 unless set in the Inspector.
        /// </summary>
        [SerializeField] int _id = -1;
        [SerializeField] private Vector3 _footOffSet;
        [SerializeField] private Vector3 _cameraOffSet;

        private BoxCollider[] _colliders;
        private MeshRenderer[] _rends;
        private Material _outlineMat;
        private Material _baseMat;
        private Material _unAuthorizedMat;
        private Material[] _outlineMats;
        [SerializeField] private bool _authorizedSeat = false;

        public int ID
        {
            get { return _id; }
        }

        public Vector3 FootOffSet
        {
            get { return _footOffSet; }
        }

        public Vector3 CameraOffSet
        {
            get { return _cameraOffSet; }
        }

        public bool AuthorizedSeat
        {
            get { return _authorizedSeat; }
            set { _authorizedSeat = value; }
        }

        void Awake()
        {
            _colliders = GetComponents<BoxCollider>();
            _outlineMat = (Material) Resources.Load(RESOURCE_OUTLINE_MAT);
            _unAuthorizedMat = (Material) Resources.Load(RESOURCE_UNAUTHORIZED_MAT);
            _rends = GetComponentsInChildren<MeshRenderer>();
            // Runs before any EnableSelectMode call, so _baseMat is still null and only the
            // colliders are switched off; renderers keep their current materials.
            DisableSelectMode();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_authorizedSeat)
            {
                return;
            }

            OnSeatSelected.Invoke(this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!_authorizedSeat)
            {
                return;
            }

            foreach (MeshRenderer rend in _rends)
            {
                if (rend != null)
                {
                    // Assigns the two-entry array built in EnableSelectMode, so each mesh draws
                    // its base material plus the outline as a second material.
                    rend.sharedMaterials = _outlineMats;
                }
            }

            if (CameraManager.Instance.Reticle != null)
            {
                CameraManager.Instance.Reticle.Select();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Acts only when the pointer's entered object is this seat's own GameObject; unlike
            // enter and click, there is no authorization check here.
            if (eventData.pointerEnter != gameObject)
            {
                return;
            }

            foreach (MeshRenderer rend in _rends)
            {
                if (rend != null)
                {
                    rend.sharedMaterials = new Material[] {_baseMat};
                }
            }

            if (CameraManager.Instance.Reticle != null)
            {
                CameraManager.Instance.Reticle.Deselect();
            }
        }

        public void EnableSelectMode()
        {
            if (_baseMat == null)
            {
                // Read from the first child MeshRenderer only, then reused for every renderer on
                // restore, so all children end up with this one material.
                _baseMat = GetComponentInChildren<MeshRenderer>().sharedMaterial;
                _outlineMats = new Material[2];
                _outlineMats[0] = _baseMat;
                _outlineMats[1] = _outlineMat;
            }

            if (AuthorizedSeat)
            {
                foreach (BoxCollider collider in _colliders)
                {
                    collider.enabled = true;
                }
            }
            else
            {
                foreach (MeshRenderer rend in _rends)
                {
                    if (rend != null)
                    {
                        // Unauthorized seats keep their colliders disabled and only change
                        // appearance.
                        rend.sharedMaterial = _unAuthorizedMat;
                    }
                }
            }
        }

        public void DisableSelectMode()
        {
            foreach (BoxCollider collider in _colliders)
            {
                collider.enabled = false;
            }

            foreach (MeshRenderer rend in _rends)
            {
                // The null check covers calls made before the first EnableSelectMode, such as the
                // one from Awake.
                if (rend != null && _baseMat != null)
                {
                    rend.sharedMaterial = _baseMat;
                }
            }
        }

        public class SeatEvent : UnityEngine.Events.UnityEvent<Seat>{}
    }
}
