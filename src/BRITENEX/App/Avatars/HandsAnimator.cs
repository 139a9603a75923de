/*
 * Animates two hands' poses (index raised, thumb up, fist) from VR controllers. For the local
 * player on HTC Vive or Oculus Rift, it reads controller buttons or touch sensors each frame and
 * packs the six poses into AnimationMask. Other instances decode whatever mask was assigned to
 * that property and set the same Animator bools. A local player on any other platform removes the
 * component. LeftHaptic and RightHaptic give a short buzz on the matching controller, through
 * SteamVR pulses or an Oculus haptic clip.
 */
using System.Collections;
using UnityEngine;

namespace BRITENEX.App.Avatars
{
public class HandsAnimator : MonoBehaviour
{
    [SerializeField] GameObject _leftController;
    [SerializeField] GameObject _rightController;

    private Animator _animator;
    private SteamVR_TrackedObject _leftViveObject;
    private SteamVR_TrackedObject _rightViveObject;
    private OVRHapticsClip _hapticClip;

    /// <summary>
    /// Bit 0 is left thumb up, 1 right thumb up, 2 left index up, 3 right index up, 4 left fist and
    /// 5 right fist; the decode in Update relies on the same layout.
    /// </summary>
    private long _animationMask;

    private bool _isMine;

    private string RIGHT_INDEX = "RaiseRightIndex";
    private string RIGHT_THUMB = "RightThumbUp";
    private string RIGHT_FIST = "RightFist";
    private string RIGHT_IDLE = "RightIdle";

    private string LEFT_INDEX = "RaiseLeftIndex";
    private string LEFT_THUMB = "LeftThumbUp";
    private string LEFT_FIST = "LeftFist";
    private string LEFT_IDLE = "LeftIdle";

    public long AnimationMask { get { return _animationMask; } set { _animationMask = value; } }
    /// <summary>
    /// Start reads this to decide whether to remove the component, so it takes effect there only if
    /// set before Start runs.
    /// </summary>
    public bool IsMine { get { return _isMine; } set { _isMine = value; } }

    void Start()
    {
        // Local hands need Vive or Rift input, so on other platforms the component removes itself;
        // non-local hands continue so they can play assigned masks.
        if (_isMine
        && AppManager.VrPlatform != BRITENEX.Controls.VRPlatform.HTC_VIVE
        && AppManager.VrPlatform != BRITENEX.Controls.VRPlatform.OCULUS_RIFT)
        {
            Destroy(this);
            return;
        }

        var runningPlatform = UnityEngine.Application.platform;
        _animator = GetComponent<Animator>();

        // This block does not check _isMine, so non-local hands on a Windows Vive or Rift machine
        // also fetch tracked objects or build the clip.
        if ((runningPlatform == RuntimePlatform.WindowsEditor || runningPlatform == RuntimePlatform.WindowsPlayer)
        && (AppManager.VrPlatform == BRITENEX.Controls.VRPlatform.OCULUS_RIFT || AppManager.VrPlatform == BRITENEX.Controls.VRPlatform.HTC_VIVE))
        {
            if (AppManager.VrPlatform == BRITENEX.Controls.VRPlatform.HTC_VIVE)
            {
                // Without a SteamVR controller manager there are no tracked indices to read, so
                // the component is removed.
                var tracker = FindObjectOfType<SteamVR_ControllerManager>();
                if (tracker == null)
                {
                    Destroy(this);
                    return;
                }
                _leftViveObject = tracker.left.GetComponent<SteamVR_TrackedObject>();
                _rightViveObject = tracker.right.GetComponent<SteamVR_TrackedObject>();
            }
            else
            {
                // The 30 samples alternate between 0 and 120, and the clip is then rebuilt from
                // that sample array at its full length.
                int hapticCount = 30;
                _hapticClip = new OVRHapticsClip(hapticCount);

                for (int i = 0; i < hapticCount; i++)
                {
                    _hapticClip.Samples[i] = (i % 2) == 0 ? (byte)0 : (byte)120;
                }
                _hapticClip = new OVRHapticsClip(_hapticClip.Samples, _hapticClip.Samples.Length);
            }

            // Once setup succeeds, the controller models are hidden and both hands are forced to
            // idle.
            _leftController.SetActive(false);
            _rightController.SetActive(false);
            _animator.SetTrigger(RIGHT_IDLE);
            _animator.SetTrigger(LEFT_IDLE);
        }
    }

    void Update()
    {
        // Repeats Start's check every frame, so it also catches VrPlatform or IsMine changing
        // after Start.
        if (_isMine 
        && AppManager.VrPlatform != BRITENEX.Controls.VRPlatform.HTC_VIVE 
        && AppManager.VrPlatform != BRITENEX.Controls.VRPlatform.OCULUS_RIFT)
        {
            Destroy(this);
            return;
        }

        bool leftThumbUp = false;
        bool rightThumbUp = false;
        bool leftIndexUp = false;
        bool rightIndexUp = false;
        bool leftFist = false;
        bool rightFist = false;

        // On the local path the mask is cleared and rebuilt from scratch every frame.
        if (_isMine && (AppManager.VrPlatform == BRITENEX.Controls.VRPlatform.HTC_VIVE || AppManager.VrPlatform == BRITENEX.Controls.VRPlatform.OCULUS_RIFT))
        {
            _animationMask = 0;
            if (AppManager.VrPlatform == BRITENEX.Controls.VRPlatform.HTC_VIVE)
            {
                SteamVR_Controller.Device device = SteamVR_Controller.Input((int)_leftViveObject.index);
                // On the Vive, a finger counts as raised when the trigger is not pressed and the
                // thumb when the touchpad is not touched; a pressed grip means a fist.
                leftIndexUp = !device.GetPress(SteamVR_Controller.ButtonMask.Trigger);
                leftFist = device.GetPress(SteamVR_Controller.ButtonMask.Grip);
                leftThumbUp = !device.GetTouch(SteamVR_Controller.ButtonMask.Axis0);

                device = SteamVR_Controller.Input((int)_rightViveObject.index);
                rightIndexUp = !device.GetPress(SteamVR_Controller.ButtonMask.Trigger);
                rightFist = device.GetPress(SteamVR_Controller.ButtonMask.Grip);
                rightThumbUp = !device.GetTouch(SteamVR_Controller.ButtonMask.Axis0);
            }
            else
            {
                // On the Rift, thumb and index use near-touch sensing rather than presses, while
                // the fist uses the hand trigger button.
                leftThumbUp = !OVRInput.Get(OVRInput.NearTouch.PrimaryThumbButtons, OVRInput.Controller.LTouch);
                rightThumbUp = !OVRInput.Get(OVRInput.NearTouch.PrimaryThumbButtons, OVRInput.Controller.RTouch);
                leftIndexUp = !OVRInput.Get(OVRInput.NearTouch.PrimaryIndexTrigger, OVRInput.Controller.LTouch);
                rightIndexUp = !OVRInput.Get(OVRInput.NearTouch.PrimaryIndexTrigger, OVRInput.Controller.RTouch);
                leftFist = OVRInput.Get(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.LTouch);
                rightFist = OVRInput.Get(OVRInput.Button.PrimaryHandTrigger, OVRInput.Controller.RTouch);
            }

            // For example, left thumb up and right fist alone give 1 + 32 = 33.
            _animationMask |= System.Convert.ToInt32(leftThumbUp) << 0;
            _animationMask |= System.Convert.ToInt32(rightThumbUp) << 1;
            _animationMask |= System.Convert.ToInt32(leftIndexUp) << 2;
            _animationMask |= System.Convert.ToInt32(rightIndexUp) << 3;
            _animationMask |= System.Convert.ToInt32(leftFist) << 4;
            _animationMask |= System.Convert.ToInt32(rightFist) << 5;
        }
        else
        {
            // Decodes the same bits, so a mask of 33 sets only leftThumbUp and rightFist.
            leftThumbUp = (_animationMask & 1) != 0;
            rightThumbUp = (_animationMask & 2) != 0;
            leftIndexUp = (_animationMask & 4) != 0;
            rightIndexUp = (_animationMask & 8) != 0;
            leftFist = (_animationMask & 16) != 0;
            rightFist = (_animationMask & 32) != 0;
        }


        // The first nonzero mask while the left controller model is still shown hides both models
        // and forces idle; this does not repeat unless the left model is shown again.
        if (_animationMask != 0 && _leftController.activeSelf)
        {
            _leftController.SetActive(false);
            _rightController.SetActive(false);
            _animator.SetTrigger(RIGHT_IDLE);
            _animator.SetTrigger(LEFT_IDLE);
        }

        // The bools are rewritten every frame from the current input or mask.
        _animator.SetBool(RIGHT_INDEX, rightIndexUp);
        _animator.SetBool(RIGHT_THUMB, rightThumbUp);
        _animator.SetBool(RIGHT_FIST, rightFist);
        
        _animator.SetBool(LEFT_INDEX, leftIndexUp);
        _animator.SetBool(LEFT_THUMB, leftThumbUp);
        _animator.SetBool(LEFT_FIST, leftFist);
    }

    /// <summary>
    /// Only the local player's controllers vibrate. The Vive path pulses at strength 3999 for 0.02
    /// s, and the Rift path plays the prebuilt clip, preempting whatever that channel was playing.
    /// </summary>
    public void LeftHaptic()
    {
        if (!_isMine) return;

        if (AppManager.VrPlatform == BRITENEX.Controls.VRPlatform.HTC_VIVE)
        {
            var controller = SteamVR_Controller.Input((int)_leftViveObject.index);
            StartCoroutine(LongVibration(.02f, 3999, controller));
        }
        else if (AppManager.VrPlatform == BRITENEX.Controls.VRPlatform.OCULUS_RIFT)
        {
            var hapticChannel = OVRHaptics.LeftChannel;
            hapticChannel.Preempt(_hapticClip);
        }
    }

    public void RightHaptic()
    {
        if (!_isMine) return;

        if (AppManager.VrPlatform == BRITENEX.Controls.VRPlatform.HTC_VIVE)
        {
            SteamVR_Controller.Device device = SteamVR_Controller.Input((int)_rightViveObject.index);
            StartCoroutine(LongVibration(.02f, 3999, device));
        }
        else if (AppManager.VrPlatform == BRITENEX.Controls.VRPlatform.OCULUS_RIFT)
        {
            var hapticChannel = OVRHaptics.RightChannel;
            hapticChannel.Preempt(_hapticClip);
        }
    }

    /// <summary>
    /// Sends a pulse every frame until the summed frame times reach length; at 90 fps with 0.02 s
    /// that is two pulses, at 0 and about 0.011 s.
    /// </summary>
    IEnumerator LongVibration(float length, ushort strength, SteamVR_Controller.Device device)
    {
        for (float i = 0; i < length; i += Time.deltaTime)
        {
            device.TriggerHapticPulse(strength);
            yield return null;
        }
    }
}
}
