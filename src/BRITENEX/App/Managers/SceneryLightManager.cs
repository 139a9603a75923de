/*
 * Drives the scene lighting through global shader floats: a fade value that a coroutine moves
 * between lights off (0) and on (1), plus a minimal luminance and a light boost that are kept in
 * PlayerPrefs. Awake loads the two stored values, Start picks the first fade from the movie
 * player's state, and OnApplicationQuit writes them back. Movie player events fade the lights back
 * on when a movie stops and set the projector light shaft's running and paused flags.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

using BRITENEX.Utils;

namespace BRITENEX.App.Managers {
  public class SceneryLightManager : MonoBehaviour {
    const string PP_MINIMAL_VALUE = "MinimalLigth";
    const string PP_LIGHTBOOST = "BoostLight";

    const string GLOBAL_SHADER_NAME_BLEND_VALUE = "_Blend";
    const string GLOBAL_SHADER_NAME_MINIMAL_VALUE = "_MinimalLuminance";
    const string GLOBAL_SHADER_NAME_LIGHT_BOOST_VALUE = "_LightDynamicBoost";
    const float FIRST_MINIMAL_VALUE = 0.125f;
    const float FIRST_LIGHTBOOST_VALUE = 1.6f;

    /// <summary>
    /// Reads and writes a global shader value, so every material that uses it changes at once;
    /// nothing is stored on this component.
    /// </summary>
    public float LightingDynamicBoost {
      get {
        return Shader.GetGlobalFloat(GLOBAL_SHADER_NAME_LIGHT_BOOST_VALUE);
      }
      set {
        Shader.SetGlobalFloat(GLOBAL_SHADER_NAME_LIGHT_BOOST_VALUE, value);
      }
    }

    public float MinimalLuminanceThreshold {
      get {
        return Shader.GetGlobalFloat(GLOBAL_SHADER_NAME_MINIMAL_VALUE);
      }
      set {
        Shader.SetGlobalFloat(GLOBAL_SHADER_NAME_MINIMAL_VALUE, value);
      }
    }

    [SerializeField] TheaterProjectorLightShaft _projectorLight;

    /// <summary>
    /// Runs before Start, so the shaders hold these values before the first fade begins.
    /// </summary>
    void Awake() {
      // Load previous Postprocessed values if existing or default interior values
      MinimalLuminanceThreshold = (PlayerPrefs.HasKey(PP_MINIMAL_VALUE) ? PlayerPrefs.GetFloat(PP_MINIMAL_VALUE) : FIRST_MINIMAL_VALUE);
      LightingDynamicBoost = (PlayerPrefs.HasKey(PP_LIGHTBOOST) ? PlayerPrefs.GetFloat(PP_LIGHTBOOST) : FIRST_LIGHTBOOST_VALUE);
    }

    void Start() {
      // A movie that is already playing gets the lights cut at once (duration 0) and the projector
      // turned on; otherwise the lights fade in over 2 seconds.
      if (Singleton<MoviePlayerManager>.Instance.IsPlaying) {
        SwitchLightOff(0);
        OnMovieLoaded();
      }
      else {
        SwitchLightOn(2);
      }
    }

    void OnApplicationQuit() {
      // Save Postprocessed value in Persitent memory
      PlayerPrefs.SetFloat(PP_MINIMAL_VALUE, MinimalLuminanceThreshold);
      PlayerPrefs.SetFloat(PP_LIGHTBOOST, LightingDynamicBoost);
      PlayerPrefs.Save();
    }

    void OnEnable() {
      Singleton<MoviePlayerManager>.Instance.OnMovieLoadedEvent.AddListener(OnMovieLoaded);
      Singleton<MoviePlayerManager>.Instance.OnMovieStopEvent.AddListener(OnMovieStop);
      Singleton<MoviePlayerManager>.Instance.OnPlayEvent.AddListener(OnMoviePlay);
      Singleton<MoviePlayerManager>.Instance.OnPauseEvent.AddListener(OnMoviePause);
    }

    void OnDisable() {
      // Listeners are removed only while the singleton instance still exists.
      if (Singleton<MoviePlayerManager>.Instance) {
        Singleton<MoviePlayerManager>.Instance.OnMovieLoadedEvent.RemoveListener(OnMovieLoaded);
        Singleton<MoviePlayerManager>.Instance.OnMovieStopEvent.RemoveListener(OnMovieStop);
      }
    }

    void OnMovieLoaded() {
      if (_projectorLight) _projectorLight.IsRunning = true;
    }

    void OnMovieStop() {
      if (_projectorLight) _projectorLight.IsRunning = false;
      // After a stop the room lights fade back on over 2 seconds.
      SwitchLightOn(2);
    }

    void OnMoviePlay() {
      if(_projectorLight) _projectorLight.IsPaused = false;
    }

    void OnMoviePause() {
      if(_projectorLight) _projectorLight.IsPaused = true;
    }

    public void SwitchLightOn(float duration) {
      // Stopping any running fade first keeps two coroutines from writing _Blend in the same
      // frame; the new fade starts from whatever value the old one had reached.
      StopAllCoroutines();
      StartCoroutine(LerpLight(1, duration));
    }

    public void SwitchLightOff(float duration) {
      StopAllCoroutines();
      StartCoroutine(LerpLight(0, duration));
    }

    /// <summary>
    /// _Blend is 1 for lights on and 0 for lights off. inverseDuration is 1/duration, so
    /// timer*inverseDuration runs from 0 to 1; with duration 2, inverseDuration is 0.5.
    /// </summary>
    IEnumerator LerpLight(float endValue, float duration) {
      float inverseDuration = 1 / duration;
      float timer = 0f;
      float startValue = Shader.GetGlobalFloat(GLOBAL_SHADER_NAME_BLEND_VALUE);
      // The first pass after the yield writes the start value, since timer is still 0. With
      // duration 0 the loop never runs, and the infinite 1/0 result is never used, so the end
      // value is set at once.
      while (timer < duration) {
        yield return null;
        Shader.SetGlobalFloat(GLOBAL_SHADER_NAME_BLEND_VALUE, Mathf.SmoothStep(startValue, endValue, timer * inverseDuration));
        timer += Time.deltaTime;
      }
      // The loop can exit while timer*inverseDuration is still below 1, so the exact end value is
      // written last.
      Shader.SetGlobalFloat(GLOBAL_SHADER_NAME_BLEND_VALUE, endValue);
    }
  }
}
