/*
 * Singleton component that follows one movie player. While it is enabled it listens to the
 * player's loaded and stop events. On each load it reapplies the last stored volume and, when the
 * player reports audio spatialization support, starts a coroutine that sends the listener
 * transform's rotation to the player every 0.05 seconds. The end event, destruction or the next
 * load stops that loop. Setting MoviePlayer moves the listeners to the new player, and a missing
 * player disables the component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using BRITENEX.MoviePlayer;
using BRITENEX.Utils;

namespace BRITENEX.Managers
{
    public sealed class SoundManager : Singleton<SoundManager> {

        /// <summary>
        /// Last value given to SetVolume, kept so OnMovieLoaded can apply it again to each newly
        /// loaded movie.
        /// </summary>
        private float _currentSoundVolume = 1.0f;

        private float _leftVolume = DEFAULT_VIDEO_VOLUME;
        private float _rightVolume = DEFAULT_VIDEO_VOLUME;

        const float DEFAULT_VIDEO_VOLUME = 0.6f;

        const float MIN_VOLUME_MISCELLANEOUS = 0.2f;
        const float MAX_VOLUME_MISCELLANEOUS = 0.7f;

        const float MIN_REDUCTION_AMOUNT = 0.08f;
        const float MAX_REDUCTION_AMOUNT = 0.25f;

        const float MIN_WEIGHT_AMOUNT = 0.5f;
        const float MAX_WEIGHT_AMOUNT = 0.75f;

        [SerializeField] MoviePlayerBehaviour _moviePlayerBhv = null;
        [SerializeField] UnityEngine.Audio.AudioMixer _audioMixer = null;
        [SerializeField] Transform _playerTransform = null;

        public MoviePlayerBehaviour MoviePlayer
        {
            get
            {
                return _moviePlayerBhv;
            }
            set
            {
                // A null or destroyed player is never stored; disabling the component runs
                // OnDisable, which detaches the listeners from the player that is still held.
                if (!value)
                {
                    this.enabled = false;
                    return;
                }
                // The listeners move from the previous player to the new one.
                if (isActiveAndEnabled) OnDisable();
                // Order matters: the listeners are removed while the field still points at the old
                // player and added after it points at the new one.
                _moviePlayerBhv = value;
                if (isActiveAndEnabled) OnEnable();
            }
        }

        public UnityEngine.Audio.AudioMixer AudioMixer
        {
            get
            {
                return _audioMixer;
            }
        }


        //Fonctions de base
        void Awake()
        {
            // With no player assigned in the inspector, the component turns itself off and the
            // camera fallback below is skipped.
            if (!_moviePlayerBhv)
            {
                this.enabled = false;
                return;
            }

            if (_playerTransform == null && Camera.main != null)
                _playerTransform = Camera.main.transform;
        }

        void OnEnable()
        {
            if (_moviePlayerBhv)
            {
                _moviePlayerBhv.OnMovieLoadedEvent.AddListener(OnMovieLoaded);
                _moviePlayerBhv.OnMovieStopEvent.AddListener(OnMovieEnded);
            }
        }


        void OnDisable()
        {
            if (_moviePlayerBhv)
            {
                _moviePlayerBhv.OnMovieLoadedEvent.RemoveListener(OnMovieLoaded);
                _moviePlayerBhv.OnMovieStopEvent.RemoveListener(OnMovieEnded);
            }
        }

        void OnDestroy()
        {
            // Ends a running head-rotation loop along with the component.
            StopAllCoroutines();
        }
        //Fin des fonctions de base


        public void SetVolume( float volume)
        {
            // Stored even when no player is set, so the value reaches the next loaded movie
            // through OnMovieLoaded.
            _currentSoundVolume = volume;

            if(_moviePlayerBhv != null)
            {
                _moviePlayerBhv.SetAudioVolume(volume);
            }
        }

        public void OnMovieLoaded()
        {
            // Stops the loop left by a previous movie, so at most one rotation loop runs at a
            // time.
            StopAllCoroutines();

            if (_moviePlayerBhv.IsAudioSpatializationSupported())
            {
                StartCoroutine(UpdateHeadRotation());
            }

            SetVolume(_currentSoundVolume);
        }

        public void OnMovieEnded()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// One shared wait object is reused on every iteration instead of allocating a new one each
        /// tick.
        /// </summary>
        private static WaitForSeconds wait = new WaitForSeconds(0.05f);
        IEnumerator UpdateHeadRotation()
        {
            if (_playerTransform == null)
            {
                // Falls back to the main camera when no transform was assigned.
                _playerTransform = Camera.main.transform;
            }
            if (_playerTransform == null || _moviePlayerBhv == null)
            {
                yield break;
            }
            // Runs until StopAllCoroutines is called; a tick where the transform or player has
            // gone is skipped and the loop keeps waiting.
            while (true)
            {
                yield return wait;
                if (_playerTransform != null)
                {
                    if (_moviePlayerBhv != null)
                    {
                        // Copies the local rotation with y negated, which turns a pure turn about
                        // the Y axis the other way: a 45° yaw (0, 0.383, 0, 0.924) is sent as (0,
                        // -0.383, 0, 0.924).
                        Quaternion q = new Quaternion();
                        q.x = _playerTransform.localRotation.x;
                        q.y = -_playerTransform.localRotation.y;
                        q.z = _playerTransform.localRotation.z;
                        q.w = _playerTransform.localRotation.w;

                        _moviePlayerBhv.SetHeadOrientation(q);
                    }
                }
            }
        }
    }
}
