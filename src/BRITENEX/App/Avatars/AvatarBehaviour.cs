/*
 * Turns an avatar toward the player's camera while a pointer is over it, and back toward the
 * screen object when the pointer leaves; it starts out facing the screen. The camera and screen
 * transforms are found once by tag in Start. Every turn runs as a coroutine stored in one field,
 * so a new turn stops the previous one before it begins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BRITENEX.App.Avatars
{
    public class AvatarBehaviour : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Transform _cameraTransform;
        private Transform _screenTransform;

        /// <summary>
        /// Holds the running turn; both look methods stop it first so two turns never fight over
        /// the rotation.
        /// </summary>
        private Coroutine _rotationCoroutine;

        private const float HEAD_ROTATION_SPEED = 1.0F;

        private void Start()
        {
            _cameraTransform = GameObject.FindGameObjectWithTag("MainCamera").transform;
            _screenTransform = GameObject.FindGameObjectWithTag("ScreenManager").transform;
            LookAtScreen();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            LookAtPlayer();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            LookAtScreen();
        }

        private void LookAtScreen()
        {
            if (_rotationCoroutine != null)
            {
                StopCoroutine(_rotationCoroutine);
                _rotationCoroutine = null;
            }
            _rotationCoroutine = StartCoroutine(SmoothLookAt(_screenTransform.position, HEAD_ROTATION_SPEED));
        }

        private void LookAtPlayer()
        {
            if (_rotationCoroutine != null)
            {
                StopCoroutine(_rotationCoroutine);
                _rotationCoroutine = null;
            }
            _rotationCoroutine = StartCoroutine(SmoothLookAt(_cameraTransform.position, HEAD_ROTATION_SPEED));
        }

        private IEnumerator SmoothLookAt(Vector3 point, float speed)
        {
            // The target direction is fixed when the turn starts, so a camera or screen that moves
            // during the turn is not followed.
            Vector3 direction = point - transform.position;
            Quaternion toRotationFwd = Quaternion.identity;
            toRotationFwd.SetLookRotation(direction, Vector3.up);
            var lerp = 0f;
            while (lerp < 1)
            {
                yield return null;
                // lerp grows by speed times the fixed timestep once per rendered frame, so with
                // speed 1 and a 0.02 timestep the loop ends after 50 frames. Lerping from the
                // current rotation each frame makes the turn ease out near the end.
                lerp += speed * Time.fixedDeltaTime;
                transform.rotation = Quaternion.Lerp(transform.rotation, toRotationFwd, lerp);
            }
        }
    }
}
