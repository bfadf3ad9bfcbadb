/*
 * Runs one networked race between Photon players, from loading the level to the result screen.
 * Start builds the level, the input and a network-instantiated car, then each client announces
 * itself by RPC. The master client starts a countdown once all players have loaded or five seconds
 * have passed, sending a PhotonNetwork.time stamp so clients switch together. Update then steps a
 * state field through countdown, starting and racing. A crash or reaching the last point runs
 * StopGameFail on one side and StopGameWin on the other through RPC, and leaving or disconnecting
 * gives the remaining players a win. Each result updates wins, losses, XP and rating and publishes
 * them as player properties.
 */
using System;
using System.Collections;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;


public class PUNRaceManager1 : Photon.PunBehaviour
{
    public Text countDownText;
    [Space]
    public float countdownSeconds = 3f;
    /// <summary>
    /// Counts up every frame in every state. Before the countdown the master compares it with the
    /// 5-second wait cap; StartRaceAsync then resets it to zero so it times the race.
    /// </summary>
    public float raceTime;
    /// <summary>
    /// Start time in PhotonNetwork.time seconds, sent by the master through StartCountdown so every
    /// client ends the countdown at the same shared time.
    /// </summary>
    public double startTimestamp;

    public Text timerText;
    
    [Space]
    public Text ratingText;
    [Header("Rating")]
    public float winRatingAmount = 100f;
    public float opponentLooseRatingAmount = 50f;
    /// <summary>
    /// Loss amounts are negative, and ChangeRating prints their magnitude, so -100 shows as "You
    /// loss 100 RP".
    /// </summary>
    public float looseRatingAmount = -100f;
    public float opponentWinRatingAmount = -50f;
    public string looseRatingFormat = "You loss {0} RP";
    public Color looseRatingTextColor = Color.red;
    public string earnRatingFormat = "Earned {0} RP";
    public Color earnRatingTextColor = Color.green;
    
    [Space]
    public Text levelUpText;
    [Space]
    public Text xpText;
    [Header("XP")]
    public int winXPAmount = 100;
    public int opponentLooseXPAmount = 50;
    public int looseXPAmount = 25;
    public int opponentWinXPAmount = 50;
    public string levelUpFormat = "Level {0} reached!";
    public string earnXPFormat = "+ {0} XP";
    public Color earnXPTextColor = Color.green;

    
    [Header("Preloader")]
    public GameObject preloaderPanel;
    public Text preloaderText;
    [Space]
    public string waitingPlayertText = "Waiting for opponents...";

    [Header("Level")]
    public GameObject gameContainer;
    public GameController.GameStateSettings completeLevelSettings = new GameController.GameStateSettings();
    public GameController.GameStateSettings failedLevelSettings = new GameController.GameStateSettings();
    public GameController.GameStateSettings screenShotSettings = new GameController.GameStateSettings();
    public Transform levelContainer;
    public Text levelTimeText;
    [Header("Point indicators")]
    public Transform indicatorsContainer;
    public UnityEngine.Object indicatorPrefab;
    public Color[] availableCarColors = new Color[0];
    public Color reachedColor = Color.green;
    public Color inactiveColor = Color.grey;
    
    [Header("Input")]
    public UnityEngine.Object accelerometerPrefab;
    public UnityEngine.Object arrowsRightPrefab;
    public UnityEngine.Object arrowsLeftPrefab;
    public UnityEngine.Object visualWheelRightPrefab;
    public UnityEngine.Object visualWheelLeftPrefab;
    [Space]
    public GameController.Transmission transmissionConfig;
    [Space]
    public Transform inputContainer;
    [Space]
    public int CurrentLevelIndex;
    [Space]
    public GameObject currentCar;
    public RALNEDEX.GameCameraController cameraController;
    public VehicleMobileInput mobileInput;
    public LevelController levelController;
    public CollidersDetector currentCarCollider;
    private float levelTime;
    /// <summary>
    /// Incremented by each ConfirmLoad RPC. Every client sends one to all, so each client counts
    /// every loaded player including itself, though only the master reads the count.
    /// </summary>
    private int loadedPlayers;
    private int finishedPlayers;
    private RaceState state;


    void Start()
    {
        // A failed load returns to the multiplayer scene before anything else is built.
        if (!LoadLevel())
        {
            Debug.Log("ERROR when loading level");
            RALNEDEX.SceneLoader.LoadScene((int) RALNEDEX.OGScene.MULTIPLAYER);
            return;
        }
        
        // Input must exist before CreateCar, which points mobileInput at the new car, and before
        // SetCurrenttransmissionType, which also needs the camera that CreateCar finds.
        InitializeIndicators();
        InitializeInput();
        
        CreateCar();
        SetCurrenttransmissionType(0);
        
        // Sent to All, so this client's own counter goes up too.
        photonView.RPC("ConfirmLoad", PhotonTargets.All);
        ShowPreloader(waitingPlayertText);
        
        gameContainer.SetActive(false);
        failedLevelSettings.SetActive(false);
        completeLevelSettings.SetActive(false);
        ratingText.enabled = false;
        xpText.enabled = false;
        levelUpText.enabled = false;

        // Publishes the stored rating, wins, losses, car and level so the other players see them
        // from the start.
        UpdatePlayerProperties();
    }

    private bool LoadLevel()
    {
        // -1 is the default when no "level" entry exists, and it marks a failed load below.
        CurrentLevelIndex = SceneTransaction.Instance.GetInt("level", -1);
        SceneTransaction.Instance.Clear();
        
        if (CurrentLevelIndex == -1)
        {
            return false;
        }
        
        GameObject[] array = RALNEDEX.OGResources.Locations.GetAll();
        // The index selects from all prefabs loaded from the Locations folder, in the order
        // Resources.LoadAll returns them.
        UnityEngine.Object levelPrefab = array[CurrentLevelIndex];

        PlayerInfo.LevelsCount = array.Length;
        
        if (levelPrefab == null)
        {
            return false;
        }
        
        GameObject level = Instantiate(levelPrefab) as GameObject;
        level.transform.SetParent(levelContainer.transform);
        levelController = level.GetComponent<LevelController>();
        
        // Wires the level to this manager: car colours, the parking helper, and OnPointReached as
        // the callback for reached points. The tutorial is switched off.
        levelController.availableCarColors = this.availableCarColors;
        levelController.ChangeCarColors();
        
        levelController.parkingHelpIndicator = transmissionConfig.parkingHelpIndicator;
        levelController.OnPointReached = OnPointReached;
        levelController.showTutorial = false;

        return true;
    }

    private void CreateCar()
    {
        Transform startPoint = levelController.startPoint;
        string path = string.Format("{0}/{1}", RALNEDEX.OGResources.Cars.FOLDER, PlayerInfo.CurrentCarName);
        // Networked instantiation, so the car also appears on the other clients. The path is the
        // car's name under the Cars resource folder.
        var playerCarGameObject = PhotonNetwork.Instantiate(path, startPoint.position, startPoint.rotation, 0);
        playerCarGameObject.transform.SetParent(levelContainer);
        
        //Set camera on car
        cameraController = FindObjectOfType<RALNEDEX.GameCameraController>();
        // cameraController was just looked up in the scene, replacing any inspector value. It then
        // takes the car's config and transform.
        var vehicleConfig = playerCarGameObject.GetComponent<RALNEDEX.VehicleConfig>();
        cameraController.SetConfig(vehicleConfig);
        cameraController.SetTarget(playerCarGameObject.transform);
        cameraController.ChangeCameraMode((int)RALNEDEX.GameCameraController.CameraMode.TP_Main);
        // mobileInput must already have been set by InitializeInput.
        mobileInput.target = playerCarGameObject.GetComponent<EVP.VehicleController>();

        // Kept for the crash check in Update's racing state.
        currentCarCollider = playerCarGameObject.GetComponent<CollidersDetector>();
        levelController.playerCar = playerCarGameObject;
    }
    
    private void InitializeInput()
    {
        UnityEngine.Object inputPrefab = null;
        
        // A control type with no case, or one whose prefab is unset, returns early and leaves
        // mobileInput as assigned in the inspector.
        switch (PlayerInfo.SelectedControlType)
        {
            case PlayerInfo.ControlType.ACCELEROMETER:
                inputPrefab = accelerometerPrefab;
                break;
            case PlayerInfo.ControlType.ARROWS_LEFT:
                inputPrefab = arrowsLeftPrefab;
                break;
            case PlayerInfo.ControlType.ARROWS_RIGHT:
                inputPrefab = arrowsRightPrefab;
                break;
                case PlayerInfo.ControlType.VISUAL_WHEEL_RIGHT:
                inputPrefab = visualWheelRightPrefab;
                break;
            case PlayerInfo.ControlType.VISUAL_WHEEL_LEFT:
                inputPrefab = visualWheelLeftPrefab;
                break;
            default:
                break;
        }
        
        if (inputPrefab == null)
        {
            return;
        }
        
        GameObject inputObject = Instantiate(inputPrefab) as GameObject;
        // false keeps the prefab's local layout under the UI container instead of preserving its
        // world position.
        inputObject.transform.SetParent(inputContainer, false);
        
        mobileInput = inputObject.GetComponent<VehicleMobileInput>();
        
        // Hidden until StartRaceAsync enables input after GO!.
        SetInputEnabled(false);
    }
    
    public void SetCurrenttransmissionType(float value)
    {
        // The float is truncated to a Transmission enum index, so 1.7 selects mode 1. Mode 0 is
        // applied at start and again at race end.
        int transmissionMode = (int) value;
        mobileInput.setCurrentTransmissionMode((VehicleMobileInput.Transmission) transmissionMode);
        transmissionConfig.SelectButton(transmissionMode);
        cameraController.SetTransmissionType((VehicleMobileInput.Transmission) transmissionMode);
    }
    
    void Update()
    {
        raceTime += Time.deltaTime;

        switch (state)
        {
            case RaceState.PRE_START:
            {
                // Only the master decides when to start. StartCountdown moves every client out of
                // PRE_START, which ends these checks.
                if (PhotonNetwork.isMasterClient)
                {
                    CheckCountdown();
                }

                break;
            }
            case RaceState.COUNTDOWN:
            {
                var timeDiff = startTimestamp - PhotonNetwork.time;
                // Shows the whole seconds left, rounded up: 2.4 s left gives 1 + 2 = 3, and 0.3 s
                // gives 1.
                var value = 1 + (int)timeDiff;
                countDownText.text = value.ToString();
                    
                if (PhotonNetwork.time >= startTimestamp)
                {
                    // STARTING has no case in this switch, so the coroutine is started only once;
                    // StartRaceAsync later moves on to RACING.
                    state = RaceState.STARTING;
                    StartCoroutine(StartRaceAsync());
                }
                    
                break;
            }
            case RaceState.RACING:
            {
                // Under a minute shows e.g. 42.37. From a minute on, 75.2 s shows 1:15.2, and 65 s
                // shows 1:5.0 because the seconds are not padded.
                if (raceTime < 60f)
                {
                    timerText.text = string.Format("{0:0.00}", raceTime);
                }
                else
                {
                    timerText.text = string.Format("{0}:{1:0.0}", (int) (raceTime / 60f), raceTime % 60f);
                }
                    
                // A crash loses the race for this client and tells the others they won with
                // opponentLoose set.
                if (currentCarCollider != null && currentCarCollider.IsCollided() && !failedLevelSettings.Active)
                {
                    photonView.RPC("StopGameWin", PhotonTargets.Others, true);
                    StopGameFail();
                }

                break;
            }
            case RaceState.FINISHED:
            {
                break;
            }
        }
    }
    
    public void OnPointReached(int index)
    {
        // Points count only while the car is in D and the race has not ended; other calls are
        // ignored.
        if (mobileInput.TransInput != VehicleMobileInput.Transmission.D || state == RaceState.FINISHED)
        {
            return;
        }
        
        // Points are recorded while CurrentStageIndex is below TotalStages. A point reached once
        // it equals TotalStages finishes the race.
        if (levelController.CurrentStageIndex < levelController.TotalStages)
        {
            levelController.SetPointReached(index);
            UpdateIndicators();
        }
        else
        {
            // Set first so later point callbacks and the crash check in Update stop.
            state = RaceState.FINISHED;

            if (levelTimeText)
            {
                // Elapsed time is realtimeSinceStartup minus the level controller's
                // TimeSinceStart. For example, 75.5 s shows "1 min 15.5 sec" and 42.1234 s shows
                // "42.123 sec".
                levelTime = Time.realtimeSinceStartup - levelController.TimeSinceStart;
                int minutes = (int) (levelTime / 60f);
                float seconds = levelTime % 60f;

                if (minutes > 0)
                {
                    levelTimeText.text = string.Format("{0} min {1:0.0} sec", minutes, seconds);
                }
                else
                {
                    levelTimeText.text = string.Format("{0:0.000} sec", levelTime);
                }
            }
            
            // The finisher wins, and the others lose with opponentWin set, so they get the smaller
            // opponent penalties.
            photonView.RPC("StopGameFail", PhotonTargets.Others, true);
            StopGameWin();
        }
    }
    
    private void InitializeIndicators()
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed while the old
        // indicators are cleared.
        for (int i = 0; i < indicatorsContainer.childCount; i++)
        {
            Destroy(indicatorsContainer.GetChild(i).gameObject);
        }

        // One indicator per stage, starting inactive. UpdateIndicators later finds them by child
        // index.
        for (int i = 0; i < levelController.TotalStages; i++)
        {
            GameObject indicator = Instantiate(indicatorPrefab) as GameObject;
            indicator.transform.SetParent(indicatorsContainer, false);
            
            Image image = indicator.GetComponent<Image>();
            
            if (image)
            {
                image.color = inactiveColor;
            }
        }
    }

    private void UpdateIndicators()
    {
        for (int i = 0; i < levelController.TotalStages; i++)
        {
            Image image = indicatorsContainer.GetChild(i).GetComponent<Image>();
            
            if (image)
            {
                // Stages below CurrentStageIndex are reached. With 3 stages and index 2, the first
                // two take reachedColor and the third stays inactive.
                if (i < levelController.CurrentStageIndex)
                {
                    image.color = reachedColor;
                }
                else
                {
                    image.color = inactiveColor;
                }
            }
        }
    }
    
    private void CheckCountdown()
    {
        // The master starts after 5 seconds even if some ConfirmLoad calls have not arrived.
        var maxWaitTimePassed = raceTime >= 5.0f;
        var everyoneLoaded = loadedPlayers == PhotonNetwork.playerList.Length;
        
        if (maxWaitTimePassed || everyoneLoaded)
        {
            // Sends a start time rather than a delay, so each client counts down to the same
            // PhotonNetwork.time.
            photonView.RPC("StartCountdown", PhotonTargets.All, PhotonNetwork.time + countdownSeconds);
        }
    }
    
    [PunRPC]
    public void ConfirmLoad()
    {
        loadedPlayers++;
    }
    
    [PunRPC]
    public void StartCountdown(double startTimestamp)
    {
        HidePreloader();
        gameContainer.SetActive(true);
        
        state = RaceState.COUNTDOWN;
        this.startTimestamp = startTimestamp;
    }
    
    #region Common
    
    public void CloseGame()
    {
        // Uses LoadScene below, which pauses Photon message handling during the scene change;
        // LeaveGame loads directly.
        LoadScene((int) RALNEDEX.OGScene.MULTIPLAYER);
    }
    
    #endregion
    
    #region Online
    
    public void LeaveGame()
    {
        // Leaving counts as a loss with the full rating penalty but no XP, and the remaining
        // players get a full win.
        PlayerInfo.OnlineLooses += 1;
        ChangeRating(looseRatingAmount);
        
        photonView.RPC("StopGameWin", PhotonTargets.Others, false);
        RALNEDEX.SceneLoader.LoadScene((int) RALNEDEX.OGScene.MULTIPLAYER);
    }

    [PunRPC]
    private void StopGameFail(bool opponentWin = false)
    {
        // Ends the race by turning off input, the game UI and the camera and showing the failure
        // panel. With the defaults, a crash gives 25 XP and -100 RP, and losing to a finisher
        // (opponentWin) gives 50 XP and -50 RP.
        state = RaceState.FINISHED;
        SetCurrenttransmissionType(0);
        gameContainer.SetActive(false);
        SetInputEnabled(false);

        completeLevelSettings.SetActive(false);
        failedLevelSettings.SetActive(true);

        cameraController.enabled = false;
        xpText.enabled = true;
        levelUpText.enabled = true;

        // Counted as a loss whether this client crashed or an opponent finished first. Counted
        // before ChangeRating, which publishes the counts.
        PlayerInfo.OnlineLooses += 1;

        if (opponentWin)
        {
            EarnXP(opponentWinXPAmount);
            ChangeRating(opponentWinRatingAmount);
        }
        else
        {
            EarnXP(looseXPAmount);
            ChangeRating(looseRatingAmount);
        }

        if (AdsManager.Instance)
        {
            AdsManager.Instance.ShowAds(Location.MissionEnd, 1f);
        }
    }
    
    [PunRPC]
    private void StopGameWin(bool opponentLoose = false)
    {
        state = RaceState.FINISHED;
        // The preloader is hidden because this can run before the countdown, when an opponent
        // disconnects while players are still loading.
        HidePreloader();
        SetCurrenttransmissionType(0);
        gameContainer.SetActive(false);
        SetInputEnabled(false);

        failedLevelSettings.SetActive(false);
        completeLevelSettings.SetActive(true);

        cameraController.enabled = false;
        xpText.enabled = true;
        levelUpText.enabled = true;

        // Counted before ChangeRating, which publishes the counts. With the defaults, finishing
        // gives 100 XP and +100 RP, and winning by an opponent's crash or disconnect
        // (opponentLoose) gives 50 XP and +50 RP.
        PlayerInfo.OnlineWins += 1;

        if (opponentLoose)
        {
            EarnXP(opponentLooseXPAmount);
            ChangeRating(opponentLooseRatingAmount);
        }
        else
        {
            EarnXP(winXPAmount);
            ChangeRating(winRatingAmount);
        }

        if (AdsManager.Instance)
        {
            AdsManager.Instance.ShowAds(Location.MissionEnd, 1f);
        }
    }
    
    public override void OnPhotonPlayerDisconnected(PhotonPlayer disconnetedPlayer)
    {
        // Only the FINISHED state and the result panels are checked, so a disconnect during
        // waiting or countdown also ends the race as a win.
        var racingGameover = state != RaceState.FINISHED && !failedLevelSettings.Active && !completeLevelSettings.Active;
        
        if (racingGameover)
        {
            StopGameWin(true);
        }
    }
    
    #endregion

    IEnumerator StartRaceAsync()
    {
        countDownText.text = "GO!";
        yield return new WaitForSeconds(1f);

        // The race may have ended during the one-second GO!, for example through a disconnect;
        // racing must not start then.
        if (state == RaceState.FINISHED)
        {
            yield break;
        }

        // raceTime restarts here so the on-screen timer counts from the end of GO!.
        raceTime = 0f;
        state = RaceState.RACING;
        countDownText.text = string.Empty;

        SetInputEnabled(true);
    }

    private void SetInputEnabled(bool value)
    {
        mobileInput.gameObject.SetActive(value);
        transmissionConfig.mainObject.SetActive(value);
    }

    private void ShowPreloader(string text)
    {
        preloaderPanel.SetActive(true);
        preloaderText.text = text;
    }

    private void HidePreloader()
    {
        preloaderPanel.SetActive(false);
    }

    private void LoadScene(int index)
    {
        // Records the target level in room properties when scene sync is on, then pauses Photon's
        // message queue so RPCs are not dispatched while the scene changes.
        PhotonNetwork.networkingPeer.SetLevelInPropsIfSynced(index);
        PhotonNetwork.isMessageQueueRunning = false;
        PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;
        RALNEDEX.SceneLoader.LoadScene(index);
    }
    
    private void ChangeRating(float delta)
    {
        // Rating never goes below zero: 30 RP with a -100 delta becomes 0, though the text still
        // reports 100 lost.
        PlayerInfo.OnlineRating = Mathf.Clamp(PlayerInfo.OnlineRating + delta, 0, float.PositiveInfinity);
        UpdatePlayerProperties();
        ratingText.enabled = true;
        
        // A zero delta uses the loss text.
        if (delta > 0)
        {
            ratingText.text = string.Format(earnRatingFormat, delta);
            ratingText.color = earnRatingTextColor;
        }
        else
        {
            ratingText.text = string.Format(looseRatingFormat, -delta);
            ratingText.color = looseRatingTextColor;
        }
    }

    private void EarnXP(int amount)
    {
        // The level is read before and after adding XP. A higher value shows the level-up text;
        // otherwise the text is cleared.
        var cachedLevel = PlayerInfo.PlayerLevel;
        PlayerInfo.XP += amount;
        var newLevel = PlayerInfo.PlayerLevel;

        if (newLevel > cachedLevel && levelUpText)
        {
            levelUpText.text = string.Format(levelUpFormat, newLevel);
        }
        else
        {
            levelUpText.text = string.Empty;
        }

        xpText.color = earnXPTextColor;
        xpText.text = string.Format(earnXPFormat, amount);
    }
    
    private void UpdatePlayerProperties()
    {
        var player = PhotonNetwork.player;
        // Sets these keys on the local Photon player. Every call resets ready to false and the car
        // colour to 0.
        Hashtable props = new Hashtable()
        {
            {PlayerProperty.RATING_PROPERTY, PlayerInfo.OnlineRating},
            {PlayerProperty.WINS_PROPERTY, PlayerInfo.OnlineWins},
            {PlayerProperty.LOOSES_PROPERTY, PlayerInfo.OnlineLooses},
            {PlayerProperty.CAR_PROPERTY, PlayerInfo.CurrentCarIndex},
            {PlayerProperty.CAR_COLOR_PROPERTY, 0},
            {PlayerProperty.PLAYER_LEVEL_PROPERTY, PlayerInfo.PlayerLevel},
            {PlayerProperty.PLAYER_READY_PROPERTY, false},
        };
        player.SetCustomProperties(props);
    }
}
