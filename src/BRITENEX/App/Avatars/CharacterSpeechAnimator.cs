/*
 * Moves a character's mouth to match its playing audio. Each LateUpdate takes the RMS of the
 * latest 1024 output samples from channel 0 and scales it into a loudness value. That value either
 * rotates the jaw bone or drives the face's first blend shape, depending on whether Start found a
 * SkinnedMeshRenderer.
 */
using UnityEngine;

namespace BRITENEX.App.Avatars
{
    public class CharacterSpeechAnimator : MonoBehaviour
    {

        [SerializeField] Transform _jaw;
        [SerializeField] AudioSource _audioSource;

        private Quaternion _defaultRotation;
        private float _loudnessValue;

        private float[] _clipSampleData = new float[1024];
        private SkinnedMeshRenderer _faceSkinnedMeshRenderer;

        void Start()
        {
            _audioSource.Play();
            // On a Windows player the renderer is never looked up, which selects jaw rotation in
            // LateUpdate; elsewhere, a jaw object without a SkinnedMeshRenderer also falls back to
            // rotation.
            if (AppManager.EditorPlatformUtil.platform == RuntimePlatform.WindowsPlayer)
            {
                _defaultRotation = _jaw.rotation;
            }
            else
            {
                _faceSkinnedMeshRenderer = _jaw.GetComponent<SkinnedMeshRenderer>();
            }
        }

        private void LateUpdate()
        {
            _loudnessValue = 0f;

            _audioSource.GetOutputData(_clipSampleData, 0);
            int updateAmount = 1024;
            // For example, an RMS of 0.02 gives a loudness of 0.3.
            _loudnessValue = ComputeRMS(_clipSampleData, 0, ref updateAmount) * 15f;

            if (_faceSkinnedMeshRenderer == null)
            {
                // A loudness of 0.3 gives 7.5 degrees. At 15 degrees or more (loudness 0.6 and
                // above) the jaw keeps its previous angle rather than opening further.
                var jawAngle = _loudnessValue * 25;
                if (jawAngle < 15)
                {
                    _jaw.localRotation = Quaternion.Euler(0, jawAngle, 0);
                }
            }
            else
            {
                // A loudness of 0.3 gives a weight of 90.
                _faceSkinnedMeshRenderer.SetBlendShapeWeight(0, _loudnessValue * 300);
            }
        }


        /// <summary>
        /// Clamps length to the samples left after offset and writes the clamped value back through
        /// ref; for example, offset 1000 with length 100 on a 1024 buffer becomes 24.
        /// </summary>
        public static float ComputeRMS(float[] buffer, int offset, ref int length)
        {
            float acc = 0;
            if (offset + length > buffer.Length)
            {
                length = buffer.Length - offset;
            }
            for (int i = 0; i < length; ++i)
            {
                float sample = buffer[offset];
                acc += sample * sample;
                ++offset;
            }
            return Mathf.Sqrt(acc / length);
        }

        // dB = 20log10 RMS or dB = 10log10 power
        public static float ComputeDB(float[] buffer, int offset, ref int length)
        {
            // An RMS of 0.1 gives -20 dB.
            float rms = ComputeRMS(buffer, offset, ref length);
            return 20 * Mathf.Log10(rms);
        }
    }
}
