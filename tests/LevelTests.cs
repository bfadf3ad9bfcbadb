/*
 * Plays parking levels through scripted gear slider, steer, tilt, wait and click commands, then
 * checks the car, cameras, end points, HUD and the completion and failure flow. ToLevel loads a
 * level by index, and Car and Slider come from the shared Play base. Cameras looks up the
 * controller on CameraRig each time it is read, so it always gets the instance in the current
 * scene. ParkAhead is the basic move: two calls clear level 0 and one clears level 1. Many asserts
 * depend on wait lengths matching the car's speed.
 */
using RALNEDEX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LevelTests : Play
{
    /// <summary>
    /// End points are named by appending 1 or 2. Only the current one exists, because point 2
    /// appears only once point 1 is cleared.
    /// </summary>
    const string Point = "Level/Parking1(Clone)/EndPoint";

    static GameCameraController Cameras
    {
        get { return Get<GameCameraController>("CameraRig"); }
    }

    /// <summary>
    /// Drives 2 s in D from a stop, then parks: 9.6 m further on.
    /// </summary>
    static void ParkAhead()
    {
        // Slider position 3 is D, 1 is reverse and 0 is P, as the gear tests show. The last wait
        // lets the stop in P register.
        Run(Slider + "3", "wait 2", Slider + "0", "wait 1");
    }

    [Fact]
    public void TheLevelStartsWithTheChosenInputAndCarInParkBehindTheChaseCamera()
    {
        // ARROWS_LEFT makes the level spawn the ArrowsLeft input. The car starts at the origin in
        // P with the main chase camera, which is more than 5 units behind after a second.
        PlayerInfo.SelectedControlType = PlayerInfo.ControlType.ARROWS_LEFT;
        ToLevel(0);
        Assert.NotNull(Find("Level/Parking1(Clone)"));
        VehicleMobileInput input = Get<VehicleMobileInput>("Canvas/Game/Input/ArrowsLeft(Clone)");
        Assert.Equal(VehicleMobileInput.Transmission.P, input.TransInput);
        Assert.Equal(Vector3.zero, Car.transform.position);
        Assert.Equal(GameCameraController.CameraMode.TP_Main, Cameras.cameraMode);
        Assert.Equal(Car.transform, Cameras.target);
        Run("wait 1");
        Assert.True(Cameras.mainCamera.transform.position.z < -5f);

        // steer -1 turns the car left, so its forward vector gains a negative x.
        Run(Slider + "3", "steer -1", "wait 1");
        Assert.True(Car.transform.forward.x < -0.05f);
    }

    [Fact]
    public void TheGearSliderDrivesTheCarAndTurnsTheCameraInReverse()
    {
        ToLevel(0);
        Run(Slider + "3", "wait 1");
        float forward = Car.transform.position.z;
        Assert.True(forward > 1f);
        Assert.Equal(Color.green, Get<Text>("Canvas/Game/Transmission/D").color);

        // Three seconds in reverse move the car back past its D position, switch to the rear
        // camera and turn the D label back to white.
        Run(Slider + "1", "wait 3");
        Assert.True(Car.transform.position.z < forward);
        Assert.Equal(GameCameraController.CameraMode.TP_Back, Cameras.cameraMode);
        Assert.Equal(Color.white, Get<Text>("Canvas/Game/Transmission/D").color);

        // After half a second in P the car holds still and the camera returns to the main chase
        // mode.
        Run(Slider + "0", "wait 0.5");
        Vector3 stopped = Car.transform.position;
        Run("wait 1");
        Assert.Equal(stopped, Car.transform.position);
        Assert.Equal(GameCameraController.CameraMode.TP_Main, Cameras.cameraMode);

        // With the default accelerometer input, tilt 1 steers right, the opposite of steer -1
        // above.
        Run("tilt 1", Slider + "3", "wait 1");
        Assert.True(Car.transform.forward.x > 0.05f);
    }

    [Fact]
    public void AnEndPointLightsUpWhileTheCarIsInItAndCountsOnlyInPark()
    {
        ToLevel(0);
        // Only point 1 exists at the start. Driving into it lights its emission green, but it
        // counts only after shifting to P. That removes it, spawns point 2 and turns the first
        // stage indicator green.
        Assert.Null(Find(Point + "2"));
        Run(Slider + "3", "wait 2");
        Assert.Equal(Color.green, Get<Renderer>(Point + "1").material.GetColor("_EmissionColor"));
        Assert.NotNull(Find(Point + "1"));

        Run(Slider + "0", "wait 1");
        Assert.Null(Find(Point + "1"));
        Assert.NotNull(Find(Point + "2"));
        Assert.Equal(Color.green, Get<Image>("Canvas/Game/Indicators/#0").color);
        Assert.Equal(Color.grey, Get<Image>("Canvas/Game/Indicators/#1").color);
    }

    [Fact]
    public void ACarFacingAwayFromTheEndPointIsNotCounted()
    {
        ToLevel(0);
        // The car sits inside the zone but turned 180 degrees, and the point stays white and in
        // place, so the heading is part of the check.
        Car.transform.position = new Vector3(0f, 0f, 12f);
        Car.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Run("wait 1");
        Assert.NotNull(Find(Point + "1"));
        Assert.Equal(Color.white, Get<Renderer>(Point + "1").material.GetColor("_EmissionColor"));
    }

    [Fact]
    public void ParkingAtTheLastEndPointCompletesTheLevelWithItsTimeOnce()
    {
        ToLevel(0);
        // The 60 s wait pushes the time past a minute, so it reads 1 : 0x.xxx. The restart run has
        // no such wait and reads under a minute.
        Run("wait 60");
        ParkAhead();
        ParkAhead();
        Assert.NotNull(Find("Canvas/Complete"));
        Assert.Null(Find("Canvas/Game"));
        Assert.Matches(@"^1 : 0\d\.\d{3}$", Text("Canvas/Complete/Time"));
        Assert.Equal(1, PlayerInfo.LevelReached);
        Assert.Contains("Flurry: event LEVEL_TIME_EVENT (timed)", Log);
        Assert.Contains("Flurry: event LEVEL_COMPLETED {level=0}", Log);
        Assert.Contains("Flurry: event LEVEL_REACHED {level=1}", Log);
        Assert.Contains("Ads: interstitial at MissionEnd", Log);

        Run("click Canvas/Complete/Restart");
        ParkAhead();
        ParkAhead();
        Assert.Matches(@"^\d\d\.\d{3}$", Text("Canvas/Complete/Time"));
        // A second completion neither logs LEVEL_REACHED again nor raises LevelReached, so
        // progress is granted once.
        Assert.Equal(1, Logged("LEVEL_REACHED"));
        Assert.Equal(1, PlayerInfo.LevelReached);
    }

    [Fact]
    public void HittingTheWallFailsTheLevelOnceAndAnAdShowsFromTheSecondFailure()
    {
        PlayerInfo.LevelReached = 1;
        ToLevel(1);
        // Eight seconds in D reach the wall. The level fails, the input is forced to P, and the
        // first failure shows no ad.
        Run(Slider + "3", "wait 8");
        Assert.NotNull(Find("Canvas/Failed"));
        Assert.Equal(VehicleMobileInput.Transmission.P, Get<GameController>("GameController").mobileInput.TransInput);
        Assert.Equal(1, Logged("LEVEL_FAILED {level=1}"));
        Assert.DoesNotContain("Ads:", Log);

        // A crash into the parked car from inside the end point leaves the car in P there.
        Run("click Canvas/Failed/Restart", Slider + "3", "wait 2", "tilt 1", "wait 2.5");
        Assert.NotNull(Find("Canvas/Failed"));
        Assert.DoesNotContain("LEVEL_COMPLETED", Log);
        Assert.Equal(1, PlayerInfo.LevelReached);
        Assert.Equal(2, Logged("LEVEL_FAILED"));
        // Two failures give exactly one interstitial, the one from the second failure.
        Assert.Equal(1, Logged("Ads: interstitial at MissionEnd"));
        Run("click Canvas/Failed/Exit", "wait 0.1");
        Assert.Equal("GARAGE", Scene);
    }

    [Fact]
    public void RestartResetsTheCarAndStagesAndNextLoadsTheNextLocationThenTheGarage()
    {
        ToLevel(0);
        ParkAhead();
        ParkAhead();
        // Restart puts the car back at the origin in P, brings back point 1 and greys the first
        // indicator.
        Run("click Canvas/Complete/Restart", "wait 0.1");
        Assert.Equal(Vector3.zero, Car.transform.position);
        Assert.Equal(VehicleMobileInput.Transmission.P, Get<VehicleMobileInput>("Canvas/Game/Input/Accelerometer(Clone)").TransInput);
        Assert.NotNull(Find(Point + "1"));
        Assert.Equal(Color.grey, Get<Image>("Canvas/Game/Indicators/#0").color);

        ParkAhead();
        ParkAhead();
        // Next replaces the level: the old parking prefab is gone and exactly one input drives the
        // car. Level 1 needs a single ParkAhead, and Next after it returns to the garage.
        Run("click Canvas/Complete/Next", "wait 0.1");
        Assert.Null(Find("Level/Parking1(Clone)"));
        VehicleMobileInput[] inputs = (VehicleMobileInput[])Object.FindObjectsOfType(typeof(VehicleMobileInput));
        Assert.Single(inputs);
        Assert.Equal(Car, inputs[0].target.gameObject);
        ParkAhead();
        Assert.Equal(2, PlayerInfo.LevelReached);
        Run("click Canvas/Complete/Next", "wait 0.1");
        Assert.Equal("GARAGE", Scene);
    }

    [Fact]
    public void ScreenshotModeOrbitsAndZoomsTheFreeCameraAndSharesTheTime()
    {
        PlayerInfo.LevelReached = 1;
        ToLevel(1);
        Run(Slider + "3", "wait 2", Slider + "0", "wait 1", "click Canvas/Complete/Screenshot", "wait 1");
        Assert.Equal(GameCameraController.CameraMode.TP_Free, Cameras.cameraMode);
        Transform camera = Cameras.mainCamera.transform;
        Vector3 before = camera.position;
        Run("drag 500 500 400 0", "wait 1");
        Assert.NotEqual(before, camera.position);
        // A large pinch either way settles at 3 and 8 units from the car, so the free camera's
        // zoom is held to that range.
        Run("pinch 1000", "wait 1");
        Assert.Equal(3f, Vector3.Distance(camera.position, Car.transform.position), 1);
        Run("pinch -1000", "wait 1");
        Assert.Equal(8f, Vector3.Distance(camera.position, Car.transform.position), 1);

        // The share text carries the level number 2 and a time with two decimals. Sharing returns
        // to the Complete panel and the main camera.
        Run("click Canvas/Screenshot/Share");
        Assert.Matches("Share: .* 2 .* [0-9][.,][0-9]{2} .*https://example.com/parking", Log);
        Assert.NotNull(Find("Canvas/Complete"));
        Assert.Equal(GameCameraController.CameraMode.TP_Main, Cameras.cameraMode);
        Run("click Canvas/Complete/Screenshot", "click Canvas/Screenshot/Back");
        Assert.NotNull(Find("Canvas/Complete"));
        Assert.Null(Find("Canvas/Screenshot"));
    }

    [Fact]
    public void TheViewButtonCyclesTheViewsAndFirstPersonShowsTheMirroredMirrors()
    {
        ToLevel(0);
        // The left mirror camera is off in the chase view. FP_Main turns it on with a negative
        // projection [0,0], which mirrors it horizontally. Toggling the controller's enabled flag
        // keeps it on. The button cycles TP_Main, FP_Main, TP_Free and back.
        Camera left = Get<Camera>("CameraRig/LeftMirror");
        Assert.False(left.enabled);
        Run("click Canvas/Game/View", "wait 0.1");
        Assert.Equal(GameCameraController.CameraMode.FP_Main, Cameras.cameraMode);
        Assert.True(left.enabled);
        Assert.True(left.projectionMatrix[0, 0] < 0f);
        Cameras.enabled = false;
        Cameras.enabled = true;
        Assert.True(left.enabled);
        Run("click Canvas/Game/View");
        Assert.Equal(GameCameraController.CameraMode.TP_Free, Cameras.cameraMode);
        Assert.False(left.enabled);
        Run("click Canvas/Game/View");
        Assert.Equal(GameCameraController.CameraMode.TP_Main, Cameras.cameraMode);
    }

    [Fact]
    public void ANightLocationLoadsInTheDarkSceneWithTheNightLighting()
    {
        // Level 1 is a night location. It loads GAME_DARK with a dim sun, night sky and
        // reflection, street lamps and no day props.
        PlayerInfo.LevelReached = 1;
        ToLevel(1);
        Assert.Equal("GAME_DARK", Scene);
        Assert.Equal(0.3f, Get<Light>("Lighting/Sun").intensity);
        Assert.Equal("NightSky", RenderSettings.skybox.name);
        Assert.Equal("NightReflection", RenderSettings.customReflection.name);
        Assert.Equal(0.2f, RenderSettings.reflectionIntensity);
        Assert.NotNull(Find("Lighting/StreetLamps"));
        Assert.Null(Find("Lighting/DayProps"));
    }

    [Fact]
    public void TheTutorialLevelHintsToDriveThenToParkInTheEndPoint()
    {
        // The drive hint is shown until the car moves in D. The parking hint appears after a
        // further 2 s.
        ToLevel(0);
        Assert.NotNull(Find("Canvas/Game/DriveHint"));
        Assert.Null(Find("Canvas/Game/ParkingHint"));
        Run(Slider + "3", "wait 0.1");
        Assert.Null(Find("Canvas/Game/DriveHint"));
        Run("wait 2");
        Assert.NotNull(Find("Canvas/Game/ParkingHint"));
    }
}
