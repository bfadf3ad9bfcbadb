/*
 * Picks day or night lighting when enabled, reading the choice from SceneTransaction under
 * LOCATION_TIME_TAG with defaultTime passed as fallback. Applying a config turns off the previous
 * config's objects, turns on the new ones, and copies its light and skybox settings into mainLight
 * and RenderSettings.
 */
using UnityEngine;

public class DayNightController : MonoBehaviour {

	public const string LOCATION_TIME_TAG = "location_time";

	public enum LocationTime {
		DAY,
		NIGHT,
	}

	[System.Serializable]
	public class LighingConfig {
		public Material skybox;
		[Space]
        public float lightIntensity = 1f;
        public Color lightColor = Color.white;
		[Space]
		public Cubemap reflection;
		public float reflectionIntensity;
		[Space]
		public GameObject[] objects = new GameObject[0];
	}

    public LocationTime defaultTime;
	[Space]
    public Light mainLight;
    [Space]
    public LighingConfig dayConfig;
    public LighingConfig nightConfig;
    /// <summary>
    /// Null until the first apply; remembers whose objects are active so the next apply can
    /// deactivate them.
    /// </summary>
    private LighingConfig currentConfig;


	private void OnEnable () {
		var code = SceneTransaction.Instance.Get<LocationTime>(LOCATION_TIME_TAG, defaultTime);

        // A value outside DAY and NIGHT matches no case and leaves lighting unchanged.
        switch (code) {
			case LocationTime.DAY:   ApplyLightingConfig(dayConfig);   break;
			case LocationTime.NIGHT: ApplyLightingConfig(nightConfig); break;
		}
	}

	private void ApplyLightingConfig(LighingConfig config) {
		if (currentConfig != null) {
			foreach (var obj in currentConfig.objects) obj.SetActive(false);
		}

		// Reapplying the same config disables then re-enables its objects, leaving them active.
		currentConfig = config;

		foreach (var obj in currentConfig.objects) obj.SetActive(true);

		mainLight.color = config.lightColor;
		mainLight.intensity = config.lightIntensity;
        
		RenderSettings.skybox = config.skybox;
		RenderSettings.customReflection = config.reflection;
		RenderSettings.reflectionIntensity = config.reflectionIntensity;
	}
}
