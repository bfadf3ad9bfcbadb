/*
 * Builds each scene's objects in code, sets their fields and button actions the way the inspector
 * would, then calls Build.Activate. Create picks a builder by OGScene, and the builders make
 * objects through Build and connect the game's components to one another. The helpers Path and
 * Popup make the repeated pieces. The menu's scene buttons call SceneLoader.LoadScene with an
 * OGScene value cast to int, and the control type the player picks is written to PlayerInfo.
 */
using RALNEDEX;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scenes as the engine would load them, wired as the inspector would.
/// </summary>
public static partial class Scenes
{
    public static void Create(OGScene scene)
    {
        // GAME and GAME_DARK both build Game and differ only in the DayNightController time, while
        // MULTIPLAYER_GAME builds Race. A value with no case builds nothing but still reaches
        // Build.Activate.
        switch (scene)
        {
            case OGScene.INIT: Init(); break;
            case OGScene.PRELOADER: Preloader(); break;
            case OGScene.MAIN_MENU: MainMenu(); break;
            case OGScene.GARAGE: Garage(); break;
            case OGScene.GAME: Game(DayNightController.LocationTime.DAY); break;
            case OGScene.GAME_DARK: Game(DayNightController.LocationTime.NIGHT); break;
            case OGScene.MULTIPLAYER: Multiplayer(); break;
            case OGScene.MULTIPLAYER_GAME: Race(); break;
        }
        Build.Activate();
    }

    static void Init()
    {
        Build.Root("Init").AddComponent<InitScript>();
        Build.Root("Analytics").AddComponent<Analytics.AnalyticsConfig>();
        Build.Root("Ads").AddComponent<AdsManager>();
        GameObject splash = Build.Ui(Build.Canvas(), "Splash", true, typeof(Image));
        // ScreenFader takes a plain int, so it gets MAIN_MENU's enum value; reordering OGScene
        // changes which scene this and the LoadScene calls below name.
        splash.AddComponent<ScreenFader>().nextlevelIndex = (int)OGScene.MAIN_MENU;
    }

    static void Preloader()
    {
        Build.Root("Loader").AddComponent<SceneLoader>();
        Build.Label(Build.Canvas(), "Loading", "Loading...");
    }

    static void MainMenu()
    {
        Camera camera = Build.Root("Main Camera").AddComponent<Camera>();
        GameObject paths = Build.Root("CameraPaths");
        // Both paths move the same camera: Path1 runs along z from (0, 3, -10) to (0, 3, -6), and
        // Path2 runs along x from (10, 3, 0) to (6, 3, 0), each with its own Euler rotation.
        MovingCameraController[] moving = new MovingCameraController[]
        {
            Path(paths, "Path1", camera, new Vector3(0f, 3f, -10f), new Vector3(0f, 3f, -6f), new Vector3(10f, 0f, 0f)),
            Path(paths, "Path2", camera, new Vector3(10f, 3f, 0f), new Vector3(6f, 3f, 0f), new Vector3(10f, -90f, 0f))
        };

        GameObject music = Build.Root("Music");
        // One clip of 44100 × 90 samples per channel at 44100 Hz, which is 90 seconds, in two
        // channels and not streamed.
        music.AddComponent<StaticSoundManager>().musicLoop = new AudioClip[] { AudioClip.Create("menu_theme", 44100 * 90, 2, 44100, false) };

        GameObject canvas = Build.Canvas();
        MainMenuCameraController controller = camera.gameObject.AddComponent<MainMenuCameraController>();
        controller.animationConfig = new MainMenuCameraController.AnimationConfig();
        controller.fadeSprite = Build.Picture(canvas, "Fade");
        controller.mainCamera = camera;
        controller.movingCameras = moving;

        Build.Click(canvas, "Garage", () => SceneLoader.LoadScene((int)OGScene.GARAGE, true, true));
        Build.Click(canvas, "Multiplayer", () => SceneLoader.LoadScene((int)OGScene.MULTIPLAYER, true, true));

        GameObject controls = Build.Ui(canvas, "Controls");
        // Makes one button per ControlType name, with no click action of its own; selection goes
        // through the RadioGroup added after them.
        foreach (string name in System.Enum.GetNames(typeof(PlayerInfo.ControlType)))
        {
            Build.Click(controls, name, null);
        }
        RadioGroup group = controls.AddComponent<RadioGroup>();
        group.selectedItem = (int)PlayerInfo.SelectedControlType;
        // The index is cast straight to ControlType and back, so this relies on the control types
        // being numbered 0, 1, 2… in the order GetNames lists the buttons.
        group.onSelectedItemChanged = index => PlayerInfo.SelectedControlType = (PlayerInfo.ControlType)index;

        Tutorial tutorial = Build.Ui(canvas, "Tutorial").AddComponent<Tutorial>();
        tutorial.target = Build.Label(canvas, "Hint", "Pick a car in the garage, then park it").gameObject;
        tutorial.delayTime = 2f;
        tutorial.prefsTag = "tutorial_menu";
    }

    /// <summary>
    /// The holder sits at the parent's origin with Start and End children at the given points; the
    /// rotation is only stored as an Euler vector here, not applied to any transform.
    /// </summary>
    static MovingCameraController Path(GameObject parent, string name, Camera camera, Vector3 start, Vector3 end, Vector3 rotation)
    {
        GameObject go = Build.Child(parent, name, Vector3.zero);
        MovingCameraController path = go.AddComponent<MovingCameraController>();
        path.startPoint = Build.Child(go, "Start", start).transform;
        path.endPoint = Build.Child(go, "End", end).transform;
        path.rotation = rotation;
        path.Camera = camera;
        return path;
    }

    static void Garage()
    {
        GameObject cameraObject = Build.Root("GarageCamera");
        Camera camera = cameraObject.AddComponent<Camera>();
        // OrbitCamera hooks onto drags in OnEnable only if GestureDetector.Instance is set by
        // then; the detector is added on the line before it.
        cameraObject.AddComponent<GestureDetector>();
        cameraObject.AddComponent<OrbitCamera>();
        GarageController garage = cameraObject.AddComponent<GarageController>();
        garage.mainCamera = camera;
        garage.rotateHelpDisplayDelay = 3f;

        GameObject spawns = Build.Root("Spawns");
        // Two spawn points: one at the origin and one 20 units along x.
        garage.spawnPoints = new Transform[]
        {
            Build.Child(spawns, "Spawn0", Vector3.zero).transform,
            Build.Child(spawns, "Spawn1", new Vector3(20f, 0f, 0f)).transform
        };

        GameObject canvas = Build.Canvas();
        GameObject main = Build.Ui(canvas, "Main");
        GameObject levels = Build.Ui(canvas, "Levels");
        garage.selectLevelConfig.mainPanel = main;
        garage.selectLevelConfig.selectLevelPanel = levels;
        garage.selectLevelConfig.scrollViewContent = Build.Ui(levels, "Content");
        // The level button prefab is loaded by its path from Resources rather than assigned
        // directly.
        garage.selectLevelConfig.buttonPrefab = Resources.Load("UI/LevelButton");
        Build.Click(levels, "Back", garage.OnBackButtonPressed);

        Build.Click(main, "Previous", garage.Previous);
        Build.Click(main, "Next", garage.Next);
        // Of the main panel's buttons, only Select is also stored on the garage, as selectButton.
        garage.selectButton = Build.Click(main, "Select", garage.Select).gameObject;
        Build.Click(main, "Menu", garage.OnMenuButtonClick);

        GameObject colors = Build.Ui(main, "Colors", false);
        // Paint and Close both switch the Colors panel and tell the garage, so each show pairs
        // with OnColorPanelShown and each hide with OnColorPanelHidden.
        Build.Click(main, "Paint", () =>
        {
            colors.SetActive(true);
            garage.OnColorPanelShown();
        });
        Build.Click(colors, "Close", () =>
        {
            colors.SetActive(false);
            garage.OnColorPanelHidden();
        });
        GameObject container = Build.Ui(colors, "Container");
        garage.colorPanel.container = container.transform;
        // Three swatches, Color0 to Color2, each wired to its own Button, that button's Image, a
        // Lock child and an empty Time label inside the lock.
        for (int i = 0; i < 3; i++)
        {
            Button button = Build.Click(container, "Color" + i, null);
            ColorButton colorButton = button.gameObject.AddComponent<ColorButton>();
            colorButton.button = button;
            colorButton.image = button.GetComponent<Image>();
            colorButton.lockObject = Build.Ui(button.gameObject, "Lock");
            colorButton.timeText = Build.Label(colorButton.lockObject, "Time", string.Empty);
        }

        GameObject closed = Build.Ui(main, "Closed");
        garage.closedHolder = closed.AddComponent<ClosedOverlayHolder>();
        garage.closedHolder.text = Build.Label(closed, "Text", string.Empty);
        Button buy = Build.Click(closed, "Buy", null);
        // The purchase button is Unity IAP's IAPButton, given a Title label for its text.
        garage.closedHolder.iapButton = buy.gameObject.AddComponent<UnityEngine.Purchasing.IAPButton>();
        garage.closedHolder.iapButton.titleText = Build.Label(buy.gameObject, "Title", string.Empty);

        garage.rotateHelpImage = Build.Label(canvas, "RotateHint", "Drag to turn the camera").gameObject;

        GameObject timeDialog = Build.Ui(canvas, "TimeDialog", false);
        garage.timeDialog = timeDialog.AddComponent<TimeDialogHolder>();
        garage.timeDialog.image = Build.Picture(timeDialog, "Preview");
        garage.timeDialog.timeText = Build.Label(timeDialog, "Time", string.Empty);
        // Each dialog gets a fresh UnityEvent for onVideoClick before its Watch button is bound to
        // the holder's OnVideoClick.
        garage.timeDialog.onVideoClick = new UnityEngine.Events.UnityEvent();
        Build.Click(timeDialog, "Watch", garage.timeDialog.OnVideoClick);
        // Close passes the dialog itself and false, the same pattern Popup uses for its Ok button.
        Build.Toggle(timeDialog, "Close", timeDialog, false);

        GameObject videoDialog = Build.Ui(canvas, "VideoDialog", false);
        garage.videoDialog = videoDialog.AddComponent<VideoDialogHolder>();
        garage.videoDialog.image = Build.Picture(videoDialog, "Preview");
        garage.videoDialog.onVideoClick = new UnityEngine.Events.UnityEvent();
        garage.videoDialog.button = Build.Click(videoDialog, "Watch", garage.videoDialog.OnVideoClick);
        Build.Toggle(videoDialog, "Close", videoDialog, false);

        garage.noInternetPopup = Popup(canvas, "NoInternet", "No internet connection");
        garage.noVideoPopup = Popup(canvas, "NoVideo", "No video available now");
    }

    /// <summary>
    /// Builds a named popup under the canvas with a Message label and an Ok toggle aimed at the
    /// popup itself; the garage keeps the two it makes for no internet and no video.
    /// </summary>
    static GameObject Popup(GameObject canvas, string name, string message)
    {
        GameObject popup = Build.Ui(canvas, name, false);
        Build.Label(popup, "Message", message);
        Build.Toggle(popup, "Ok", popup, false);
        return popup;
    }
}
