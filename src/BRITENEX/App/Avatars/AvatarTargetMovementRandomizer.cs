/*
 * Makes a target transform drift around its starting local position by easing toward a random
 * nearby point and picking another once within 0.02 units. The first offset may reach ±0.3 in x
 * and ±0.15 in y; later offsets stay within ±0.2 and ±0.1, and z never changes.
 */
using UnityEngine;

namespace BRITENEX.App.Avatars
{
    public class AvatarTargetMovementRandomizer : MonoBehaviour
    {
        [SerializeField] private Transform _target;

        private float _lerpSpeed;
        Vector3 _startPosition = Vector3.zero;
        Vector3 _targetPos = Vector3.zero;

        void Start()
        {
            _startPosition = _target.localPosition;
            _targetPos = _startPosition;
            _targetPos.x += UnityEngine.Random.Range(-0.3f, 0.3f);
            _targetPos.y += UnityEngine.Random.Range(-0.15f, 0.15f);
        }

        void LateUpdate()
        {
            var lerpDivisor = UnityEngine.Random.Range(0.65f, 0.85f);
            var lerpPos = _target.localPosition;
            if (Vector3.Distance(lerpPos, _targetPos) > 0.02f)
            {
                // Each frame covers deltaTime divided by a freshly rolled 0.65 to 0.85 of the
                // remaining gap. At 60 fps with a divisor of 0.75 that is about 2.2% per frame, so
                // motion slows as the point nears.
                _target.localPosition = Vector3.Lerp(lerpPos, _targetPos, Time.deltaTime / lerpDivisor);
            }
            else
            {
                // Reaching the point costs one frame without movement while the next point is
                // chosen.
                _targetPos = _startPosition;
                _targetPos.x += UnityEngine.Random.Range(-0.2f, 0.2f);
                _targetPos.y += UnityEngine.Random.Range(-0.1f, 0.1f);
            }
        }
    }
}
