/*
 * Fills a phone-style status bar with the clock, the connection type and signal level, the battery
 * level and charging state, and the player count of the current network room. The platform decides
 * what runs. On Windows the connection area is made taller and the battery part is destroyed. On
 * iPhone and Android all three refresh loops run. On any other platform the object switches itself
 * off. The loops are coroutines that each refresh once a minute; their handles stop OnEnable from
 * starting a second copy, and OnDisable clears them so the next enable starts them again. The
 * player count is refreshed from Photon room callbacks rather than on a timer.
 */
using System;
using System.Collections;
using System.Text;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BRITENEX.App.UI
{
    public sealed class UIPhonePanel : MonoBehaviour
    {
        private const string LABEL_EDGE = "Edge";
        private const string LABEL_3G = "3G";
        private const string LABEL_4G = "4G";
        private const string LABEL_WIFI = "Wifi";
        private const string LABEL_NO_SIGNAL = "x";
        private const string DATE_FORMAT = "{0} {1:dd}/{1:MM}";
        private const string DAY_NAME_FORMAT = "{0:ddd}";
        private const string HOUR_FORMAT = "{0:HH:mm}";
        private const string BATTERY_PERCENTAGE_FORMAT = "{0} %";

        private const string SIGNAL_FIELD = "signal";
        private const string PERCENTAGE_FIELD = "percentage";
        private const string CHARGING_FIELD = "charging";
        private const string LIVE_PLAYER_TEXT = "live player";

        /// <summary>
        /// One WaitForSeconds instance is shared by every refresh loop and every instance of this
        /// panel. Each loop waits 60 seconds between updates, so the clock can lag real time by up
        /// to a minute.
        /// </summary>
        private const int RESFRESH_TIME = 60; // in seconds
        private static WaitForSeconds wait = new WaitForSeconds(RESFRESH_TIME);

        [SerializeField]
        private GameObject _batteryStatus;

        [SerializeField]
        private RectTransform _connexionStatus;

        [SerializeField]
        private Text _hour;
        
        [SerializeField]
        private Text _livePlayersText;

        [SerializeField]
        private Text _roomNameText;

        [SerializeField]
        private Text _publicPrivateText;

        [SerializeField]
        private Text _sceneTypeText;

        [SerializeField]
        private Text _eventText;

        [SerializeField]
        private Text _masterText;

        [SerializeField]
        private Text _batteryPct;

        [SerializeField]
        private Text _dataStatus;
        
        [SerializeField]
        private Animator _batteryCharging;

        [SerializeField]
        private Animator _batteryIcon;

        [SerializeField]
        private Animator _dataIcon;

        /// <summary>
        /// Fixed French culture used to format the clock, whatever the device's own culture is.
        /// </summary>
        private System.Globalization.CultureInfo _cultureInfo;

        private Coroutine _coroutineDateTime;
        private Coroutine _coroutineConnexionInfo;
        private Coroutine _coroutineBatteryLevel;

        private void Awake()
        {
            _cultureInfo = new System.Globalization.CultureInfo("fr-FR");

            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer: // computer windows
                case RuntimePlatform.WindowsEditor:

                    // The connection area is doubled in height to fill the space of the destroyed
                    // battery status; OnEnable also never starts the battery loop on Windows.
                    _connexionStatus.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _connexionStatus.rect.height * 2f);
                    Destroy(_batteryStatus);
                    break;

                case RuntimePlatform.IPhonePlayer: // phone
                case RuntimePlatform.Android:
                    this.gameObject.SetActive(true);
                    break;

                default:
                    // Unsupported platform: the panel is switched off.
                    this.gameObject.SetActive(false);
                    break;
            }
        }

        private void OnEnable()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer: // computer windows
                case RuntimePlatform.WindowsEditor:

                    // The null checks keep a repeated enable from starting duplicate loops while a
                    // handle is still held.
                    if (_coroutineDateTime == null)
                    _coroutineDateTime = StartCoroutine(UpdateDateTime());

                    if (_coroutineConnexionInfo == null)
                    _coroutineConnexionInfo = StartCoroutine(UpdateConnexionInfo());

                    break;

                case RuntimePlatform.IPhonePlayer: // phone
                case RuntimePlatform.Android:
                    if (_coroutineDateTime == null)
                    _coroutineDateTime = StartCoroutine(UpdateDateTime());

                    if (_coroutineConnexionInfo == null)
                    _coroutineConnexionInfo = StartCoroutine(UpdateConnexionInfo());

                    if (_coroutineBatteryLevel == null)
                    _coroutineBatteryLevel = StartCoroutine(UpdateBatteryLevel());
                    break;

                default:
                    this.gameObject.SetActive(false);
                    break;
            }
        }

        private void OnDisable()
        {
            // StopAllCoroutines ends the loops, but the handles would still be non-null; clearing
            // them lets OnEnable start fresh loops next time.
            StopAllCoroutines();
            _coroutineBatteryLevel = null;
            _coroutineConnexionInfo = null;
            _coroutineDateTime = null;
        }

        private IEnumerator UpdateBatteryLevel()
        {
            while (true)
            {
                float batteryPct = DeviceUtils.Instance.GetBatteryLevel();
                // The level is a fraction, so 0.5 shows as "50 %", while the animator's percentage
                // parameter gets the raw 0.5.
                _batteryPct.text = string.Format(BATTERY_PERCENTAGE_FORMAT, batteryPct * 100f);
                _batteryIcon.SetFloat(PERCENTAGE_FIELD, batteryPct);
                _batteryCharging.SetBool(CHARGING_FIELD, DeviceUtils.Instance.IsBatteryCharging());
                yield return wait;
            }
        }

        private IEnumerator UpdateDateTime()
        {
            while (true)
            {
                // "HH" is the 24-hour clock, so 14:05 shows as "14:05".
                _hour.text = string.Format(_cultureInfo, HOUR_FORMAT, DateTime.Now);
                yield return wait;
            }
        }

        private IEnumerator UpdateConnexionInfo()
        {
            while (true)
            {
                var connectivityType = DeviceUtils.Instance.GetConnnectivityType();
                switch (connectivityType)
                {
                    case DeviceConnectivityType.MOBILE_EDGE:
                        _dataStatus.text = LABEL_EDGE;
                        // Every mobile data type drives the signal icon at level 4; only Wi-Fi
                        // reports a measured strength.
                        _dataIcon.SetInteger(SIGNAL_FIELD, 4);
                        break;

                    case DeviceConnectivityType.MOBILE_3G:
                        _dataStatus.text = LABEL_3G;
                        _dataIcon.SetInteger(SIGNAL_FIELD, 4);
                        break;

                    case DeviceConnectivityType.MOBILE_4G:
                        _dataStatus.text = LABEL_4G;
                        _dataIcon.SetInteger(SIGNAL_FIELD, 4);
                        break;

                    case DeviceConnectivityType.WIFI:
                        _dataStatus.text = LABEL_WIFI;
                        _dataIcon.SetInteger(SIGNAL_FIELD, DeviceUtils.Instance.GetWifiStrength());
                        break;

                    default:
                        // Any other connectivity value shows "x" with the icon at level 0.
                        _dataStatus.text = LABEL_NO_SIGNAL;
                        _dataIcon.SetInteger(SIGNAL_FIELD, 0);
                        break;
                }

                yield return wait;
            }
        }

        /// <summary>
        /// Photon calls this on joining a room, and the next two handlers when another player joins
        /// or leaves, so the count stays current without polling.
        /// </summary>
        void OnJoinedRoom()
        {
            RefreshPlayers();
        }

        void OnPhotonPlayerConnected(PhotonPlayer player)
        {
            RefreshPlayers();
        }

        void OnPhotonPlayerDisconnected(PhotonPlayer player)
        {
            RefreshPlayers();
        }

        void OnLeftRoom()
        {
            // Leaving the room clears the count and the room name instead of leaving stale values
            // on screen.
            _livePlayersText.text = string.Empty;
            _roomNameText.text = string.Empty;
        }

        private void RefreshPlayers()
        {
            // The "s" is added only above one player: 3 of 8 gives "3/8 live players", and 1 of 8
            // gives "1/8 live player".
            StringBuilder sb = new StringBuilder(LIVE_PLAYER_TEXT);
            if (PhotonNetwork.room.PlayerCount > 1)
            {
                sb.Append("s");
            }
            _livePlayersText.text = string.Format("{0}/{1} {2}",
                PhotonNetwork.room.PlayerCount,
                PhotonNetwork.room.MaxPlayers,
                sb);
        }
    }
}
