/*
 * Controls the video screen mesh. It keeps the screen material's shader properties matched to the
 * current video's size and format, shows the screen and enables clicks when a movie loads, and
 * turns this off again when one stops. Pointer enter, exit and click are passed on as UnityEvents.
 * Default layer, scale and position are captured in Start and restored by ResetDefault. When a
 * video's size or format changes, OnScreenResize sends stereo formats to SetStereo and the rest to
 * SetStandardScreen. For stereo without a shared two-eye texture, a child right-eye screen is
 * built once and reused, with the left screen on the left-eye layer and the two materials given
 * different texture offsets.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.XR;

using BRITENEX.DataModel;
using BRITENEX.Utils;

namespace BRITENEX.App.Managers {
  [DisallowMultipleComponent]
  [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider))]
  public sealed class ScreenManager : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {
    /// <summary>
    /// Stereo is used for both top-down and side-by-side layouts.
    /// </summary>
    public enum ScreenState {
      None,
      Standard,
      Stereo
    }
    public enum ScreenType {
      Screen16_9,
      Screen360,
      Screen180
    }

    const string LAYER_NAME_LEFT = "LeftEye";
    const string LAYER_NAME_RIGHT = "RightEye";
    const string SHADER_PROP_NAME_RATIO = "_Ratio";
    const string SHADER_PROP_NAME_IS_STEREO = "_IsStereo";  // Tells the shader if rendered in a panoramic/stereo view or not
    const string SHADER_PROP_NAME_IS_PLAYING = "_IsPlaying";    // Tells the shader if playing in theater mode
    const string SHADER_PROP_NAME_VIDEO_TOP_DOWN = "_IsTopDown";
    const string SHADER_PROP_NAME_VIDEO_SMOOTHSTEP = "_SmoothStep";
    const string SHADER_PROP_NAME_VIDEO_INVERTED = "_Inverted";
    const string SHADER_PROP_NAME_MAINTEXTURE = "_MainTex";

    Renderer _renderer;
    Material _screenMat;
    Material _rightScreenMat;
    GameObject _rightScreen;
    MeshCollider _meshCollider;
    Vector3 _defaultScale = Vector3.one;
    Vector3 _defaultPosition = Vector3.zero;
    int _defaultLayer;
    Texture _firstIdleTexture;

    [SerializeField] ScreenType _screenType;
    bool _interactable = false;
    [SerializeField] bool _inverseSbs = false;
    [SerializeField] bool _isVisibleOnStart = true;

    [HideInInspector] public UnityEvent OnScreenEnterEvent = new UnityEvent();
    [HideInInspector] public UnityEvent OnScreenExitEvent = new UnityEvent();
    [HideInInspector] public UnityEvent OnScreenClickEvent = new UnityEvent();

    /// <summary>
    /// Height over width that the screen is built for: 9/16 for a 16:9 screen and 0.5 for the 360
    /// and 180 screens. The fallback of 1 is reached only for values outside the enum.
    /// </summary>
    public float ScreenRatio {
      get {
        switch (_screenType) {
          case ScreenType.Screen16_9: return 0.5625f;
          case ScreenType.Screen360: return 0.5f;
          case ScreenType.Screen180: return 0.5f;
        }
        return 1.0f;
      }
    }

    /// <summary>
    /// Ratio limit for SBS stereo: a frame with height over width at or below this has its ratio
    /// worked out from half its width (see SetStereo).
    /// </summary>
    public float ThresholdX {
      get {
        switch (_screenType) {
          case ScreenType.Screen16_9: return 0.30f;
          case ScreenType.Screen360: return 0.5f;
          case ScreenType.Screen180: return 0.5f;
        }
        return 1.0f;
      }
    }

    /// <summary>
    /// Ratio limit for top-down stereo: a frame with height over width above this has its ratio
    /// worked out from half its height (see SetStereo).
    /// </summary>
    public float ThresholdY {
      get {
        switch (_screenType) {
          case ScreenType.Screen16_9: return 1.0625f;
          case ScreenType.Screen360: return 0.5f;
          case ScreenType.Screen180: return 0.5f;
        }
        return 1.0f;
      }
    }

    /// <summary>
    /// Setting this also turns the mesh collider on or off, so it can only be set after Awake has
    /// fetched the collider.
    /// </summary>
    public bool Interactable {
      get { return _interactable; }
      private set {
        _interactable = value;
        _meshCollider.enabled = _interactable;  // Disable collider for interaction
      }
    }

    /// <summary>
    /// Acts only when a right screen exists, a movie is current and its format has a top-down or
    /// SBS flag. True gives the left material an upward texture offset for top-down, or the right
    /// material a rightward one for SBS; false sets both offsets back to zero.
    /// </summary>
    public bool EnableStereoRendering {
      set {
        if (_rightScreen == null) return;
        Movie m = Singleton<MoviePlayerManager>.Instance.GetCurrentMovie();

        if (m == null) return;
        VideoFormat format = m.CurrentVideo.VideoFormat;

        if (!Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_TOP_DOWN) && !Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_SBS)) {
          return;
        }

        if (value) {
          if (Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_TOP_DOWN)) {
            _screenMat.SetTextureOffset(SHADER_PROP_NAME_MAINTEXTURE, Vector2.up);
            _rightScreenMat.SetTextureOffset(SHADER_PROP_NAME_MAINTEXTURE, Vector2.zero);
          } else {
            _screenMat.SetTextureOffset(SHADER_PROP_NAME_MAINTEXTURE, Vector2.zero);
            _rightScreenMat.SetTextureOffset(SHADER_PROP_NAME_MAINTEXTURE, Vector2.right);
          }
        } else {
          _screenMat.SetTextureOffset(SHADER_PROP_NAME_MAINTEXTURE, Vector2.zero);
          _rightScreenMat.SetTextureOffset(SHADER_PROP_NAME_MAINTEXTURE, Vector2.zero);
        }
      }
    }

    public bool InverseSbs {
      get { return _inverseSbs; }
      set {
        _inverseSbs = value;
        _screenMat.SetFloat(SHADER_PROP_NAME_VIDEO_INVERTED, _inverseSbs ? 1.0f : 0.0f);
      }
    }

    public Texture IdleTexture {
      get { return _screenMat.GetTexture(SHADER_PROP_NAME_MAINTEXTURE); }
      // Assigning null restores the texture the material had when Awake ran.
      set { _screenMat.SetTexture(SHADER_PROP_NAME_MAINTEXTURE, value == null ? _firstIdleTexture : value); }
    }

    void Awake() {
      _renderer = GetComponent<MeshRenderer>();
      _meshCollider = GetComponent<MeshCollider>();
      // Reading renderer.material gives this renderer its own material instance, so the property
      // changes made here do not reach other objects that use the same asset.
      _screenMat = _renderer.material;
      // Kept so that a later null IdleTexture assignment can restore it.
      _firstIdleTexture = IdleTexture;
    }

    void Start() {
      // These defaults are captured before ResetDefault, which puts the screen back to them.
      _defaultLayer = gameObject.layer;
      _defaultScale = transform.localScale;
      _defaultPosition = transform.position;
      ResetDefault();
      // If a movie is already loaded when the screen starts, the loaded step is run again and the
      // screen is sized from the current dimensions and format, without waiting for the next
      // event.
      if (Singleton<MoviePlayerManager>.Instance.IsLoaded) {
        OnMovieLoaded();

        /** Initialize current Video Settings */
        uint[] dim = Singleton<MoviePlayerManager>.Instance.GetCurrentDimensions();
        if (Singleton<MoviePlayerManager>.Instance.GetCurrentMovie() != null) {
          OnScreenResize(dim[0], dim[1], Singleton<MoviePlayerManager>.Instance.GetCurrentMovie().CurrentVideo.VideoFormat);
        }
      }
    }

    void OnValidate() {
    }

    void OnEnable() {
      Singleton<MoviePlayerManager>.Instance.OnMovieStopEvent.AddListener(ResetDefault);
      Singleton<MoviePlayerManager>.Instance.OnMovieLoadedEvent.AddListener(OnMovieLoaded);
      Singleton<MoviePlayerManager>.Instance.OnVideoChangedEvent.AddListener(OnScreenResize);
    }

    void OnDisable() {
      if (Singleton<MoviePlayerManager>.Instance) {
        Singleton<MoviePlayerManager>.Instance.OnMovieStopEvent.RemoveListener(ResetDefault);
        Singleton<MoviePlayerManager>.Instance.OnMovieLoadedEvent.RemoveListener(OnMovieLoaded);
        Singleton<MoviePlayerManager>.Instance.OnVideoChangedEvent.RemoveListener(OnScreenResize);
      }
    }

    void OnApplicationQuit() {
    }

    void OnMovieLoaded() {
      _renderer.enabled = true;
      Interactable = true;
    }

    void OnScreenResize(uint width, uint height, VideoFormat format) {
      Debug.LogFormat("[ScreenManager] OnScreenResize(). width : {0}, height {1}", (width), (height));

      // A zero dimension returns before anything changes, so the ratio code never divides by a
      // zero width.
      if (width == 0 || height == 0)
        return;

      _renderer.enabled = true;
      _screenMat.SetFloat(SHADER_PROP_NAME_IS_PLAYING, 1);
      // 360 video sets _SmoothStep to 0; every other format sets it to 0.01.
      _screenMat.SetFloat(SHADER_PROP_NAME_VIDEO_SMOOTHSTEP, (Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_360) ? 0.0f : 0.01f));

      if (Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_TOP_DOWN) || Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_SBS)) {
        SetStereo(width, height, format);
      } else {
        SetStandardScreen(width, height, format);
      }
    }
    
    /// <summary>
    /// Lays out the screen for the new format first, using the current dimensions. It then stores
    /// the format on the current video and switches the playback scenery to 360, 180 or standard,
    /// based on that format.
    /// </summary>
    public void ChangeVideoFormat(VideoFormat format) {
      uint[] dim = Singleton<MoviePlayerManager>.Instance.GetCurrentDimensions();
      OnScreenResize(dim[0], dim[1], format);

      Movie m = Singleton<MoviePlayerManager>.Instance.GetCurrentMovie();
      m.CurrentVideo.VideoFormat = format;

      if (m.CurrentVideo.HasFlag(VideoFormat.FRR_SPHERICAL_360)) {
        Singleton<MoviePlayerManager>.Instance.SwtichTo360Playback(null);
      } else if (m.CurrentVideo.HasFlag(VideoFormat.FRR_SPHERICAL_180)) {
        Singleton<MoviePlayerManager>.Instance.SwitchTo180Playback(null);
      } else {
        Singleton<MoviePlayerManager>.Instance.RestoreStandardScenery(null);
      }
    }

    /// <summary>
    /// Builds the right-eye screen as a child that shares this mesh and starts from the left
    /// screen's material. It sits at the parent's origin with unit scale, on the right-eye layer.
    /// </summary>
    void CreateSecondScreen() {
      _rightScreen = new GameObject("RightScreen");
      MeshRenderer renderer = _rightScreen.AddComponent<MeshRenderer>();
      renderer.material = _screenMat;
      _rightScreenMat = renderer.material;

      MeshFilter meshFilter = _rightScreen.AddComponent<MeshFilter>();
      meshFilter.mesh = GetComponent<MeshFilter>().mesh;

      _rightScreen.layer = LayerMask.NameToLayer(LAYER_NAME_RIGHT);
      _rightScreen.transform.SetParent(transform);
      _rightScreen.transform.localPosition = Vector3.zero;
      _rightScreen.transform.localScale = Vector3.one;
    }

    void SetStandardScreen(float width, float height, VideoFormat format) {
      // Example: 1920x800 gives 0.4167, so on a 16:9 screen _Ratio is 0.5625/0.4167 = 1.35;
      // 1920x1080 gives exactly 1.
      float heightWidthRatio = height / width;
      // Spherical formats use the screen's own ratio, so _Ratio becomes 1 whatever the frame size.
      if (Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_360) || Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_180)) {
        heightWidthRatio = ScreenRatio;
      }

      _screenMat.SetFloat(SHADER_PROP_NAME_RATIO, ScreenRatio / heightWidthRatio);
      Interactable = true;
      gameObject.layer = _defaultLayer;
      // Stereo leftovers are undone here: the right screen is hidden, and the layer, the transform
      // and the texture offset and scale are reset.
      if (_rightScreen) _rightScreen.SetActive(false);
      transform.position = _defaultPosition;
      transform.localScale = _defaultScale;
      _screenMat.mainTextureOffset = Vector2.zero;
      _screenMat.mainTextureScale = Vector2.one;
      _screenMat.SetFloat(SHADER_PROP_NAME_IS_STEREO, 0);
      _screenMat.SetFloat(SHADER_PROP_NAME_VIDEO_TOP_DOWN, 0);
    }

    void SetStereo(float width, float height, VideoFormat format) {
      Interactable = true;

      // By default, screen is standard 16/9 size
      float heightWidthRatio = height / width;

      // Specific case : Detect whether the loaded video has mixed format in metadata.
      if (Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_TOP_DOWN) && Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_SBS)) {
        // With both flags set, the orientation decides: a frame taller than it is wide keeps
        // top-down, and any other frame keeps SBS.
        if (height > width) {
          format &= ~VideoFormat.FRR_SPHERICAL_SBS;
        }
        else {
          format &= ~VideoFormat.FRR_SPHERICAL_TOP_DOWN;
        }
      }

      // 360 mode : aspect ratio locked to default 16/9
      if (Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_360) || Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_180)) {
        heightWidthRatio = ScreenRatio;
      } else if (Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_TOP_DOWN)) {
        // Example on a 16:9 screen: a 1920x2160 top-down frame has a ratio of 1.125, which is
        // above 1.0625, so it becomes 1080/1920 = 0.5625 and _Ratio is 1.
        if (heightWidthRatio > ThresholdY) {
          heightWidthRatio = (height / 2) / width;
        }
      } else if (Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_SBS)) {
        // Example on a 16:9 screen: a 3840x1080 SBS frame has a ratio of 0.28125, which is at most
        // 0.30, so it becomes 1080/1920 = 0.5625. A 1920x1080 SBS frame stays at 0.5625.
        if (heightWidthRatio <= ThresholdX) {
          heightWidthRatio = height / (width / 2);
        }
      }

      _screenMat.SetFloat(SHADER_PROP_NAME_IS_STEREO, 1.0f);
      if (Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_TOP_DOWN)) {
        _screenMat.SetFloat(SHADER_PROP_NAME_VIDEO_TOP_DOWN, 1.0f);
        _screenMat.SetFloat(SHADER_PROP_NAME_RATIO, ScreenRatio / heightWidthRatio);
      } else {
        _screenMat.SetFloat(SHADER_PROP_NAME_VIDEO_TOP_DOWN, 0.0f);
        _screenMat.SetFloat(SHADER_PROP_NAME_RATIO, ScreenRatio / heightWidthRatio);
      }

      // No second screen when both eyes share one eye texture
      if (XRSettings.eyeTextureDesc.vrUsage == VRTextureUsage.TwoEyes) {
        return;
      }

      // The left screen moves to the left-eye layer only on this path; the shared-texture return
      // above leaves it on its default layer.
      gameObject.layer = LayerMask.NameToLayer(LAYER_NAME_LEFT);
      // Create second screen if necessary
      if (!_rightScreen) CreateSecondScreen();

      // Reactivated on every call, because SetStandardScreen and ResetDefault deactivate it.
      _rightScreen.SetActive(true);

      // Specific settings for right eye
      _rightScreenMat.SetFloat(SHADER_PROP_NAME_IS_STEREO, 1.0f);
      if (Video.VideoHasFlag(format, VideoFormat.FRR_SPHERICAL_TOP_DOWN)) {
        _screenMat.SetTextureOffset((SHADER_PROP_NAME_MAINTEXTURE), Vector2.up);

        _rightScreenMat.SetFloat(SHADER_PROP_NAME_VIDEO_TOP_DOWN, 1.0f);
        _rightScreenMat.SetTextureOffset((SHADER_PROP_NAME_MAINTEXTURE), Vector2.zero);
        _rightScreenMat.SetFloat(SHADER_PROP_NAME_RATIO, ScreenRatio / heightWidthRatio);
      } else {
        _screenMat.SetTextureOffset((SHADER_PROP_NAME_MAINTEXTURE), Vector2.zero);

        _rightScreenMat.SetFloat(SHADER_PROP_NAME_VIDEO_TOP_DOWN, 0.0f);
        _rightScreenMat.SetTextureOffset((SHADER_PROP_NAME_MAINTEXTURE), Vector2.right);
        _rightScreenMat.SetFloat(SHADER_PROP_NAME_RATIO, ScreenRatio / heightWidthRatio);
      }
    }

    /// <summary>
    /// Runs on movie stop and once in Start. It hides the screen unless it is set visible on start,
    /// turns off interaction, and resets the shader properties, layer and transform to the captured
    /// defaults.
    /// </summary>
    void ResetDefault() {
      _renderer.enabled = _isVisibleOnStart;
      Interactable = false;
      _screenMat.SetFloat(SHADER_PROP_NAME_IS_PLAYING, 0);
      _screenMat.SetFloat(SHADER_PROP_NAME_IS_STEREO, 0);
      _screenMat.SetFloat(SHADER_PROP_NAME_VIDEO_TOP_DOWN, 0.0f);
      _screenMat.SetFloat(SHADER_PROP_NAME_VIDEO_SMOOTHSTEP, 0.01f);
      _screenMat.SetTextureOffset(SHADER_PROP_NAME_MAINTEXTURE, Vector2.zero);
      _screenMat.SetFloat(SHADER_PROP_NAME_RATIO, ScreenRatio);
      gameObject.layer = _defaultLayer;
      transform.localScale = _defaultScale;
      transform.position = _defaultPosition;

      if (_rightScreen) {
        _rightScreen.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Pointer events are passed on only while the screen is interactable.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData) {
      if (!Interactable) return;
      OnScreenEnterEvent?.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData) {
      if (!Interactable) return;
      OnScreenExitEvent?.Invoke();
    }

    public void OnPointerClick(PointerEventData eventData) {
      if (!Interactable) return;
      OnScreenClickEvent?.Invoke();
    }
  }
}
