/*
 * Builds the objects that scene code loads by path. One inactive Resources object is kept across
 * scene loads, with the folders Cars, Markers, Locations, Inputs, UI, Bullets and Collectables
 * under it, so child paths such as Inputs/ArrowsRight match the Resources.Load paths used by the
 * scene builders. Cars carry physics, visuals, camera views, tuning colours and unlock data. Each
 * location lays out a start, end points, parked cars and a wall along +z. The root is never
 * activated here, so none of these components wake while they sit under it.
 */
using EVP;
using RALNEDEX;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The assets under Resources: cars, locations, input prefabs, UI prefabs, the explosion and the
/// objects another player places in a race.
/// </summary>
public static class Prefabs
{
    public static void Create()
    {
        GameObject resources = new GameObject("Resources");
        resources.SetActive(false);
        Object.DontDestroyOnLoad(resources);

        GameObject cars = Folder(resources, "Cars");
        // Sedan needs 0 levels and has an empty product id. Coupe needs 2 levels and has the
        // product id car_coupe.
        Car(cars, "Sedan", 0, string.Empty);
        Car(cars, "Coupe", 2, "car_coupe");

        GameObject markers = Folder(resources, "Markers");
        GameObject arrow = Build.Child(markers, "EndPointArrow", Vector3.zero);
        // A green arrow, given to every location as its end point indicator.
        Build.Body(arrow, Build.Paint("Arrow", Color.green));

        GameObject locations = Folder(resources, "Locations");
        // Parking1: day, in GAME, end points at z 12 and 22, wall at z 34, tutorial on. Parking2:
        // night, in GAME_DARK, one end point at z 12, wall at z 25.
        LevelController first = Location(locations, "Parking1", OGScene.GAME, DayNightController.LocationTime.DAY, arrow, 34f, 12f, 22f);
        first.showTutorial = true;
        Location(locations, "Parking2", OGScene.GAME_DARK, DayNightController.LocationTime.NIGHT, arrow, 25f, 12f);

        GameObject inputs = Folder(resources, "Inputs");
        // The accelerometer input gets no ArrowsInput child, unlike the four below, which is why
        // Host's steer command finds nothing with it.
        Build.Ui(inputs, "Accelerometer", true, typeof(VehicleMobileInput));
        foreach (string name in new string[] { "ArrowsRight", "ArrowsLeft", "WheelRight", "WheelLeft" })
        {
            GameObject input = Build.Ui(inputs, name, true, typeof(VehicleMobileInput));
            Build.Ui(input, "Steering", true, typeof(ArrowsInput));
        }

        GameObject ui = Folder(resources, "UI");
        Build.Ui(ui, "Indicator", true, typeof(Image));
        LevelButton(ui);
        LobbyButton(ui);

        GameObject explosion = Build.Child(resources, "Explosion", Vector3.zero);
        // The explosion is set to destroy itself after a timeout of 1.
        explosion.AddComponent<SelfDestruct>().timeout = 1f;

        GameObject bullets = Folder(resources, "Bullets");
        // The bullets carry the Bullet tag and the coin the Collectable tag, each with its own
        // effect component.
        Placed(bullets, "SlowDown", "Bullet").AddComponent<BulletEffectSlowDown>();
        Placed(bullets, "Spin", "Bullet").AddComponent<BulletEffectSpin>();
        Placed(Folder(resources, "Collectables"), "Coin", "Collectable").AddComponent<CollectableEffect>();
    }

    static GameObject Folder(GameObject parent, string name)
    {
        return Build.Child(parent, name, Vector3.zero);
    }

    static void Car(GameObject folder, string name, int reachLevelCount, string productId)
    {
        GameObject car = Build.Child(folder, name, Vector3.zero);
        // A 1000 mass body with a solid 2 by 1.5 by 4 box collider.
        car.AddComponent<Rigidbody>().mass = 1000f;
        Build.Box(car, new Vector3(2f, 1.5f, 4f), false);
        car.AddComponent<VehicleController>();
        car.AddComponent<CollidersDetector>();

        Renderer body = Build.Body(Build.Child(car, "Body", Vector3.zero), Build.Paint(name + "Paint", Color.white));
        VehicleVisuals visuals = car.AddComponent<VehicleVisuals>();
        visuals.lights = new GameObject[] { Build.Child(car, "Lights", new Vector3(0f, 0.6f, 2f)) };
        visuals.backLights = new GameObject[] { Build.Child(car, "BackLights", new Vector3(0f, 0.6f, -2f)) };
        // Front lights start on and back lights off.
        visuals.backLights[0].SetActive(false);
        visuals.saloon = new GameObject[] { Build.Child(car, "Saloon", new Vector3(0f, 0.8f, 0f)) };

        VehicleConfig config = car.AddComponent<VehicleConfig>();
        config.viewDistance = 8f;
        // The driver's view sits 0.4 left of centre. The two mirror views sit at x of minus and
        // plus 1.1, and the back view is on the centre line.
        config.driverView = Build.Child(car, "DriverView", new Vector3(-0.4f, 1.1f, 0.3f)).transform;
        config.leftMirrorView = View(car, "LeftMirrorView", new Vector3(-1.1f, 1f, 0.8f));
        config.rightMirrorView = View(car, "RightMirrorView", new Vector3(1.1f, 1f, 0.8f));
        config.backView = View(car, "BackView", new Vector3(0f, 1.2f, 0f));

        TuningController tuning = car.AddComponent<TuningController>();
        // Sets the car object's tag, for example tuning_Sedan.
        tuning.tag = "tuning_" + name;
        tuning.colorRenderers = new Renderer[] { body };
        tuning.defaultColorMaterial = body.material;
        // All three colour states share one CarPaint material and differ by id, colour and lock:
        // red has none, blue is locked by Time and gold by Ad.
        Material paint = Build.Paint("CarPaint", Color.white);
        tuning.colors = new TuningController.ColorState[]
        {
            Colour(name + "_red", paint, new Color(0.8f, 0.1f, 0.1f), TuningController.ColorState.LockType.NONE),
            Colour(name + "_blue", paint, new Color(0.1f, 0.2f, 0.8f), TuningController.ColorState.LockType.Time),
            Colour(name + "_gold", paint, new Color(0.9f, 0.7f, 0.1f), TuningController.ColorState.LockType.Ad)
        };

        CarConfig carConfig = car.AddComponent<CarConfig>();
        carConfig.CarName = name;
        carConfig.CarIcon = Build.Art(name + "Icon");
        CarLocker locker = car.AddComponent<CarLocker>();
        locker.reachLevelCount = reachLevelCount;
        locker.productId = productId;
        car.AddComponent<PhotonView>();
        car.AddComponent<Damage>();
    }

    static Transform View(GameObject car, string name, Vector3 position)
    {
        Transform view = Build.Child(car, name, position).transform;
        // A world yaw of 180 degrees, so each view faces -z, behind a car that faces +z.
        view.rotation = Quaternion.Euler(0f, 180f, 0f);
        return view;
    }

    static TuningController.ColorState Colour(string id, Material material, Color color, TuningController.ColorState.LockType lockType)
    {
        TuningController.ColorState state = new TuningController.ColorState();
        state.ID = id;
        state.material = material;
        state.color = color;
        state.preview = Build.Art(id);
        state.lockType = lockType;
        return state;
    }

    /// <summary>
    /// A location along +z: the start at the origin, end points that the car enters facing their
    /// right axis, parked cars beside the first one and a wall at the far end.
    /// </summary>
    static LevelController Location(GameObject folder, string name, OGScene scene, DayNightController.LocationTime time, GameObject arrow, float wallDistance, params float[] endPoints)
    {
        GameObject location = Build.Child(folder, name, Vector3.zero);
        LevelController level = location.AddComponent<LevelController>();
        level.levelScene = scene;
        level.time = time;
        level.levelPreviewImage = Build.Art(name + "Preview");
        level.endPointIndicator = arrow;
        level.startPoint = Build.Child(location, "Start", Vector3.zero).transform;
        level.endPoints = new Transform[endPoints.Length];
        for (int i = 0; i < endPoints.Length; i++)
        {
            GameObject point = Build.Child(location, "EndPoint" + (i + 1), new Vector3(0f, 0f, endPoints[i]), typeof(CollidersDetector), typeof(BasicColorChanger));
            // A yaw of -90 degrees turns the local right axis onto +z. The 5 by 2 by 3 trigger box
            // below then spans 5 along the drive direction and 3 across it.
            point.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
            Build.Box(point, new Vector3(5f, 2f, 3f), true);
            Build.Body(point, Build.Paint("EndPoint", Color.white));
            level.endPoints[i] = point.transform;
        }
        foreach (float x in new float[] { -4f, 4f })
        {
            // Two parked cars stand at x -4 and 4, level with the first end point, so a location
            // needs at least one end point.
            GameObject parked = Build.Child(location, "ParkedCar", new Vector3(x, 0f, endPoints[0]), typeof(CarColorChanger));
            Build.Box(parked, new Vector3(2f, 1.5f, 4f), false);
            Build.Body(parked, Build.Paint("ParkedCar", Color.white));
        }
        GameObject wall = Build.Child(location, "Wall", new Vector3(0f, 0f, wallDistance));
        // The wall is tagged World and is 12 wide, 3 high and 1 deep.
        wall.tag = "World";
        Build.Box(wall, new Vector3(12f, 3f, 1f), false);
        return level;
    }

    static void LevelButton(GameObject folder)
    {
        GameObject go = Build.Ui(folder, "LevelButton", true, typeof(Image), typeof(Button));
        // The holder takes the Button added on the same object, plus a preview picture, a number
        // label and a Locked label as its lock overlay.
        MenuButtonHolder holder = go.AddComponent<MenuButtonHolder>();
        holder.button = go.GetComponent<Button>();
        holder.image = Build.Picture(go, "Preview");
        holder.text = Build.Label(go, "Number", string.Empty);
        holder.lockOverlay = Build.Label(go, "Locked", "Locked").gameObject;
    }

    static void LobbyButton(GameObject folder)
    {
        GameObject go = Build.Ui(folder, "LobbyButton", true, typeof(Image), typeof(Button));
        LobbyButtonHolder holder = go.AddComponent<LobbyButtonHolder>();
        holder.text = Build.Label(go, "Name", string.Empty);
        holder.inGameObject = Build.Label(go, "InGame", "In game").gameObject;
    }

    /// <summary>
    /// An object that another player places in a race: a trigger box on a still body.
    /// </summary>
    static GameObject Placed(GameObject folder, string name, string tag)
    {
        // Each placed object has a PhotonView, a tag, a kinematic Rigidbody and a 1 by 1 by 1
        // trigger box.
        GameObject go = Build.Child(folder, name, Vector3.zero, typeof(PhotonView));
        go.tag = tag;
        go.AddComponent<Rigidbody>().isKinematic = true;
        Build.Box(go, Vector3.one, true);
        return go;
    }
}
