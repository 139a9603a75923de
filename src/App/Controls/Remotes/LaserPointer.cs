/*
 * Drives a controller laser. Each frame it polls the active controller's touchpad and index
 * trigger, restyles the laser and pointer materials when that pressed state flips, and casts a ray
 * along this object's forward axis to place a hit marker. A two-point line is then stretched from
 * the ray origin to that marker. The shared pressed flag limits the material writes to
 * transitions, while ray placement runs every frame.
 */
using UnityEngine;
namespace App.Controls.Remotes
{
    public class LaserPointer : MonoBehaviour
    {
        [SerializeField]
        UnityEngine.Material _laserMaterial;
        [SerializeField]
        UnityEngine.Material _pointerMaterial;
        [SerializeField]
        UnityEngine.LineRenderer _laserTrailRenderer;
        [SerializeField]
        UnityEngine.GameObject _hitPointer;
        /// <summary>
        /// Starts false, so the materials keep their authored values until the first press; the
        /// unpressed values are first written on a release.
        /// </summary>
        bool _isPressed = false;
        const string SHADER_PROPERTY_NAME_POWER = "_Power";
        const string SHADER_PROPERTY_NAME_ATTENUATION = "_AlphaAttenuation";
        const float SHADER_PROPERTY_VALUE_ATTENUATION_PRESSED = 0.5f;
        const float SHADER_PROPERTY_VALUE_ATTENUATION_UNPRESSED = 0.3f;
        const float SHADER_PROPERTY_VALUE_POWER_PRESSED = 0.12f;
        const float SHADER_PROPERTY_VALUE_POWER_UNPRESSED = 0f;

        [SerializeField]
        float _distanceFactor = 20.0f;
        [SerializeField]
        float _widthMultiplier = 1.0f;

        public bool IsPressed
        {
            set
            {
                // Comparing first means the four SetFloat calls run once per press or release
                // instead of every frame.
                if (_isPressed != value)
                {
                    _isPressed = value;

                    float shaderPropertyValueAttenuation = _isPressed ? SHADER_PROPERTY_VALUE_ATTENUATION_PRESSED : SHADER_PROPERTY_VALUE_ATTENUATION_UNPRESSED;
                    float shaderPropertyValuePower = _isPressed ? SHADER_PROPERTY_VALUE_POWER_PRESSED : SHADER_PROPERTY_VALUE_POWER_UNPRESSED;

                    _laserMaterial.SetFloat(SHADER_PROPERTY_NAME_ATTENUATION, shaderPropertyValueAttenuation);
                    _laserMaterial.SetFloat(SHADER_PROPERTY_NAME_POWER, shaderPropertyValuePower);

                    _pointerMaterial.SetFloat(SHADER_PROPERTY_NAME_ATTENUATION, shaderPropertyValueAttenuation);
                    _pointerMaterial.SetFloat(SHADER_PROPERTY_NAME_POWER, shaderPropertyValuePower);
                }
            }
        }

        void Update()
        {
            IsPressed = OVRInput.Get(OVRInput.Button.PrimaryTouchpad, OVRInput.Controller.Active) ||
                OVRInput.Get(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active);
            UpdateRay();
        }

        public void UpdateRay()
        {
            Ray ray = new Ray(transform.position, transform.forward);
            RaycastHit hit;
            // With no maximum distance passed, the ray is unbounded.
            bool rayHit = Physics.Raycast(ray, out hit);

            _hitPointer.SetActive(rayHit);

            // On a miss the marker is hidden, but it is still moved _distanceFactor units along
            // the ray (20 by default) because its position is the line's far end below. Its scale
            // and the line width keep whatever the last hit set.
            if (!rayHit) // Nothing hit
            {
                float distanceBetweenRayOriginAndPointer = _distanceFactor;
                _hitPointer.transform.position = ray.origin + ray.direction.normalized * distanceBetweenRayOriginAndPointer;
            }
            else
            {
                _hitPointer.transform.position = hit.point;
                // Size grows slower than distance: a hit 10 units away scales the marker and beam
                // width by 10^0.8, about 6.31, rather than 10.
                float scaleOffset = Mathf.Pow(Vector3.Distance(ray.origin, hit.point), 0.8f);
                _hitPointer.transform.localScale = Vector3.one * scaleOffset;
                _laserTrailRenderer.widthMultiplier = scaleOffset * _widthMultiplier;
            }

            // The line renderer is used as exactly two points, the origin and the marker position.
            _laserTrailRenderer.SetPosition(0, ray.origin);
            _laserTrailRenderer.SetPosition(1, _hitPointer.transform.position);
        }
    }
}
