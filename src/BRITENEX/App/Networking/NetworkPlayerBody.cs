/*
 * Synchronizes a player avatar's head and hands over Photon. The owning instance writes a
 * NetworkPlayerPositions packet from the main camera's rotation and whichever VR controllers
 * GetHandsObject finds. Remote copies read those packets, and LateUpdate then blends the head
 * rotation and hand poses from the last shown pose toward the received target over
 * _animationDuration seconds. OnPhotonSerializeView and LateUpdate share the serialized targets,
 * the blend start poses and _elapsedTime, and each received packet resets all of them. Hands are
 * driven through HandPositionManager.DestPos/DestRot and hidden with DisableHand whenever there is
 * no controller or hand data.
 */
namespace BRITENEX.App.Networking
{
    using BRITENEX.App.Avatars;
    using BRITENEX.Utils;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.XR;

    /// <summary>
    /// Also handles pointer hover, so a remote player's name text is shown only while it is pointed
    /// at.
    /// </summary>
    class NetworkPlayerBody : NetworkPlayer, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private HandPositionManager _leftHandPosManager;

        [SerializeField]
        private HandPositionManager _rightHandPosManager;

        [SerializeField]
        private Transform _lookAt = null;

        [SerializeField]
        private GameObject _headGameObject;

        [SerializeField]
        private HandsAnimator _handsAnimator = null;

        private Transform _rightHandController;

        private Transform _leftHandController;

        /// <summary>
        /// Seconds that one blend from the previous pose to a received target takes; Start replaces
        /// the 0.05 default with 0.1.
        /// </summary>
        private float _animationDuration = 0.05f;

        /// <summary>
        /// Targets from the latest received packet. Hand positions are in this body's local space,
        /// and a zero position means the sender had no tracked hand on that side.
        /// </summary>
        private Vector3 _serializedLeftPos = Vector3.zero;

        private Vector3 _serializedRightPos = Vector3.zero;

        private Quaternion _serializedRightRot = Quaternion.identity;

        private Quaternion _serializedLeftRot = Quaternion.identity;

        /// <summary>
        /// Head rotation recorded in Start; each received camera rotation is multiplied by it to
        /// give the head target.
        /// </summary>
        private Quaternion _headStartRot = Quaternion.identity;

        /// <summary>
        /// Where the current head blend starts; it is set from _headActualRot on each packet and
        /// again when a blend completes.
        /// </summary>
        private Quaternion _headStartAnimationRot = Quaternion.identity;

        /// <summary>
        /// Last head rotation written by LateUpdate.
        /// </summary>
        private Quaternion _headActualRot = Quaternion.identity;

        /// <summary>
        /// Start poses of the current hand blend, taken from the hand managers' current
        /// destinations when a packet arrives.
        /// </summary>
        private Quaternion _leftActualRot = Quaternion.identity;

        private Quaternion _rightActualRot = Quaternion.identity;

        private Vector3 _leftActualPos = Vector3.zero;

        private Vector3 _rightActualPos = Vector3.zero;

        /// <summary>
        /// Seconds since the last received packet; divided by _animationDuration it gives the blend
        /// factor.
        /// </summary>
        private float _elapsedTime = 0f;

        /// <summary>
        /// On the owner this says whether controllers were found; on remote copies it says whether
        /// the last packet carried hands.
        /// </summary>
        private bool _hasHands = false;

        /// <summary>
        /// Controller sources, found once with FindObjectOfType and then cached by GetHandsObject.
        /// </summary>
        private SteamVR_ControllerManager _steamvrControlManager = null;

        private OvrAvatar _avatar = null;

        private GearRemoteManager _gearRemoteManager = null;

        private GvrTrackedController _gvrTrackedController = null;

        private Camera _mainCamera;

        private void Start()
        {
            base.Start();
            // Captured before any blend writes _head, so it holds the rest rotation.
            _headStartRot = _head.rotation;

            // Fifteen serialization calls per second means a packet about every 0.067 s, which is
            // shorter than the 0.1 s blend set below, so a blend usually restarts before it fully
            // reaches its target.
            PhotonNetwork.sendRate = 30;
            PhotonNetwork.sendRateOnSerialize = 15;

            _animationDuration = 0.1f;

            _mainCamera = Camera.main;

            // In the stadium a capsule collider with fixed dimensions is added at runtime to the
            // first child.
            if (Singleton<SceneryManagement.SceneryManager>.Instance.CurrentScenery == SceneryManagement.Scenery.STADIUM)
            {
                GameObject collidableHead = transform.GetChild(0).gameObject;
                CapsuleCollider capsuleCollider = collidableHead.AddComponent<CapsuleCollider>();

                capsuleCollider.center = new Vector3(0, 0.8329889f, -0.5944917f);
                capsuleCollider.radius = 0.08100361f;
                capsuleCollider.height = 0.5405583f;
            }

            // For the owner, the name text is hidden and every child of the head object except one
            // named "Top" is deactivated; remote copies keep them.
            if (photonView.isMine)
            {
                if (_handsAnimator != null)
                {
                    _handsAnimator.IsMine = true;
                }

                _playerText.gameObject.SetActive(false);

                for (int i = 0; i < _headGameObject.transform.childCount; i++)
                {
                    Transform child = _headGameObject.transform.GetChild(i);
                    if (child.name != "Top")
                    {
                        child.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Photon calls this with isWriting true on the owner and false on receivers. Exactly one
        /// NetworkPlayerPositions object is exchanged per call, so PhotonBodyPlayerSerializer must
        /// already be registered.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                // Camera.main is queried again if the cached camera is missing or was destroyed.
                if (_mainCamera == null)
                {
                    _mainCamera = Camera.main;
                }

                NetworkPlayerPositions np = new NetworkPlayerPositions
                {
                    HeadRot = _mainCamera.transform.rotation,
                    AnimationDuration = _animationDuration,
                };

                // The controller lookup is retried on every write until it succeeds, and is not
                // repeated after that.
                if (!_hasHands)
                {
                    _hasHands = GetHandsObject();
                }

                np.HasHand = _hasHands;

                // Without hands only head data goes out, and HasHand false tells receivers to hide
                // both hands.
                if (!_hasHands)
                {
                    stream.SendNext(np);
                    if (_leftHandPosManager != null)
                    {
                        _leftHandPosManager.DisableHand();
                        _rightHandPosManager.DisableHand();
                    }

                    return;
                }

                if (_handsAnimator != null)
                    np.HandsAnimationMask = _handsAnimator.AnimationMask;

                // A controller whose local position is exactly zero is treated as untracked. Its
                // fields then stay zero, which receivers read as "hide this hand". The position is
                // sent relative to this body's transform and the rotation in world space.
                if (_leftHandController != null && _leftHandController.localPosition != Vector3.zero)
                {
                    np.LeftPos = transform.InverseTransformPoint(_leftHandController.position);
                    np.LeftRot = _leftHandController.rotation;
                }
                else if (_leftHandPosManager != null)
                {
                    _leftHandPosManager.DisableHand();
                }

                if (_rightHandController != null && _rightHandController.localPosition != Vector3.zero)
                {
                    np.RightPos = transform.InverseTransformPoint(_rightHandController.position);
                    np.RightRot = _rightHandController.rotation;
                }
                else
                {
                    _rightHandPosManager.DisableHand();
                }

                stream.SendNext(np);
            }
            else
            {
                // Each packet restarts the blend: the elapsed time goes to zero and the current
                // head rotation becomes the start.
                _elapsedTime = 0;
                NetworkPlayerPositions np = (NetworkPlayerPositions)stream.ReceiveNext();

                _serializedHeadRot = np.HeadRot * _headStartRot;
                _headStartAnimationRot = _headActualRot;
                _hasHands = np.HasHand;

                if (!_hasHands)
                {
                    if (_leftHandPosManager != null)
                    {
                        _leftHandPosManager.DisableHand();
                        _rightHandPosManager.DisableHand();
                    }

                    return;
                }

                if (_handsAnimator != null)
                    _handsAnimator.AnimationMask = np.HandsAnimationMask;

                _serializedLeftPos = np.LeftPos;
                _serializedLeftRot = np.LeftRot;
                _serializedRightPos = np.RightPos;
                _serializedRightRot = np.RightRot;

                // Blend starts are the poses the hand managers are currently heading to, so a new
                // target continues from where the hand is rather than jumping.
                if (_leftHandPosManager != null)
                {
                    _leftActualPos = _leftHandPosManager.DestPos;
                    _leftActualRot = _leftHandPosManager.DestRot;
                }

                _rightActualPos = _rightHandPosManager.DestPos;
                _rightActualRot = _rightHandPosManager.DestRot;
            }
        }

        /// <summary>
        /// Runs after the frame's Updates. For the owner, or when offline, it copies local
        /// controller poses straight into the hand managers; for remote copies it advances the
        /// blend started by the last packet.
        /// </summary>
        private void LateUpdate()
        {
            if (photonView == null || photonView.isMine || !PhotonNetwork.connected)
            {
                // The look-at target is placed one unit in front of the camera.
                _lookAt.position = _mainCamera.transform.position + _mainCamera.transform.forward;

                // If neither controller is known yet, one lookup is tried and the frame ends
                // either way, so poses are applied from the next frame on.
                if (_leftHandController == null && _rightHandController == null)
                {
                    bool hasHands = GetHandsObject();

                    if (!hasHands)
                    {
                        if (_leftHandPosManager != null)
                        {
                            _leftHandPosManager.DisableHand();
                        }

                        if (_rightHandPosManager != null)
                        {
                            _rightHandPosManager.DisableHand();
                        }
                    }

                    return;
                }

                // Local hands follow the controllers' world poses directly, with no blending.
                if (_leftHandController != null && _leftHandPosManager != null)
                {
                    _leftHandPosManager.DestPos = _leftHandController.position;
                    _leftHandPosManager.DestRot = _leftHandController.rotation;
                }

                if (_rightHandController != null)
                {
                    _rightHandPosManager.DestPos = _rightHandController.position;
                    _rightHandPosManager.DestRot = _rightHandController.rotation;
                }

                return;
            }

            // The blend factor is t = _elapsedTime / _animationDuration, and Lerp clamps it at 1.
            // With 0.1 s, after 0.04 s t is 0.4; from 0.1 s on the pose rests at the target until
            // the next packet.
            _elapsedTime += Time.deltaTime;

            Quaternion lerpedHeadRot = Quaternion.Lerp(_headStartAnimationRot, _serializedHeadRot, _elapsedTime / _animationDuration);
            _head.rotation = lerpedHeadRot;
            // The look-at point follows the head's new facing, one unit ahead.
            _lookAt.position = _head.transform.position + _head.transform.forward;

            _headActualRot = lerpedHeadRot;

            if (!_hasHands)
            {
                if (_leftHandPosManager != null)
                {
                    _leftHandPosManager.DisableHand();
                }

                if (_rightHandPosManager != null)
                {
                    _rightHandPosManager.DisableHand();
                }

                return;
            }

            Vector3 lerpedLeftPos = Vector3.zero;
            Quaternion lerpedLeftRot = Quaternion.identity;

            if (_leftHandPosManager != null)
            {
                // A zero serialized position means the sender had no tracked left controller.
                if (_serializedLeftPos == Vector3.zero)
                {
                    _leftHandPosManager.DisableHand();
                }
                else
                {
                    // The local offset is turned back into world space with this copy's transform,
                    // so the hands move with the body.
                    lerpedLeftPos = transform.TransformPoint(_serializedLeftPos);
                    lerpedLeftPos = Vector3.Lerp(_leftActualPos, lerpedLeftPos, _elapsedTime / _animationDuration);
                    _leftHandPosManager.DestPos = lerpedLeftPos;

                    lerpedLeftRot = Quaternion.Lerp(_leftActualRot, _serializedLeftRot, _elapsedTime / _animationDuration);
                    _leftHandPosManager.DestRot = lerpedLeftRot;
                }
            }

            // The right target is computed even when that hand is hidden, because below it can
            // become the next blend start.
            Vector3 lerpedRightPos = transform.TransformPoint(_serializedRightPos);
            lerpedRightPos = Vector3.Lerp(_rightActualPos, lerpedRightPos, _elapsedTime / _animationDuration);

            Quaternion lerpedRightRot = Quaternion.Lerp(_rightActualRot, _serializedRightRot, _elapsedTime / _animationDuration);

            if (_rightHandPosManager != null)
            {
                if (_serializedRightPos == Vector3.zero)
                {
                    _rightHandPosManager.DisableHand();
                }
                else
                {
                    _rightHandPosManager.DestPos = lerpedRightPos;
                    _rightHandPosManager.DestRot = lerpedRightRot;
                }
            }

            // Once the blend has run its full duration, the reached poses become the new starts.
            // For a hidden or absent left hand this stores zero and identity, the defaults set
            // above.
            if (_elapsedTime > _animationDuration)
            {
                _leftActualPos = lerpedLeftPos;
                _leftActualRot = lerpedLeftRot;
                _rightActualPos = lerpedRightPos;
                _rightActualRot = lerpedRightRot;

                _headStartAnimationRot = _headActualRot;
            }
        }

        /// <summary>
        /// Finds the current VR platform's controller transforms and stores them in
        /// _leftHandController and _rightHandController. It returns false when the platform is not
        /// matched, the controllers are not connected or their manager object is not in the scene.
        /// The checks run in order: Vive by headset model, Oculus on the Windows player with Touch,
        /// any other Oculus device with a tracked remote, then Daydream.
        /// </summary>
        private bool GetHandsObject()
        {
            if (XRDevice.model.ToLower().Contains("vive"))
            {
                if (_steamvrControlManager == null)
                {
                    _steamvrControlManager = FindObjectOfType<SteamVR_ControllerManager>();
                }

                if (_steamvrControlManager == null)
                {
                    return false;
                }

                _leftHandController = _steamvrControlManager.left.transform;
                _rightHandController = _steamvrControlManager.right.transform;

                return true;
            }
            else if (AppManager.EditorPlatformUtil.platform == RuntimePlatform.WindowsPlayer && XRSettings.loadedDeviceName.ToLower().Contains("oculus"))
            {
                // Any one of the combined, left or right Touch controllers counts as connected.
                bool isTouchControllerConnected = OVRInput.IsControllerConnected(OVRInput.Controller.Touch) || OVRInput.IsControllerConnected(OVRInput.Controller.LTouch) || OVRInput.IsControllerConnected(OVRInput.Controller.RTouch);

                if (!isTouchControllerConnected)
                {
                    return false;
                }

                if (_avatar == null)
                {
                    _avatar = FindObjectOfType<OvrAvatar>();
                }

                if (_avatar == null)
                {
                    return false;
                }

                _leftHandController = _avatar.ControllerLeft.transform;
                _rightHandController = _avatar.ControllerRight.transform;

                return true;
            }
            else if (XRSettings.loadedDeviceName.ToLower().Contains("oculus"))
            {
                bool isGearRemoteConnected = OVRInput.IsControllerConnected(OVRInput.Controller.Remote) || OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote) || OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote);
                // The type check is an exact match, so a subclass of GearRemoteInputModule as the
                // current module also returns false.
                if (!isGearRemoteConnected || BRITENEX.Controls.VRInputManager.CurrentInputModule.GetType() != typeof(BRITENEX.App.Controls.Modules.GearRemoteInputModule))
                {
                    return false;
                }

                if (_gearRemoteManager == null)
                {
                    _gearRemoteManager = FindObjectOfType<GearRemoteManager>();
                }

                if (_gearRemoteManager == null)
                {
                    return false;
                }

                _leftHandController = _gearRemoteManager.LTrackedRemote;
                _rightHandController = _gearRemoteManager.RTrackedRemote;

                return true;
            }
            else if (XRSettings.loadedDeviceName.ToLower().Contains("daydream"))
            {
                if (_gvrTrackedController == null)
                {
                    _gvrTrackedController = FindObjectOfType<GvrTrackedController>();
                }

                if (_gvrTrackedController == null)
                {
                    return false;
                }

                // Daydream has a single controller. It is assigned to the user's handedness side
                // and the other side is cleared; for a left-handed user, _rightHandController
                // becomes null.
                if (GvrSettings.Handedness == GvrSettings.UserPrefsHandedness.Left)
                {
                    _leftHandController = _gvrTrackedController.transform;
                    _rightHandController = null;
                }
                else
                {
                    _rightHandController = _gvrTrackedController.transform;
                    _leftHandController = null;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Hovering over a remote player shows its name text; the owner's text stays hidden as set
        /// in Start.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (photonView.isMine)
            {
                return;
            }

            _playerText.gameObject.SetActive(true);   
        }

        /// <summary>
        /// Hides the text again when the pointer leaves; this is ignored for the owner.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (photonView.isMine)
            {
                return;
            }

            _playerText.gameObject.SetActive(false);
        }
    }
}
