/*
 * Binds two sliders to the lighting values of a SceneryLightManager found in the scene. On enable
 * each slider takes the manager's current value and then listens for changes, each change is
 * written back to the manager, and on disable the listeners are dropped.
 */
using BRITENEX.App.Managers;
using BRITENEX.Controls;
using UnityEngine;
using UnityEngine.UI;

namespace BRITENEX.App.UI.Settings
{
	public class LightSettingsBehaviour : MonoBehaviour
	{
		[Header("Light Settings")]
		[SerializeField] private Slider _luminanceBoostSlider;
		[SerializeField] private Slider _luminanceMinimalThresholdSlider;

		public void OnEnable()
		{
			var sceneryLightManager = FindObjectOfType<SceneryLightManager>();

			VRInputManager.CurrentInputModule.UpdateAllRaycasters(gameObject);

			if (sceneryLightManager)
			{
				// The value is set before the listener is added, so loading it does not write it
				// straight back to the manager.
				_luminanceBoostSlider.value = sceneryLightManager.LightingDynamicBoost;
				_luminanceBoostSlider.onValueChanged.AddListener(OnLuminanceBoostChanged);

				_luminanceMinimalThresholdSlider.value = sceneryLightManager.MinimalLuminanceThreshold;
				_luminanceMinimalThresholdSlider.onValueChanged.AddListener(OnLuminanceMinimalThresholdChanged);
			}
		}

		public void OnDisable()
		{
			var sceneryLightManager = FindObjectOfType<SceneryLightManager>();

			if (sceneryLightManager)
			{
				_luminanceBoostSlider.onValueChanged.RemoveAllListeners();
				_luminanceMinimalThresholdSlider.onValueChanged.RemoveAllListeners();
			}
		}

		private void OnLuminanceBoostChanged(float value)
		{
			// The manager is looked up again on every change, so a change made once no manager
			// exists does nothing.
			var sceneryLightManager = FindObjectOfType<SceneryLightManager>();
			if (sceneryLightManager)
			{
				sceneryLightManager.LightingDynamicBoost = value;
			}
		}

		private void OnLuminanceMinimalThresholdChanged(float value)
		{
			var sceneryLightManager = FindObjectOfType<SceneryLightManager>();
			if (sceneryLightManager)
			{
				sceneryLightManager.MinimalLuminanceThreshold = value;
			}
		}
	}
}
