/*
 * Shows one character of a typed code, with an underscore placeholder that is visible only while
 * the character is null or empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BRITENEX.App.MovieNightEvents
{
    public class RedeemCodeCharacter : MonoBehaviour
    {
        [SerializeField] private Text _characterText;
        [SerializeField] private Text _underScoreText;

        public string Character
        {
            get { return _characterText.text; }
            set
            {
                _characterText.text = value;
                _underScoreText.gameObject.SetActive(string.IsNullOrEmpty(value));
            }
        }
    }
}
