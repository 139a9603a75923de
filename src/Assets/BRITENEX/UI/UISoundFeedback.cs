/*
 * Plays UI audio feedback, a short sound when the pointer enters the element and another when it
 * is clicked, both scaled by the global listener volume. Awake picks the AudioSource: first the
 * one on this object, then the one on the hierarchy root, else a newly added one. OnEnable replays
 * that source's own clip, if it has one, each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.BRITENEX.UI
{
    internal class UISoundFeedback : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler {

        [Header("Audio Feedback"), SerializeField]
        private AudioClip hoverSound;
        [SerializeField]
        private AudioClip clickSound;

        [SerializeField]
        private float hoverVolume = 0.03f;
        [SerializeField]
        private float clickVolume = 0.06f;

        private static float ONENABLE_SOUND_VOLUME = 0.2f;

        private AudioSource _audioSource;

        public void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            if (_audioSource == null) {
                // Falling back to the root's AudioSource lets several feedback components share
                // one source, and the volume set below then applies to that shared source.
                _audioSource = transform.root.GetComponent<AudioSource>();
            }

            // worst case : create one
            if (_audioSource == null) {
                _audioSource = gameObject.AddComponent<AudioSource>();
            }

            _audioSource.volume = ONENABLE_SOUND_VOLUME;
        }

        public void OnEnable()
        {
            if (_audioSource.clip != null) {
                _audioSource.volume = AudioListener.volume * ONENABLE_SOUND_VOLUME;
                _audioSource.Play();
            }
        }

        public void OnPointerClick(PointerEventData eventData) {
            if (clickSound != null) {
                // Example: clickVolume 0.06 with a listener volume of 0.5 plays the clip at 0.03.
                _audioSource.PlayOneShot(clickSound, clickVolume * AudioListener.volume);
            }
        }

        public void OnPointerEnter(PointerEventData eventData) {
            if (hoverSound != null) {
                _audioSource.PlayOneShot(hoverSound, hoverVolume * AudioListener.volume);
            }
        
        }
    }
}
