/*
 * Runs the car-selection garage: it spawns a display copy of each car at its own spawn point, lets
 * the player step through the cars with an orbit camera, and shows the lock, purchase and colour
 * controls for the car in view. Start builds the colour button list, spawns the cars and level
 * buttons, and ReplaceCurrentCar then rewires the purchase button and colour buttons each time the
 * shown car changes. OnColorClick handles colour locks through time or video dialogs and reward
 * ads. A repeating coroutine, started by OnColorPanelShown, refreshes lock icons and countdowns
 * once per second. Selecting a car swaps the main panel for the level list, whose buttons load the
 * chosen level scene.
 */
using DG.Tweening;
using RALNEDEX;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GarageController : MonoBehaviour {

    /// <summary>
    /// Pairs the main garage panel with the level list so that one call shows exactly one of them.
    /// </summary>
    [Serializable]
    public class SelectLevel
    {
        public GameObject mainPanel;
        public GameObject selectLevelPanel;
        [Space]
        public MonoBehaviour backgroundEffect;
        
        [Space]
        public GameObject scrollViewContent;
        public UnityEngine.Object buttonPrefab;

        public bool enabled;

        /// <summary>
        /// True shows the level list and hides the main panel, and the background effect runs only
        /// while the list is visible; any missing reference is skipped.
        /// </summary>
        public void SetEnabled(bool value)
        {
            if (mainPanel != null)
            {
                mainPanel.SetActive(!value);
            }

            if (selectLevelPanel != null)
            {
                selectLevelPanel.SetActive(value);
            }

            if(backgroundEffect != null)
                backgroundEffect.enabled = value;
        }
    }

    /// <summary>
    /// Start fills the buttons from the container's children in child order, so child i drives
    /// colour i of the shown car.
    /// </summary>
    [Serializable]
    public class ColorPanelConfig
    {
        public Transform container;

        internal ColorButton[] buttons;
    }

    public GameObject[] cars = new GameObject[0];
    public Transform[] spawnPoints = new Transform[0];

    [Space]
    public float switchCarDurationSeconds = 1f;

    public float rotateHelpDisplayDelay = 2f;

    [Space]
    public SelectLevel selectLevelConfig = new SelectLevel();

    [Space]
    public ColorPanelConfig colorPanel = new ColorPanelConfig();

    public ClosedOverlayHolder closedHolder;

    [Space]
    public Camera mainCamera;
    public GameObject selectButton;

    [Space]
    public OrbitCamera orbitCameraController;

    public GameObject rotateHelpImage;

    [Space]
    public VideoDialogHolder videoDialog;
    public TimeDialogHolder timeDialog;

    [Space]
    public GameObject noInternetPopup;
    public GameObject noVideoPopup;

    GameObject currentCar;
    int currentCarIndex = 0;

    TuningController tuningController;

    /// <summary>
    /// Display copies indexed like cars; entries without a spawn point stay null.
    /// </summary>
    GameObject[] cachedCars;

    /// <summary>
    /// One iterator is shared by OnColorPanelShown and OnColorPanelHidden, so stopping and starting
    /// again resumes the same endless loop instead of creating a second one.
    /// </summary>
    IEnumerator colorPanelUpdateCoroutine;

    private void Start()
    {
        colorPanelUpdateCoroutine = UpdateColorPanel(1f);

        orbitCameraController = GetComponent<OrbitCamera>();

        selectLevelConfig.SetEnabled(false);

        orbitCameraController.enabled = true;
        orbitCameraController.OnCameraMoveEvent += OrbitCameraController_OnCameraMove;

        // The buttons must exist before LoadCars, because ReplaceCurrentCar configures them for
        // the first car.
        colorPanel.buttons = new ColorButton[colorPanel.container.childCount];
        for (int i = 0; i < colorPanel.container.childCount; i++)
        {
            colorPanel.buttons[i] = colorPanel.container.GetChild(i).GetComponent<ColorButton>();
        }

        if (rotateHelpImage)
            rotateHelpImage.SetActive(false);
        StartCoroutine(ShowHelpImage());

        // An empty inspector list falls back to every car in OGResources.
        if (cars == null || cars.Length == 0)
            cars = OGResources.Cars.GetAll();

        // Sized before LoadCars, which fills it.
        cachedCars = new GameObject[cars.Length];

        LoadCars();
        LoadLevels();

        if (AdsManager.Instance)
        {
            AdsManager.Instance.onRewardWatchError.AddListener(OnRewardWatchError);
        }
    }

    /// <summary>
    /// Any camera drag counts as having seen the rotate hint, so ShowHelpImage will not show it
    /// later and an open hint is closed.
    /// </summary>
    private void OrbitCameraController_OnCameraMove(Vector2 swipeVector)
    {
        PlayerInfo.GarageTutorialViewed = true;
        if (rotateHelpImage)
            rotateHelpImage.SetActive(false);
    }

    /// <summary>
    /// A failed reward ad starts a connectivity check that decides which popup explains the
    /// failure.
    /// </summary>
    private void OnRewardWatchError()
    {
        StartCoroutine(CheckInternetConnection());
    }

    /// <summary>
    /// Only cars that have a spawn point at the same index are instantiated. The current index is
    /// the car whose prefab name matches the saved name, or 0 when none matches, and that car is
    /// shown at once.
    /// </summary>
    private void LoadCars()
    {
        currentCarIndex = 0;
        string lastSelectedCarName = PlayerInfo.CurrentCarName;

        for (int i = 0; i < cars.Length; i++)
        {
            GameObject car = cars[i];
            if (i < spawnPoints.Length)
            {
                Transform point = spawnPoints[i];

                GameObject carToSpawn = Instantiate(car, point.position, point.rotation) as GameObject;
                Utils.ClearGameObject(carToSpawn);
                if (carToSpawn.GetComponent<VehicleVisuals>())
                    carToSpawn.GetComponent<VehicleVisuals>().SetSaloonVisible(false);
                cachedCars[i] = carToSpawn;
            }

            if (car.name.Equals(lastSelectedCarName)) {
                currentCarIndex = i;
            }
        }
        ReplaceCurrentCar(currentCarIndex);
    }

    void Update()
    {
    }

    public void Next()
    {
        // Wraps over only the cars that have spawn points; for example, with 5 cars and 3 points
        // the index goes 0, 1, 2, 0.
        currentCarIndex = (currentCarIndex + 1) % Math.Min(cars.Length, spawnPoints.Length);
        ReplaceCurrentCar(currentCarIndex);
    }

    public void Previous()
    {
        if (currentCarIndex > 0)
        {
            currentCarIndex--;
        }
        else
        {
            // From the first car it wraps to the last spawnable one, which is index 2 in the same
            // 5-car, 3-point case.
            currentCarIndex = Math.Max(0, Math.Min(cars.Length, spawnPoints.Length) - 1);
        }

        ReplaceCurrentCar(currentCarIndex);
    }

    /// <summary>
    /// Only opens the level list; the orbit camera is switched off so drags on the list do not
    /// rotate the view.
    /// </summary>
    public void Select()
    {
        if (currentCar != null)
        {
            print("GARAGE CONTROLLER REMOVE FALSE. OPEN FIRST LEVEL IF NO LEVELS REACHED");

            selectLevelConfig.SetEnabled(true);
            orbitCameraController.enabled = false;
        }
    }

    /// <summary>
    /// Points the camera at the car's spawn point, then rebinds every per-car control; listeners
    /// are cleared before new ones are added so buttons act only on the car now in view.
    /// </summary>
    private void ReplaceCurrentCar(int carIndex)
    {
        currentCar = cachedCars[carIndex];

        Transform point = spawnPoints[carIndex];

        if (orbitCameraController != null)
        {
            orbitCameraController.orbitTarget = point;
            orbitCameraController.MoveCameraToStartPosition(switchCarDurationSeconds);
        }

        CarLocker locker = currentCar.GetComponent<CarLocker>();

        // Only unlocked cars become the saved selection, so browsing a locked car leaves the last
        // playable car selected.
        if (!locker.Locked)
        {
            PlayerInfo.CurrentCarIndex = carIndex;
            PlayerInfo.CurrentCarName = cars[carIndex].name;
        }

        closedHolder.gameObject.SetActive(locker.Locked);
        selectButton.SetActive(!locker.Locked);

        closedHolder.text.text = string.Format("Reach Level {0} to unlock", locker.reachLevelCount);
        closedHolder.iapButton.productId = locker.productId;
        // Invoked by name with no delay, so the button text is refreshed for the new product id.
        closedHolder.iapButton.Invoke("UpdateText", 0f);

        //update tuning controller
        tuningController = currentCar.GetComponent<TuningController>();

        closedHolder.iapButton.onPurchaseComplete.RemoveAllListeners();
        // The tuningController field is read when the purchase completes; because this listener is
        // replaced on every car change, it then belongs to the car in view.
        closedHolder.iapButton.onPurchaseComplete.AddListener((prod) => {
            OnCarBought(locker, tuningController);
        });

        for (int i = 0; i < colorPanel.buttons.Length; i++)
        {
            ColorButton btn = colorPanel.buttons[i];

            // Buttons beyond the car's colour count are hidden; for example, 8 buttons and 5
            // colours leave buttons 5 to 7 off.
            btn.gameObject.SetActive(i < tuningController.colors.Length);
            if (btn.gameObject.activeSelf)
            {
                TuningController.ColorState state = tuningController.colors[i];
                btn.image.sprite = state.preview;
                btn.image.color = state.color;

                // Copied on each iteration so each click handler keeps its own colour index.
                int index = i;
                btn.button.onClick.RemoveAllListeners();
                btn.button.onClick.AddListener(() => {
                    OnColorClick(index);
                });
            }
        }
    }

    /// <summary>
    /// Unlocks the car, saves it as the selection, switches ads off, unlocks all its colours and
    /// records the purchase event.
    /// </summary>
    private void OnCarBought(CarLocker locker, TuningController controller)
    {
        locker.Locked = false;
        PlayerInfo.CurrentCarIndex = currentCarIndex;
        PlayerInfo.CurrentCarName = cars[currentCarIndex].name;
        AdsManager.AdsEnabled = false;

        closedHolder.gameObject.SetActive(locker.Locked);
        selectButton.SetActive(!locker.Locked);

        foreach (TuningController.ColorState state in controller.colors)
        {
            state.Unlock();
        }

        Analytics.AnalyticsEventTracker.Track(Analytics.FlurryEvent.CAR_BOUGHT, new KeyValuePair<string,string>("name", controller.GetComponent<CarConfig>().CarName));
    }

    /// <summary>
    /// Free colours apply at once. Time-locked and ad-locked colours open a dialog whose video
    /// button shows a reward ad, and a watched ad unlocks that colour and closes the dialog.
    /// </summary>
    private void OnColorClick(int index)
    {
        if (tuningController)
        {
            TuningController.ColorState state = tuningController.colors[index];
            switch (state.lockType)
            {
                case TuningController.ColorState.LockType.NONE:
                    tuningController.Color = index;
                    break;
                case TuningController.ColorState.LockType.Time:
                    
                    timeDialog.entity = state;
                    timeDialog.gameObject.SetActive(true);
                    UpdateDialogs();

                    timeDialog.onVideoClick.RemoveAllListeners();
                    timeDialog.onVideoClick.AddListener(() =>
                    {
                        if (AdsManager.Instance)
                        {
                            // Cleared first so that a reward unlocks only the colour from the most
                            // recent dialog.
                            AdsManager.Instance.onRewardWatched.RemoveAllListeners();
                            AdsManager.Instance.onRewardWatched.AddListener(() =>
                            {
                                state.Unlock();
                                timeDialog.gameObject.SetActive(false);
                            });
                            AdsManager.Instance.ShowAdsReward();
                        }
                    });
                    break;
                case TuningController.ColorState.LockType.Ad:

                    videoDialog.entity = state;
                    videoDialog.gameObject.SetActive(true);
                    UpdateDialogs();

                    videoDialog.onVideoClick.RemoveAllListeners();
                    videoDialog.onVideoClick.AddListener(() =>
                    {
                        if (AdsManager.Instance)
                        {
                            AdsManager.Instance.onRewardWatched.RemoveAllListeners();
                            AdsManager.Instance.onRewardWatched.AddListener(() =>
                            {
                                state.Unlock();
                                videoDialog.gameObject.SetActive(false);
                            });
                            AdsManager.Instance.ShowAdsReward();
                        }
                    });
                    break;
            }
        }
    }

    public void OnColorPanelShown()
    {
        StartCoroutine(colorPanelUpdateCoroutine);
    }

    /// <summary>
    /// Stopping the refresh also saves the tuning of the car in view, and OnDisable calls this
    /// method so that leaving the garage saves as well.
    /// </summary>
    public void OnColorPanelHidden()
    {
        StopCoroutine(colorPanelUpdateCoroutine);

        if (tuningController)
        {
            tuningController.Save();
        }
    }

    private void OnDisable()
    {
        OnColorPanelHidden();

        if (AdsManager.Instance)
        {
            AdsManager.Instance.onRewardWatchError.RemoveListener(OnRewardWatchError);
        }
    }

    /// <summary>
    /// Refreshes each colour's lock icon and, for time locks, the remaining time; it expects at
    /// least as many buttons as the car has colours.
    /// </summary>
    void UpdateColorPanel()
    {
        if (!tuningController)
        {
            return;
        }

        for (int i = 0; i < tuningController.colors.Length; i++)
        {
            ColorButton button = colorPanel.buttons[i];
            TuningController.ColorState state = tuningController.colors[i];

            switch (state.lockType)
            {
                case TuningController.ColorState.LockType.NONE:
                    button.lockObject.SetActive(false);
                    break;
                case TuningController.ColorState.LockType.Ad:

                    button.lockObject.SetActive(true);
                    button.timeText.text = string.Empty;

                    break;
                case TuningController.ColorState.LockType.Time:

                    button.lockObject.SetActive(true);
                    // DateTime ticks are 100 ns, so one hour is 36,000,000,000 ticks and one
                    // second is 10,000,000. For example, a 2-hour lock checked 30 minutes after
                    // FirstLaunchDate gives 7200 - 1800 = 5400 seconds, shown as "1 : 30 : 00".
                    long timeSeconds = (state.lockTimeHours * Convert.ToInt64(1000L * 60L * 60L * 10000L) - (System.DateTime.UtcNow.Ticks - PlayerInfo.FirstLaunchDate)) / Convert.ToInt64(10000000L);
                    // Once the time has passed, the lock type is set to NONE, so later refreshes
                    // treat the colour as free and its lock stays hidden.
                    if (timeSeconds < 0)
                    {
                        state.lockType = TuningController.ColorState.LockType.NONE;
                        button.lockObject.SetActive(false);
                        break;
                    }
                    button.timeText.text = string.Format("{0} : {1:00} : {2:00}", timeSeconds / 3600, (timeSeconds / 60) % 60, timeSeconds % 60);
                    break;
            }
        }

        UpdateDialogs();
    }

    /// <summary>
    /// Keeps an open time dialog's countdown and preview current, closing the dialog when the time
    /// has run out, and keeps an open video dialog's preview in step with its colour.
    /// </summary>
    void UpdateDialogs()
    {
        if (timeDialog && timeDialog.gameObject.activeSelf)
        {
            TuningController.ColorState state = timeDialog.entity;
            long timeSeconds = (state.lockTimeHours * Convert.ToInt64(1000L * 60L * 60L * 10000L) - (System.DateTime.UtcNow.Ticks - PlayerInfo.FirstLaunchDate)) / Convert.ToInt64(10000000L);
            if (timeSeconds < 0)
            {
                timeDialog.gameObject.SetActive(false);
            }
            timeDialog.timeText.text = string.Format("{0} : {1:00} : {2:00}", timeSeconds / 3600, (timeSeconds / 60) % 60, timeSeconds % 60);

            timeDialog.image.sprite = state.preview;
            timeDialog.image.color = state.color;
        }

        if (videoDialog && videoDialog.gameObject.activeSelf)
        {
            TuningController.ColorState state = videoDialog.entity;
            
            videoDialog.image.sprite = state.preview;
            videoDialog.image.color = state.color;
        }
    }

    public void OnMenuButtonClick()
    {
        SceneLoader.LoadScene((int)OGScene.MAIN_MENU, true, true);
    }

    public void OnBackButtonPressed()
    {
        selectLevelConfig.SetEnabled(false);
        orbitCameraController.enabled = true;
    }

    /// <summary>
    /// Passes the level index and the level's time of day through SceneTransaction before loading
    /// the level's own scene.
    /// </summary>
    public void OnLevelSelected(int index)
    {
        GameObject location = OGResources.Locations.GetAll()[index];
        LevelController level = location.GetComponent<LevelController>();
        if (level)
        {
            SceneTransaction.Instance.Put("level", index);
            SceneTransaction.Instance.Put(DayNightController.LOCATION_TIME_TAG, level.time);
            SceneLoader.LoadScene((int)level.levelScene, true, true);
        }
        else
        {
            Debug.LogError("Cannot find LevelController component in object " + location.name);
        }
    }

    /// <summary>
    /// Creates one button per location in resource order. Levels up to LevelReached, or every level
    /// for admins, are clickable; for example, LevelReached 2 opens the buttons labelled 1 to 3 and
    /// locks the rest behind their overlay.
    /// </summary>
    public void LoadLevels()
    {
        int levelReached = PlayerInfo.LevelReached;
        GameObject[] levels = OGResources.Locations.GetAll();

        for (int i = 0; i < levels.Length; i++)
        {
            int index = i;

            GameObject newLocationButton = Instantiate(selectLevelConfig.buttonPrefab) as GameObject;
            MenuButtonHolder holder = newLocationButton.GetComponent<MenuButtonHolder>();

            bool isAvailable = (i <= levelReached || PlayerInfo.IsAdmin);
            holder.lockOverlay.SetActive(!isAvailable);

            // worldPositionStays false keeps the prefab's local layout inside the scroll content.
            newLocationButton.transform.SetParent(selectLevelConfig.scrollViewContent.transform, false);
            LevelController levelController = levels[i].GetComponent<LevelController>();
            if (levelController != null)
            {
                holder.image.sprite = levelController.levelPreviewImage;
            }

            holder.text.text = (index + 1).ToString();

            holder.button.onClick.RemoveAllListeners();
            // Locked buttons keep no listener, so clicks on them do nothing.
            if (isAvailable)
            {
                holder.button.onClick.AddListener(delegate { OnLevelSelected(index); });
            }
        }
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Shows the rotate hint once, after the delay, and only if no drag or earlier display has
    /// marked the tutorial as viewed.
    /// </summary>
    public IEnumerator ShowHelpImage()
    {
        yield return new WaitForSeconds(rotateHelpDisplayDelay);

        if (rotateHelpImage && !PlayerInfo.GarageTutorialViewed)
        {
            PlayerInfo.GarageTutorialViewed = true;
            
            rotateHelpImage.SetActive(true);
        }
    }

    /// <summary>
    /// Endless loop that refreshes once every updateTime seconds until OnColorPanelHidden stops it.
    /// </summary>
    IEnumerator UpdateColorPanel(float updateTime)
    {
        while (true)
        {
            UpdateColorPanel();
            yield return new WaitForSeconds(updateTime);
        }
    }

    /// <summary>
    /// An error from the request is taken as no internet; a successful request means the network
    /// works and the ad itself was unavailable.
    /// </summary>
    IEnumerator CheckInternetConnection()
    {
        WWW www = new WWW("http://google.com");
        yield return www;

        if (www.error != null)
        {
            noInternetPopup.SetActive(true);
        }
        else
        {
            noVideoPopup.SetActive(true);
        }
    }
}
