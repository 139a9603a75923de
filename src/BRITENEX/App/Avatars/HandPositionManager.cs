/*
 * Places a hand at positions and rotations pushed in through DestPos and DestRot, each of which
 * re-evaluates the hand at once. A zero position hides the hand's geometry, which is its first
 * child. A hand that stays within a millimetre for over four seconds of real time is hidden too,
 * and any movement shows it again.
 */
using UnityEngine;

namespace BRITENEX.App.Avatars
{
public class HandPositionManager : MonoBehaviour
{
    [SerializeField] private Vector3 _handCorrection;
    private Quaternion _qhandCorrection;

    private Vector3 _destPos = Vector3.zero;
    private Quaternion _destRot = Quaternion.identity;

    private float _stoppedMovingTimer;
    private bool _stoppedMoving;
    private GameObject _geometry;

    public Vector3 DestPos { get { return _destPos; } set { _destPos = value; UpdateHandPos();}}
    public Quaternion DestRot { get { return _destRot; } set { _destRot = value; UpdateHandPos(); }}

    void Start()
    {
        _qhandCorrection = Quaternion.Euler(_handCorrection);
        _geometry = transform.GetChild(0).gameObject;
    }

    public void DisableHand()
    {
        // DisableHand can run before Start, so the child is fetched here if needed.
        if (_geometry == null) _geometry = transform.GetChild(0).gameObject;
        _geometry.SetActive(false);
    }

    private void UpdateHandPos() 
    {
        // Vector3.zero is treated as having no position.
        if (_destPos == Vector3.zero) 
        {
            DisableHand();
            return;
        }

        if (Vector3.Distance(transform.position, _destPos) < 0.001f)
        {
            if (!_stoppedMoving)
            {
                _stoppedMoving = true;
                _stoppedMovingTimer = Time.realtimeSinceStartup;
            }

            // The timer is only checked when a setter runs: a stop noticed at 10 s hides the hand
            // on the first setter call after 14 s.
            if (Time.realtimeSinceStartup - _stoppedMovingTimer > 4f)
            {
                DisableHand();
            }
        }
        else
        {
            _stoppedMovingTimer = 0;
            _stoppedMoving = false;
            _geometry.SetActive(true);
            transform.position = _destPos;
            // The Euler correction is multiplied after the destination rotation, so it acts in the
            // hand's local frame.
            transform.rotation = _destRot * _qhandCorrection;
        }
    }
}
}
