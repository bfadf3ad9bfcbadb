/*
 * Builds the objects for three kinds of scene within the Scenes class. Game is for scenes that a
 * GameController runs, Race for a PUNRaceManager1 race, and Multiplayer for the PUNMenu lobby.
 * Each one makes inactive roots through Build, adds the controller component and fills its fields
 * with objects built alongside it, prefabs loaded from Resources, and button callbacks bound to
 * its methods. The roots stay inactive until Build.Activate runs. Shared pieces are built by
 * helpers that return what the controllers need: the camera rig, the gear selector, the lighting
 * configs and the player info holders.
 */
using RALNEDEX;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// defaultTime goes to the DayNightController. Both lighting configs are built whatever
    /// defaultTime is, and each has its own child object to switch.
    /// </summary>
    static void Game(DayNightController.LocationTime defaultTime)
    {
        GameObject lighting = Build.Root("Lighting");
        DayNightController dayNight = lighting.AddComponent<DayNightController>();
        dayNight.defaultTime = defaultTime;
        dayNight.mainLight = Build.Child(lighting, "Sun", Vector3.zero, typeof(Light)).GetComponent<Light>();
        // Day uses intensity 1, white light and reflection 1. Night uses intensity 0.3, a
        // blue-tinted colour and reflection 0.2. Each config holds one object: DayProps or
        // StreetLamps.
        dayNight.dayConfig = Lighting("Day", 1f, Color.white, 1f, Build.Child(lighting, "DayProps", Vector3.zero));
        dayNight.nightConfig = Lighting("Night", 0.3f, new Color(0.5f, 0.6f, 1f), 0.2f, Build.Child(lighting, "StreetLamps", Vector3.zero));

        GameObject level = Build.Root("Level");
        GameCameraController cameraController = CameraRig();
        Build.Root("Share").AddComponent<NativeShare>().url = " https://example.com/parking";

        GameController game = Build.Root("GameController").AddComponent<GameController>();
        game.levelContainer = level;
        game.cameraController = cameraController;
        game.availableCarColors = new Color[] { Color.red, Color.grey, Color.white, Color.black };
        // These paths name objects that Prefabs.Create builds under its UI and Inputs folders.
        game.indicatorPrefab = Resources.Load("UI/Indicator");
        game.accelerometerPrefab = Resources.Load("Inputs/Accelerometer");
        game.arrowsRightPrefab = Resources.Load("Inputs/ArrowsRight");
        game.arrowsLeftPrefab = Resources.Load("Inputs/ArrowsLeft");
        game.visualWheelRightPrefab = Resources.Load("Inputs/WheelRight");
        game.visualWheelLeftPrefab = Resources.Load("Inputs/WheelLeft");

        GameObject canvas = Build.Canvas();
        GameObject hud = Build.Ui(canvas, "Game");
        game.gameLevelContainer = hud;
        // The gear slider calls SetCurrenttransmissionType on this controller, so the controller
        // is created before the HUD.
        game.transmissionConfig = Transmission(hud, game.SetCurrenttransmissionType);
        game.indicatorsContainer = Build.Ui(hud, "Indicators").transform;
        game.container = Build.Ui(hud, "Input");
        // The View button calls the camera controller's ChangeView.
        Build.Click(hud, "View", cameraController.ChangeView);

        GameObject complete = Build.Ui(canvas, "Complete");
        // The Complete, Failed and Screenshot panels are made active, and only a reference to each
        // goes into the controller's settings.
        game.completeLevelSettings.uiPanel = complete;
        game.levelTimeText = Build.Label(complete, "Time", string.Empty);
        Build.Click(complete, "Next", game.NextLevel);
        Build.Click(complete, "Restart", game.RestartLevel);
        Build.Click(complete, "Screenshot", game.OnScreenShotButtonClick);
        Build.Click(complete, "Exit", game.OnExitButtonPressed);

        GameObject failed = Build.Ui(canvas, "Failed");
        game.failedLevelSettings.uiPanel = failed;
        Build.Click(failed, "Restart", game.RestartLevel);
        Build.Click(failed, "Exit", game.OnExitButtonPressed);

        GameObject screenshot = Build.Ui(canvas, "Screenshot");
        game.screenShotSettings.uiPanel = screenshot;
        Build.Click(screenshot, "Share", game.ShareScreenShot);
        Build.Click(screenshot, "Back", game.OnBackPressed);
    }

    static DayNightController.LighingConfig Lighting(string name, float intensity, Color color, float reflectionIntensity, GameObject objects)
    {
        // Each config's object is switched off here, so neither the day props nor the street lamps
        // show until something activates them.
        objects.SetActive(false);
        DayNightController.LighingConfig config = new DayNightController.LighingConfig();
        // The skybox is a plain material in the config's colour, named for example DaySky. The
        // reflection is an empty cubemap that carries only a name.
        config.skybox = Build.Paint(name + "Sky", color);
        config.lightIntensity = intensity;
        config.lightColor = color;
        config.reflection = new Cubemap() { name = name + "Reflection" };
        config.reflectionIntensity = reflectionIntensity;
        config.objects = new GameObject[] { objects };
        return config;
    }

    /// <summary>
    /// The gear selector P R N D: its slider hands the gear to the controller.
    /// </summary>
    static GameController.Transmission Transmission(GameObject hud, UnityEngine.Events.UnityAction<float> onGear)
    {
        // Four labels are made, one for each value 0 to 3 of VehicleMobileInput.Transmission. Each
        // is named and captioned with that value's name, so their order follows the enum.
        GameController.Transmission transmission = new GameController.Transmission();
        transmission.mainObject = Build.Ui(hud, "Transmission");
        transmission.transmissionIndicators = new Text[4];
        for (int i = 0; i < 4; i++)
        {
            string gear = ((VehicleMobileInput.Transmission)i).ToString();
            transmission.transmissionIndicators[i] = Build.Label(transmission.mainObject, gear, gear);
        }
        transmission.transmissionSlider = Build.Ui(transmission.mainObject, "Slider").AddComponent<Slider>();
        // Each change of the slider's value calls onGear with the new value.
        transmission.transmissionSlider.onValueChanged.AddListener(onGear);
        transmission.driveHelpIndicator = Build.Label(hud, "DriveHint", "Shift to D to drive").gameObject;
        transmission.parkingHelpIndicator = Build.Label(hud, "ParkingHint", "Shift to P to park here").gameObject;
        // Both hints start hidden.
        transmission.driveHelpIndicator.SetActive(false);
        transmission.parkingHelpIndicator.SetActive(false);
        return transmission;
    }

    /// <summary>
    /// The chase camera with its four states, the three mirror cameras and the touch detector.
    /// </summary>
    static GameCameraController CameraRig()
    {
        // The GestureDetector sits on the same root as the camera controller. The main camera
        // starts 5 up and 10 back from the rig.
        GameObject rig = Build.Root("CameraRig");
        rig.AddComponent<GestureDetector>();
        GameCameraController controller = rig.AddComponent<GameCameraController>();
        controller.mainCamera = Build.Child(rig, "MainCamera", new Vector3(0f, 5f, -10f), typeof(Camera)).GetComponent<Camera>();
        // thirdPerson is pitched 15 degrees. reverseThirdPerson has a forward offset direction and
        // is turned 180 degrees in yaw, so it faces the opposite way to thirdPerson.
        // freeThirdPerson is pitched 20 degrees.
        controller.thirdPerson.cameraRotation = new Vector3(15f, 0f, 0f);
        controller.reverseThirdPerson.cameraOffsetDirection = Vector3.forward;
        controller.reverseThirdPerson.cameraRotation = new Vector3(15f, 180f, 0f);
        controller.freeThirdPerson.cameraRotation = new Vector3(20f, 0f, 0f);
        controller.firstPerson.leftCamera = Mirror(rig, "LeftMirror");
        controller.firstPerson.rightCamera = Mirror(rig, "RightMirror");
        controller.firstPerson.backCamera = Mirror(rig, "BackMirror");
        return controller;
    }

    static Camera Mirror(GameObject rig, string name)
    {
        // Each mirror camera is a child of the rig and also carries a CameraInverter.
        GameObject mirror = Build.Child(rig, name, Vector3.zero, typeof(Camera), typeof(CameraInverter));
        return mirror.GetComponent<Camera>();
    }

    /// <summary>
    /// The same layout as Game, but for PUNRaceManager1: no lighting or share objects, and the
    /// camera rig's controller is not kept.
    /// </summary>
    static void Race()
    {
        GameObject level = Build.Root("Level");
        CameraRig();

        GameObject raceObject = Build.Root("Race");
        // A fixed view ID of 2, apart from the menu's 1. Host's remote rpc command reaches this
        // object through its path and this PhotonView.
        raceObject.AddComponent<PhotonView>().viewID = 2;
        PUNRaceManager1 race = raceObject.AddComponent<PUNRaceManager1>();
        race.levelContainer = level.transform;
        race.indicatorPrefab = Resources.Load("UI/Indicator");
        race.accelerometerPrefab = Resources.Load("Inputs/Accelerometer");
        race.arrowsRightPrefab = Resources.Load("Inputs/ArrowsRight");
        race.arrowsLeftPrefab = Resources.Load("Inputs/ArrowsLeft");
        race.visualWheelRightPrefab = Resources.Load("Inputs/WheelRight");
        race.visualWheelLeftPrefab = Resources.Load("Inputs/WheelLeft");

        GameObject canvas = Build.Canvas();
        GameObject hud = Build.Ui(canvas, "Game");
        race.gameContainer = hud;
        race.transmissionConfig = Transmission(hud, race.SetCurrenttransmissionType);
        race.indicatorsContainer = Build.Ui(hud, "Indicators").transform;
        race.inputContainer = Build.Ui(hud, "Input").transform;
        race.timerText = Build.Label(hud, "Timer", string.Empty);
        Build.Click(hud, "Leave", race.LeaveGame);
        // Countdown sits directly under the canvas, outside the Game HUD, so switching the HUD off
        // does not hide it.
        race.countDownText = Build.Label(canvas, "Countdown", string.Empty);

        GameObject rewards = Build.Ui(canvas, "Rewards");
        race.ratingText = Build.Label(rewards, "Rating", string.Empty);
        race.xpText = Build.Label(rewards, "XP", string.Empty);
        race.levelUpText = Build.Label(rewards, "LevelUp", string.Empty);

        GameObject win = Build.Ui(canvas, "Win");
        race.completeLevelSettings.uiPanel = win;
        race.levelTimeText = Build.Label(win, "Time", string.Empty);
        Build.Click(win, "Close", race.CloseGame);
        GameObject lose = Build.Ui(canvas, "Lose");
        race.failedLevelSettings.uiPanel = lose;
        Build.Click(lose, "Close", race.CloseGame);

        // Unlike the menu's preloader, this one starts active.
        race.preloaderPanel = Build.Ui(canvas, "Preloader");
        race.preloaderText = Build.Label(race.preloaderPanel, "Message", string.Empty);
    }

    static void Multiplayer()
    {
        GameObject menuObject = Build.Root("Menu");
        // The menu's PhotonView has the fixed view ID 1.
        menuObject.AddComponent<PhotonView>().viewID = 1;
        PUNMenu menu = menuObject.AddComponent<PUNMenu>();
        menu.unknownCarIcon = Build.Art("UnknownCar");
        menu.buttonPrefab = Resources.Load<GameObject>("UI/LobbyButton");
        // The gradient goes from red at 0 to green at 1 and has no alpha keys.
        menu.winrateGradient = new Gradient();
        menu.winrateGradient.SetKeys(
            new GradientColorKey[] { new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.green, 1f) },
            new GradientAlphaKey[0]);

        GameObject canvas = Build.Canvas();
        Build.Click(canvas, "Back", menu.OnBackPressed);

        // The nickname panel starts hidden.
        GameObject nickname = Build.Ui(canvas, "Nickname", false);
        menu.nicknamePanel = nickname.transform;
        menu.edtNickname = Build.Ui(nickname, "Name").AddComponent<InputField>();
        menu.edtNickname.onValueChanged.AddListener(menu.OnNicknameTextChanged);
        menu.setNicknameButton = Build.Click(nickname, "Set", menu.EnteredNickname);
        // Set starts disabled, so "click Canvas/Nickname/Set" fails with "is disabled" until
        // something makes it interactable. Every edit of the name field goes to
        // OnNicknameTextChanged.
        menu.setNicknameButton.interactable = false;

        GameObject lobby = Build.Ui(canvas, "Lobby");
        menu.lobbyPanel = lobby.transform;
        menu.menuPlayerHolder = Holder(lobby, "Player");
        menu.earnXPText = Build.Label(lobby, "EarnXP", string.Empty);
        menu.lobbyContent = Build.Ui(lobby, "Rooms").transform;
        menu.emptyRoomsText = Build.Label(lobby, "Empty", "No games yet, create one").gameObject;
        // Wrapped in a lambda instead of passed as a method group, so CreateGame's own signature
        // need not match UnityAction.
        Build.Click(lobby, "Create", () => menu.CreateGame());
        Build.Click(lobby, "Quick", menu.QuickGame);
        Build.Click(lobby, "ChangeName", menu.OnChangeNicknameButtonClick);

        GameObject room = Build.Ui(canvas, "Room");
        menu.roomPanel = room.transform;
        menu.hostHolder = Holder(room, "Host");
        menu.playerHolder = Holder(room, "Guest");
        GameObject track = Build.Ui(room, "Track");
        menu.trackSprite = Build.Picture(track, "Preview");
        menu.trackNumberText = Build.Label(track, "Number", string.Empty);
        menu.prevLevelButton = Build.Click(track, "Previous", menu.PreviousTrack);
        menu.nextLevelButton = Build.Click(track, "Next", menu.NextTrack);
        // The random button is stored as its GameObject, while Ready and Start are stored as
        // transforms.
        menu.randomButton = Build.Click(track, "Random", menu.RandomizeTrack).gameObject;
        menu.readyButton = Build.Click(room, "Ready", menu.ChangeReadyState).transform;
        menu.startButton = Build.Click(room, "Start", menu.CallLoadRace).transform;

        // Made inactive, unlike Race's preloader, which starts active.
        menu.preloaderPanel = Build.Ui(canvas, "Preloader", false);
        menu.preloaderMessage = Build.Label(menu.preloaderPanel, "Message", string.Empty);
    }

    /// <summary>
    /// Each holder gets a Waiting placeholder and an Info panel with a car picture, name, star,
    /// level, XP, wins, losses, rate and a Ready label. All of them start active.
    /// </summary>
    static PlayerInfoHolder Holder(GameObject parent, string name)
    {
        GameObject go = Build.Ui(parent, name);
        PlayerInfoHolder holder = go.AddComponent<PlayerInfoHolder>();
        holder.placeholderObject = Build.Label(go, "Waiting", "Waiting for a player...").gameObject;
        holder.mainPanel = Build.Ui(go, "Info");
        holder.CarIcon = Build.Picture(holder.mainPanel, "Car");
        holder.NameText = Build.Label(holder.mainPanel, "Name", string.Empty);
        holder.ratingStar = Build.Picture(holder.mainPanel, "Star");
        holder.levelText = Build.Label(holder.mainPanel, "Level", string.Empty);
        holder.xpText = Build.Label(holder.mainPanel, "XP", string.Empty);
        holder.wins = Build.Label(holder.mainPanel, "Wins", string.Empty);
        holder.looses = Build.Label(holder.mainPanel, "Losses", string.Empty);
        holder.winLooseRate = Build.Label(holder.mainPanel, "Rate", string.Empty);
        holder.readyObject = Build.Label(holder.mainPanel, "Ready", "Ready").gameObject;
        return holder;
    }
}
