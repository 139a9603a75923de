/*
 * Controls the particle system on the same GameObject through two independent flags: IsRunning
 * starts or stops the effect, and IsPaused freezes it. Particles play only while running and not
 * paused. The particle system is looked up in Awake, so neither setter can be used before Awake
 * has run.
 */
using UnityEngine;
using UnityEngine.PlayerLoop;

namespace BRITENEX.App.Managers
{
    public class TheaterProjectorLightShaft : MonoBehaviour
    {
        private ParticleSystem _mainParticleSystem;

        private bool _isPaused;

        public bool IsPaused
        {
            get { return _isPaused; }
            set
            {
                // Assigning the current value again does nothing, so repeated assignments do not
                // restart the particles.
                if (_isPaused == value) return;

                _isPaused = value;

                // Unpausing while IsRunning is false starts nothing; the effect then begins only
                // when IsRunning is set to true.
                if (_isPaused)
                    _mainParticleSystem.Pause();
                else if (IsRunning)
                    _mainParticleSystem.Play();
            }
        }

        private bool _isRunning;

        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                if (_isRunning == value) return;

                _isRunning = value;

                if (_isRunning)
                {
                    if (!_isPaused) _mainParticleSystem.Play();
                }
                else
                {
                    _mainParticleSystem.Play();
                    _mainParticleSystem.Stop();
                }
            }
        }
        
        void Awake()
        {
            _mainParticleSystem = GetComponent<ParticleSystem>();
        }
    }
}
