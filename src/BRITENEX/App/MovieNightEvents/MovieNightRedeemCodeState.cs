/*
 * Collects a six-character event code through an on-screen keyboard, validates it with the server
 * and routes to the live or VOD state for that event. On activation, a code already stored in
 * PlayerPrefs for the event is checked silently while the form stays hidden. Only when no code is
 * stored does the form open, attach its handlers and shift the keyboard. Each key fills the next
 * RedeemCodeCharacter slot, and the submit button unlocks at exactly six characters. A valid code
 * is saved for reuse, while a rejected one is removed and the form is reset behind an error popup.
 */
using System.Collections.Generic;
using HeathenEngineering.UIX;
using System;
using UnityEngine.Events;
using BRITENEX.App.UI;
using BRITENEX.StateManager;
using BRITENEX.Controls;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BRITENEX.App.MovieNightEvents.DataModel;

namespace BRITENEX.App.MovieNightEvents
{
    public class MovieNightRedeemCodeState : UIState<UIBehaviour>
    {
        private static MovieNightRedeemCodeState _instance;

        /// <summary>
        /// Prefix of the per-event PlayerPrefs key; the event ID is appended to it, so each event
        /// keeps its own stored code.
        /// </summary>
        private const string REDEEM_CODE_PLAYER_PREF = "Event ";
        private const int REDEEM_CODE_LENGTH = 6;

        [SerializeField] private Button _submitButton;
        [SerializeField] private Keyboard _keyboard;

        private string _redeemCode = string.Empty;
        private string _playerPrefKey;
        private RedeemCodeCharacter[] _redeemCodeCharacters;

        /// <summary>
        /// Records whether the submit and keyboard handlers are attached, so reopening the form
        /// never attaches them twice.
        /// </summary>
        private bool _isSubscribed;

        public static MovieNightRedeemCodeState Instance
        {
            get
            {
                if (_instance == null)
                {
                    var instanceObject = (GameObject) Instantiate(Resources.Load(@"UI/Prefabs/UI-PR_MovieNightRedeemCodeState"), UISceneManager.Instance.transform);
                    _instance = instanceObject.GetComponent<MovieNightRedeemCodeState>();
                    VRInputManager.CurrentInputModule.UpdateAllRaycasters(_instance.gameObject);
                }
                return _instance;
            }
        }

        public MovieNightEvent MovieNightEvent { get; set; }

        public override void OnActivate()
        {
            // Hidden first so nothing shows while a stored code is being checked;
            // OpenRedeemCodeForm makes it visible again.
            gameObject.SetActive(false);

            _playerPrefKey = REDEEM_CODE_PLAYER_PREF + MovieNightEvent.ID;

            if (PlayerPrefs.HasKey(_playerPrefKey))
            {
                CheckRedeemCode(PlayerPrefs.GetString(_playerPrefKey));
            }
            else
            {
                OpenRedeemCodeForm();
            }
        }

        public override void OnReload()
        {
            // Reloading leaves this state by popping it off the stack.
            StateManager.StateManager.Instance.PopState();
        }

        public override void OnMoveNext()
        {
            CloseRedeemCodeForm();
        }

        public override void OnMovePrevious()
        {
            CloseRedeemCodeForm();
        }

        private void OpenRedeemCodeForm()
        {
            // Base activation runs here rather than in OnActivate, so the state goes through it
            // only when the form is actually shown.
            base.OnActivate();
            gameObject.SetActive(true);

            if (!_isSubscribed)
            {
                _submitButton.onClick.AddListener(OnSubmitButtonClicked);
                _keyboard.KeyboardKeyPressed += OnKeyboardKeyPressed;

                _isSubscribed = true;
            }

            // Slots come back in hierarchy order, and that order is the order in which typed
            // characters fill them.
            _redeemCodeCharacters = GetComponentsInChildren<RedeemCodeCharacter>();

            _keyboard.useShiftToggle = true;
            // Starting shifted means the shifted glyphs are read by default; letters are
            // uppercased either way.
            _keyboard.state = KeyboardState.Shifted;
        }

        private void CloseRedeemCodeForm()
        {
            _submitButton.onClick.RemoveListener(OnSubmitButtonClicked);
            _keyboard.KeyboardKeyPressed -= OnKeyboardKeyPressed;

            gameObject.SetActive(false);

            _isSubscribed = false;

            // Null until the form has opened once; the loop expects at least six slots.
            if (_redeemCodeCharacters != null)
            {
                for (int i = 0; i < REDEEM_CODE_LENGTH; i++)
                {
                    _redeemCodeCharacters[i].Character = string.Empty;
                }
            }

            if (!string.IsNullOrEmpty(_redeemCode))
            {
                _redeemCode = _redeemCode.Remove(0, _redeemCode.Length);
            }
        }

        private void OnKeyboardKeyPressed(object sender, KeyboardKey key)
        {
            var keyCode = key.ToKeyCode();
            
            // Modifier keys change the keyboard state but add no character.
            if(keyCode == KeyCode.LeftShift || keyCode == KeyCode.AltGr)
            {
                return;
            }

            if (keyCode == KeyCode.Backspace)
            {
                if (_redeemCode.Length <= 0)
                {
                    return;
                }

                // Index of the last typed character, for example 2 after AB7; its slot is blanked
                // and the character is cut from the code.
                var currentChar = _redeemCode.Length - 1;

                _redeemCodeCharacters[currentChar].Character = string.Empty;
                _redeemCode = _redeemCode.Remove(currentChar);
            }
            else
            {
                // Once six characters are in, further keys are dropped.
                if (_redeemCode.Length >= REDEEM_CODE_LENGTH)
                {
                    return;
                }

                var keyboard = sender as Keyboard;
                if (keyboard != null)
                {
                    string key2;
                    // The glyph for the keyboard's current state is used, and any state other than
                    // normal or shifted falls back to the normal glyph.
                    switch (keyboard.state)
                    {
                        case KeyboardState.Normal:
                            key2 = key.keyGlyph.normalString;
                            break;
                        case KeyboardState.Shifted:
                            key2 = key.keyGlyph.shiftedString;
                            break;
                        default:
                            key2 = key.keyGlyph.normalString;
                            break;
                    }
                    key2 = key2.ToUpper();

                    // The next free slot sits at the current code length, for example index 5
                    // after AB12C; typing d there shows D and brings the code to six characters.
                    _redeemCodeCharacters[_redeemCode.Length].Character = key2;

                    _redeemCode += _redeemCode.Length < REDEEM_CODE_LENGTH ? key2 : null;
                }
            }

            // Recomputed after every key, so a backspace from six characters locks the submit
            // button again.
            _submitButton.interactable = _redeemCode.Length == REDEEM_CODE_LENGTH;
        }

        private void OnSubmitButtonClicked()
        {
            CheckRedeemCode(_redeemCode);
        }

        private void CheckRedeemCode(string redeemCode)
        {
            // Used both for a stored code and for a submitted one; the callback reports whether
            // the code is valid and when the rental expires.
            MovieNightManager.Instance.EventsBriteNexData.CheckRedeemCode(MovieNightEvent.ID.ToString(), redeemCode, (result, expiresAt) =>
            {
                if (result)
                {
                    // Saving under the per-event key lets the next activation skip the form.
                    PlayerPrefs.SetString(_playerPrefKey, redeemCode);
                    PlayerPrefs.Save();
                    
                    MovieNightEvent.ExpiresAt = expiresAt;

                    // For event types other than live or vod, the code is saved but no state is
                    // pushed.
                    if (MovieNightEvent.EventType == "live")
                    {
                        StateManager.StateManager stateManager = StateManager.StateManager.Instance;

                        MovieNightEventIdlingState state = MovieNightEventIdlingState.Instance;
                        state.MovieNightEvent = MovieNightEvent;
                        state.RedeemCode = redeemCode;

                        stateManager.PushState(state);
                    }
                    else if (MovieNightEvent.EventType == "vod")
                    {
                        StateManager.StateManager stateManager = StateManager.StateManager.Instance;

                        MovieNightVODDescriptionState state = MovieNightVODDescriptionState.Instance;
                        state.MovieNightEvent = MovieNightEvent;
                        state.RedeemCode = redeemCode;

                        stateManager.PushState(state);
                    }
                }
                else
                {
                    PopupManager.Instance.ShowPopup("Validation", "Code n'existe pas dans la base ou a déjà été utilisé. Veuillez essayer un autre code.",
                        () =>
                        {
                            // Closing and then reopening empties every slot and the typed code,
                            // and attaches the handlers exactly once again.
                            CloseRedeemCodeForm();
                            OpenRedeemCodeForm();
                        }, "OK", null, string.Empty);

                    // Removing a rejected stored code makes the next activation open the form
                    // instead of checking the same code again.
                    if (PlayerPrefs.HasKey(_playerPrefKey))
                    {
                        PlayerPrefs.DeleteKey(_playerPrefKey);
                    }
                }
            });
        }
    }
}
