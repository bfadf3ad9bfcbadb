using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using EVP;
using ChartboostSDK;
using Analytics;

//This is level controller component which control correct level starting and manage all level processes.
public class GameController : MonoBehaviour {

	/// <summary>
	/// Gear selector UI: an indicator text per gear plus a slider whose value is the gear index.
	/// </summary>
	[System.Serializable]
	public class Transmission
	{
		public GameObject mainObject;
		[Space]
		public Text[] transmissionIndicators;
		public Slider transmissionSlider;

		[Space]
		public Color defaultColor = Color.white;
		public Color selectedColor = Color.green;

		[Header("Tutorial")]
		public GameObject parkingHelpIndicator;
		public GameObject driveHelpIndicator;

		public void SelectButton (int index) 
		{
			// Out-of-range indices are ignored, so the UI keeps its previous selection.
			if (index >= 0 && index < transmissionIndicators.Length) {
				if (transmissionIndicators.Length == 0)
					return;
				foreach (Text text in transmissionIndicators)
					text.color = defaultColor;
				
				transmissionIndicators [index].color = selectedColor;

				transmissionSlider.value = index;
			}
		}
	}

	/// <summary>
	/// Groups an end-of-level screen with its background effect so both switch together. Active is
	/// what Update checks to avoid re-triggering failure.
	/// </summary>
	[System.Serializable]
	public class GameStateSettings
	{
		public MonoBehaviour backgroundEffect;
		[Space]
		public GameObject uiPanel;

		public bool Active { get; protected set; }
		public void SetActive(bool value) 
		{
			Active = value;

			if (backgroundEffect != null)
				backgroundEffect.enabled = value;

			if (uiPanel != null)
				uiPanel.SetActive(value);
		}
	}

	public Transmission transmissionConfig;

	[Space]
	public Transform spawnPoint;

	[Header("Level")]
	public GameObject gameLevelContainer;

	public GameObject levelContainer;

	public Text levelTimeText;

	[Header("Point indicators")]
	public Transform indicatorsContainer;

	public Object indicatorPrefab;

	[Header("Car config")]
	public bool enableLights = false;

	[Header("Input controllers")]
	public GameObject container;
	[Space]
	public Object accelerometerPrefab;
	public Object arrowsRightPrefab;
	public Object arrowsLeftPrefab;
	public Object visualWheelRightPrefab;
	public Object visualWheelLeftPrefab;

	[Space]
	public int CurrentLevelIndex;
	public GameObject currentCar;
	public RALNEDEX.GameCameraController cameraController;
	public VehicleMobileInput mobileInput;
	public LevelController levelController;
	public CollidersDetector currentCarCollider;
	public RALNEDEX.VehicleVisuals visuals;

	public GameStateSettings completeLevelSettings = new GameStateSettings();
	public GameStateSettings failedLevelSettings = new GameStateSettings();
	public GameStateSettings screenShotSettings = new GameStateSettings();

	[Space]
	public int loadingLevelIndex = -1;

	//Colors of cars which player can use
	public Color[] availableCarColors = new Color[0];

	//Color for indicators
	public Color reachedColor = Color.green;
	public Color inactiveColor = Color.grey;

	private int CurrentCameraMode = 0;

	//Variables which will be used when we reach level end
	private float levelTime = 0.0f;
	private bool levelFinished = false;
	private bool levelFailed = false;

	/// <summary>
	/// The order matters: input must exist before LoadLevel hands mobileInput to the level,
	/// indicators need the level's stage count, and components need the spawned car.
	/// </summary>
	void Start () {
		completeLevelSettings.SetActive(false);
		failedLevelSettings.SetActive(false);
		screenShotSettings.SetActive(false);

		gameLevelContainer.SetActive(true);

		//Then initialize input
		InitMobileInput();

		//Start level loading
		if (!LoadLevel()) {
			Debug.Log("ERROR when loading level");
			RALNEDEX.SceneLoader.LoadScene((int)RALNEDEX.OGScene.GARAGE, true, true);
			return;
		}

		//Initialize indicators and load prefab in correct order
		InitializeIndicators ();

		//After all loaded we load car
		LoadCar();

		//Here we will find references in components.
		InitializeComponents();

		// NextLevel calls Start again, which adds these handlers once more on each level.
		Chartboost.didDismissInterstitial += Chartboost_didDismissInterstitial;
		Chartboost.didFailToLoadInterstitial += Chartboost_didFailToLoadInterstitial;
	}

	/// <summary>
	/// Loads the level.
	/// </summary>
	/// <returns><c>true</c>, if level was loaded, <c>false</c> otherwise.</returns>
	bool LoadLevel()
	{
		levelFinished = false;

		//Load level, index is saved
		CurrentLevelIndex = SceneTransaction.Instance.GetInt("level", loadingLevelIndex);

		SceneTransaction.Instance.Clear();

		//Check if data is correct
		if (CurrentLevelIndex == -1)
			return false;

		Object[] levels = RALNEDEX.OGResources.Locations.GetAll();
		// An index at or beyond the level count throws here before the null check runs.
		Object level = levels[CurrentLevelIndex];
		PlayerInfo.LevelsCount = levels.Length;

		//Check if level exists
		if (level == null)
			return false;

		//Load level
		GameObject levelObject = GameObject.Instantiate(level) as GameObject;
		levelObject.transform.SetParent(levelContainer.transform);
		levelController = levelObject.GetComponent<LevelController>();
		// The level gets the shared colors and tutorial indicators before its own setup uses them.
		levelController.availableCarColors = availableCarColors;
		levelController.ChangeCarColors ();
		levelController.parkingHelpIndicator = transmissionConfig.parkingHelpIndicator;
		levelController.driveHelpIndicator = transmissionConfig.driveHelpIndicator;
		levelController.mobileInput = mobileInput;

		return true;
	}

	/// <summary>
	/// Creates on screen indicators.
	/// </summary>
	void InitializeIndicators()
	{
		//Before creating indicators we need to clear list first
		for (int i = 0; i < indicatorsContainer.childCount; i++)
			Destroy (indicatorsContainer.GetChild(i).gameObject);

		//Now we will create indicators for every stage of level
		for (int i = 0; i < levelController.TotalStages; i++) {
			GameObject refObject = GameObject.Instantiate (indicatorPrefab) as GameObject;
			refObject.transform.SetParent (indicatorsContainer, false);
			UnityEngine.UI.Image indicatorImage = refObject.GetComponent<UnityEngine.UI.Image> ();
			if (indicatorImage) indicatorImage.color = inactiveColor;
		}
	}

	/// <summary>
	/// Updates the indicators.
	/// </summary>
	void UpdateIndicators()
	{
		for (int i = 0; i < levelController.TotalStages; i++) {
			UnityEngine.UI.Image indicatorImage = indicatorsContainer.GetChild(i).GetComponent<UnityEngine.UI.Image> ();
			if (indicatorImage) {
				// Stages below CurrentStageIndex are done: with index 2, indicators 0 and 1 turn
				// green.
				if (i < levelController.CurrentStageIndex) {
					indicatorImage.color = reachedColor;
				} else {
					indicatorImage.color = inactiveColor;
				}
			}
		}
	}
	/// <summary>
	/// Loads the current car.
	/// </summary>
	void LoadCar()
	{
		spawnPoint = levelController.startPoint;

		string carName = PlayerPrefs.GetString("current_car", null);
		GameObject carObject = RALNEDEX.OGResources.Cars.Load (carName);
		if (carObject != null) {
			currentCar = GameObject.Instantiate (carObject, spawnPoint.position, spawnPoint.rotation) as GameObject;
			currentCar.transform.SetParent (levelContainer.transform);

			RALNEDEX.Utils.DisableMultiplayerComponents (currentCar);

			currentCarCollider = currentCar.GetComponent<CollidersDetector> ();
			visuals = currentCar.GetComponent<RALNEDEX.VehicleVisuals> ();
			visuals.SetLightsEnable (enableLights);
		}
		// The handler is attached even when no car loaded, and each extra call to LoadCar adds it
		// again.
		levelController.playerCar = currentCar;
		//And before initializing input we will send car to level controller
		levelController.OnPointReached += OnPointReached;
	}

	/// <summary>
	/// Initializes the mobile input.
	/// </summary>
	/// <returns><c>true</c> if input was initialized, <c>false</c> otherwise.</returns>
	bool InitMobileInput()
	{
		// An unknown control type leaves inputPrefab null and no input is created.
		Object inputPrefab = null;
		switch (PlayerInfo.SelectedControlType)
		{
			case PlayerInfo.ControlType.ACCELEROMETER:
			{
				inputPrefab = accelerometerPrefab;
				break;
			}
			case PlayerInfo.ControlType.ARROWS_LEFT:
			{
				inputPrefab = arrowsLeftPrefab;
				break;
			}
			case PlayerInfo.ControlType.ARROWS_RIGHT:
			{
				inputPrefab = arrowsRightPrefab;
				break;
			}
			case PlayerInfo.ControlType.VISUAL_WHEEL_RIGHT:
				{
					inputPrefab = visualWheelRightPrefab;
					break;
				}
			case PlayerInfo.ControlType.VISUAL_WHEEL_LEFT:
				{
					inputPrefab = visualWheelLeftPrefab;
					break;
				}
		}

		if (inputPrefab == null)
			return false;

		GameObject inputObject = GameObject.Instantiate (inputPrefab) as GameObject;
        inputObject.transform.SetParent(container.transform, false);

		mobileInput = inputObject.GetComponent<VehicleMobileInput> ();

		return true;
	}

	/// <summary>
	/// Initializes all required level components.
	/// </summary>
	void InitializeComponents()
	{
		//Then we need to find references on scene
		cameraController = FindObjectOfType<RALNEDEX.GameCameraController>();
		// This searches the scene for an input only when InitMobileInput made none, because after
		// NextLevel the search can return the old input that is being destroyed.
		if (mobileInput == null)
			mobileInput = FindObjectOfType<VehicleMobileInput> ();

		//We need references in car components, so send config to camera for example.
		RALNEDEX.VehicleConfig config = currentCar.GetComponent<RALNEDEX.VehicleConfig> ();

		//Car is loaded and we must point camera to it and set basic parameters
		CurrentCameraMode = (int)RALNEDEX.GameCameraController.CameraMode.TP_Main;
		cameraController.SetConfig(config);
		cameraController.SetTarget(currentCar.transform);
		cameraController.ChangeCameraMode(CurrentCameraMode);

		mobileInput.target = currentCar.GetComponent<VehicleController> ();

		// Value 0 is the gear that OnPointReached counts as stopped.
		SetCurrenttransmissionType (0.0f);
	}

	#region Mobile input and UI calbacks
	public void SetCurrenttransmissionType (float value)
	{
		// The slider's float is truncated to a gear: 1.9 becomes 1.
		VehicleMobileInput.Transmission transType = (VehicleMobileInput.Transmission)((int)value);
		mobileInput.setCurrentTransmissionMode(transType);
		transmissionConfig.SelectButton ((int)transType);
		cameraController.SetTransmissionType(transType);
		if (visuals)
			visuals.SetBackLightsEnable(transType == VehicleMobileInput.Transmission.R);
	}

	public void OnExitButtonPressed () {
		Analytics.AnalyticsEventTracker.Track(FlurryEvent.LEVEL_TIME_EVENT, true);

		RALNEDEX.SceneLoader.LoadScene((int)RALNEDEX.OGScene.GARAGE, true, true);
	}

	public void OnPointReached(int index)
	{
		//If we not stoped right now we will not count reaching level end
		if (mobileInput.TransInput != VehicleMobileInput.Transmission.P || levelFinished)
			return;

		if (levelController.CurrentStageIndex < levelController.TotalStages) {
			levelController.SetPointReached (index);
			UpdateIndicators ();
		} else {
			//Player reach finish
			levelFinished = true;

			ShowAd();

			Analytics.AnalyticsEventTracker.Track(FlurryEvent.LEVEL_TIME_EVENT, true);

			Analytics.AnalyticsEventTracker.Track(FlurryEvent.LEVEL_COMPLETED, new KeyValuePair<string, string>("level", CurrentLevelIndex.ToString()) );

			// Progress only moves forward. Replaying an earlier level, or an admin player, leaves
			// LevelReached unchanged.
			if (PlayerInfo.LevelReached < (CurrentLevelIndex + 1) && !PlayerInfo.IsAdmin) {

				PlayerInfo.LevelReached = (CurrentLevelIndex + 1);
				
				Analytics.AnalyticsEventTracker.Track(FlurryEvent.LEVEL_REACHED, new KeyValuePair<string, string>("level", PlayerInfo.LevelReached.ToString()) );
			}

			if (levelTimeText) {
				// Elapsed time uses real time since the level started. For example, 75.5 s shows
				// as "1 : 15.500".
				levelTime = Time.realtimeSinceStartup - levelController.TimeSinceStart;

				if ((int)(levelTime / 60.0f) > 0) {
					levelTimeText.text = string.Format("{0} : {1:00.000}", (int)(levelTime / 60.0f),  (levelTime % 60.0f));
				} else {
					levelTimeText.text = string.Format("{0:00.000}", (levelTime % 60.0f));
				}
			}

			gameLevelContainer.SetActive (false);
			failedLevelSettings.SetActive(false);
			completeLevelSettings.SetActive(true);
			cameraController.ChangeCameraMode((int)RALNEDEX.GameCameraController.CameraMode.TP_Main);
		}
	}

	public void ClearLevel()
	{
		levelController.OnDestroyLevel();
		for (int i = 0; i < levelContainer.transform.childCount; i++)
			Destroy (levelContainer.transform.GetChild(i).gameObject);
		
		Destroy(mobileInput.gameObject);
	}

	public void OnScreenShotButtonClick () {
		gameLevelContainer.SetActive(false);
		failedLevelSettings.SetActive(false);
		completeLevelSettings.SetActive(false);
		screenShotSettings.SetActive(true);
		cameraController.ChangeCameraMode((int)RALNEDEX.GameCameraController.CameraMode.TP_Free);
	}
		
	public void ShareScreenShot(){

		failedLevelSettings.SetActive(false);
		screenShotSettings.SetActive(false);

		NativeShare Share = FindObjectOfType<NativeShare>();

		if (Share != null) {

			string time;

			// For 75.5 s this gives 1 minute 15 seconds. Under a minute it keeps two decimals.
			int minutes = (int)(levelTime/60);
			int seconds = (int)(levelTime%60);

			if(minutes > 0){
				time = string.Format("{0} мин. {1} сек", minutes, seconds);
			}else{
				time = string.Format("{0:0.00} сек", levelTime);
			}

			Share.Share (string.Format("Я прошел {0} прошел за {1}. Сможешь пройти быстрее?{2}", CurrentLevelIndex+1, time, Share.url));

		}

		gameLevelContainer.SetActive(false);
		completeLevelSettings.SetActive(true);
		cameraController.ChangeCameraMode(CurrentCameraMode);
	}

	public void OnBackPressed () {
		gameLevelContainer.SetActive(false);
		failedLevelSettings.SetActive(false);
		screenShotSettings.SetActive(false);
		completeLevelSettings.SetActive(true);
		cameraController.ChangeCameraMode(CurrentCameraMode);
	}

	public void RestartLevel () {
		// Resets the finish flag so that checkpoints count again after a restart.
		levelFinished = false;
		levelController.Reset();
		if (currentCarCollider) {
			currentCarCollider.Reset();
		}
		currentCar.transform.position = spawnPoint.transform.position;
		currentCar.transform.rotation = spawnPoint.transform.rotation;
		failedLevelSettings.SetActive(false);
		completeLevelSettings.SetActive(false);
		mobileInput.Reset ();
		SetCurrenttransmissionType (0.0f);

		gameLevelContainer.SetActive(true);

		UpdateIndicators ();
	}

	public void NextLevel () {
		//At first we need to know amount of levels
		int levelsCount = PlayerInfo.LevelsCount;

		//If CurrentLevelIndex + 1 >= levelsCount then we finished last level
		if (CurrentLevelIndex + 1 >= levelsCount) {
			Debug.Log ("Do something if game is finished");
			RALNEDEX.SceneLoader.LoadScene((int)RALNEDEX.OGScene.GARAGE, true, true);
			return;
		}

		// Start reads the next index from the scene store, so it must be stored before the reload.
		SceneTransaction.Instance.Put("level", CurrentLevelIndex + 1);

		ClearLevel();

		// Start runs again on the same object to rebuild the level, input, car and camera.
		Start ();
	}

	void ShowAd () {
		if(AdsManager.Instance){
			AdsManager.Instance.ShowAds(Location.MissionEnd);
		}
	}

	void OnAdClosed () {
		gameLevelContainer.SetActive(false);
		failedLevelSettings.SetActive(false);
		completeLevelSettings.SetActive(true);
	}
	#endregion

	// Callback from Chartboost
	private void Chartboost_didFailToLoadInterstitial(CBLocation arg1, CBImpressionError arg2)
	{
	}

	// Callback from Chartboost
	private void Chartboost_didDismissInterstitial(CBLocation obj)
	{
	}

	void Update()
	{
		// The Active check makes the failure run once per crash, not once every frame.
		if (currentCarCollider != null && currentCarCollider.IsCollided() && !failedLevelSettings.Active) {
			SetCurrenttransmissionType (0.0f);
			gameLevelContainer.SetActive (false);
			completeLevelSettings.SetActive (false);
			failedLevelSettings.SetActive (true);
			levelFinished = true;

			Analytics.AnalyticsEventTracker.Track(FlurryEvent.LEVEL_TIME_EVENT, true);
			Analytics.AnalyticsEventTracker.Track(FlurryEvent.LEVEL_FAILED, new KeyValuePair<string, string>("level", CurrentLevelIndex.ToString()) );

			// The ad is skipped on the first failure and shown on every later one.
			if(levelFailed){
				ShowAd();
			}
			levelFailed = true;
		}
	}
}
