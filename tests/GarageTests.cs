/*
 * Drives the garage scene through scripted player commands and checks the resulting scene objects,
 * UI texts, saved progress and log lines. Every test reaches the garage through ToGarage from the
 * shared Play base, sometimes after presetting PlayerInfo values. Run then replays commands such
 * as click, wait and drag in the order given, so that order is the order of the player's actions.
 * Objects are found by hierarchy path strings, so renaming a UI object changes which of these
 * asserts hold.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class GarageTests : Play
{
    /// <summary>
    /// Path prefix for the color buttons. The tests pair Color1 with colors[1] and Color2 with
    /// colors[2] of the car's TuningController.
    /// </summary>
    const string Colors = "Canvas/Main/Colors/Container/";

    [Fact]
    public void NextAndPreviousCycleTheCarsAndOnlyAnOpenCarIsChosen()
    {
        ToGarage();
        OrbitCamera orbit = Get<OrbitCamera>("GarageCamera");
        // At the starting level the second car is closed, so Next moves the orbit target 20 units
        // along x but the chosen car stays Sedan. The wait gives the camera time to arrive before
        // its 6 unit distance is checked to two decimals.
        Run("click Canvas/Main/Next", "wait 1.1");
        Assert.Equal(new Vector3(20f, 0f, 0f), orbit.orbitTarget.position);
        Assert.Equal(6f, Vector3.Distance(orbit.transform.position, orbit.orbitTarget.position), 2);
        Assert.Equal("Sedan", PlayerInfo.CurrentCarName);

        // With LevelReached 2 the Coupe counts as open. Next wraps to the Sedan and Previous comes
        // back to the Coupe, which is then chosen as index 1.
        PlayerInfo.LevelReached = 2;
        Run("click Canvas/Main/Next", "click Canvas/Main/Previous");
        Assert.Equal("Coupe", PlayerInfo.CurrentCarName);
        Assert.Equal(1, PlayerInfo.CurrentCarIndex);
        // The cycle wraps: Next from the Coupe lands on the Sedan again at the origin.
        Run("click Canvas/Main/Next");
        Assert.Equal(Vector3.zero, orbit.orbitTarget.position);
        Assert.Equal("Sedan", PlayerInfo.CurrentCarName);
    }

    [Fact]
    public void ALockedCarShowsItsLevelAndProductAndCannotBeBoughtHere()
    {
        ToGarage();
        // The Buy click reaches a purchase that cannot complete, so the failure is logged while
        // the car stays locked and ads stay on.
        Run("click Canvas/Main/Next", "wait 0.1", "click Canvas/Main/Closed/Buy");
        Assert.Equal("Reach Level 2 to unlock", Text("Canvas/Main/Closed/Text"));
        Assert.Equal("car_coupe", Text("Canvas/Main/Closed/Buy/Title"));
        Assert.Null(Find("Canvas/Main/Select"));
        Assert.Contains("no store here, car_coupe was not bought", Log);
        Assert.True(Get<CarLocker>("Coupe(Clone)").Locked);
        Assert.True(AdsManager.AdsEnabled);

        // The label says Level 2, yet LevelReached 1 already opens the car, so the shown level is
        // the stored index plus one. Stepping away and back is what lets the garage show Select
        // for the car.
        PlayerInfo.LevelReached = 1;
        Run("click Canvas/Main/Previous", "click Canvas/Main/Next");
        Assert.NotNull(Find("Canvas/Main/Select"));
    }

    [Fact]
    public void TheLevelListLocksLevelsNotReachedAndAnOpenOneLoadsItsScene()
    {
        ToGarage();
        Run("click Canvas/Main/Select");
        // Level entries show their index plus one, so entry #1 reads 2. A locked entry does not
        // change the scene when clicked.
        Assert.Equal("2", Text("Canvas/Levels/Content/#1/Number"));
        Assert.NotNull(Find("Canvas/Levels/Content/#1/Locked"));
        Assert.Null(Find("Canvas/Levels/Content/#0/Locked"));
        Run("click Canvas/Levels/Content/#1", "wait 0.1");
        Assert.Equal("GARAGE", Scene);

        // Opening level 0 stores the level index and its location time in SceneTransaction before
        // the scene switch. The defaults -1 and NIGHT make a missing entry fail the asserts.
        Run("click Canvas/Levels/Content/#0");
        Assert.Equal(0, SceneTransaction.Instance.GetInt("level", -1));
        Assert.Equal(DayNightController.LocationTime.DAY, SceneTransaction.Instance.Get("location_time", DayNightController.LocationTime.NIGHT));
        Run("wait 0.1");
        Assert.Equal("GAME", Scene);
    }

    [Fact]
    public void ColorButtonsAfterTheirLockTimeHavePassedPaintTheCarAndThePaintIsKeptInTheLevel()
    {
        // A FirstLaunchDate two hours back puts Color1 past its time lock, so the click paints the
        // body at once and no time dialog opens.
        PlayerInfo.FirstLaunchDate = DateTime.UtcNow.AddHours(-2).Ticks;
        ToGarage();
        Run("click Canvas/Main/Paint", "click " + Colors + "Color1");
        Color blue = Get<TuningController>("Sedan(Clone)").colors[1].color;
        Assert.Equal(blue, Get<Renderer>("Sedan(Clone)/Body").material.color);
        Assert.Null(Find("Canvas/TimeDialog"));
        // The color is read from the car inside the loaded level, which shows the paint choice
        // survives the scene change.
        Run("click Canvas/Main/Colors/Close", "click Canvas/Main/Select", "click Canvas/Levels/Content/#0", "wait 0.1");
        Assert.Equal(blue, Get<Renderer>("Level/Sedan(Clone)/Body").material.color);
    }

    [Fact]
    public void ATimeLockedColorCountsDownFromTheFirstLaunchAndStaysLocked()
    {
        // Thirty minutes after first launch the lock shows about thirty minutes left, as hours :
        // minutes : seconds, so the lock spans about an hour. The pattern accepts 29 or 30 because
        // time passes while the test runs.
        PlayerInfo.FirstLaunchDate = DateTime.UtcNow.AddMinutes(-30).Ticks;
        ToGarage();
        Run("click Canvas/Main/Paint", "wait 0.1");
        Assert.Matches("^0 : (29|30) : [0-5][0-9]$", Text(Colors + "Color1/Lock/Time"));
        Run("click " + Colors + "Color1");
        Assert.Matches("^0 : (29|30) : [0-5][0-9]$", Text("Canvas/TimeDialog/Time"));
        // Without a connection the watch request ends on the no-internet panel. The color stays
        // locked and the time dialog stays open.
        Run("click Canvas/TimeDialog/Watch");
        WaitFor(() => Find("Canvas/NoInternet") != null);
        Assert.True(Get<TuningController>("Sedan(Clone)").colors[1].Locked);
        Assert.NotNull(Find("Canvas/TimeDialog"));
    }

    [Fact]
    public void AnAdLockedColorOffersAVideoThatCannotPlayAndAWatchedRewardUnlocksIt()
    {
        ToGarage();
        Run("click Canvas/Main/Paint", "click " + Colors + "Color2", "click Canvas/VideoDialog/Watch");
        Assert.Contains("no reward video can play here", Log);
        WaitFor(() => Find("Canvas/NoInternet") != null);
        Assert.Null(Find("Canvas/NoVideo"));

        // Firing onRewardWatched directly is enough to close the video dialog and unlock
        // colors[2].
        AdsManager.Instance.onRewardWatched.Invoke();
        Assert.Null(Find("Canvas/VideoDialog"));
        Assert.False(Get<TuningController>("Sedan(Clone)").colors[2].Locked);
    }

    [Fact]
    public void APurchaseUnlocksTheCarAndItsColorsForGoodAndTurnsAdsOff()
    {
        ToGarage();
        Run("click Canvas/Main/Next");
        // Completing the purchase through the button's event with an empty Product has these
        // effects: it removes the closed panel, turns ads off, logs the bought event and unlocks
        // every color of that car.
        Get<IAPButton>("Canvas/Main/Closed/Buy").onPurchaseComplete.Invoke(new Product());
        Assert.Null(Find("Canvas/Main/Closed"));
        Assert.NotNull(Find("Canvas/Main/Select"));
        Assert.False(AdsManager.AdsEnabled);
        Assert.Contains("Flurry: event CAR_BOUGHT {name=Coupe}", Log);
        Assert.All(Get<TuningController>("Coupe(Clone)").colors, c => Assert.False(c.Locked));
        Run("click Canvas/Main/Select", "click Canvas/Levels/Content/#0", "wait 0.1");
        Assert.NotNull(Find("Level/Coupe(Clone)"));

        // After Host.Start and a new trip to the garage, the Coupe is still open and chosen. The
        // purchase and the car choice therefore outlast the restart.
        Host.Start();
        ToGarage();
        Assert.NotNull(Find("Canvas/Main/Select"));
        Assert.Equal("Coupe", PlayerInfo.CurrentCarName);
    }

    [Fact]
    public void TheRotateHintShowsAfterItsDelay()
    {
        ToGarage();
        // The hint is absent at 2.5 s and present by 3.5 s, which brackets its delay.
        Run("wait 2.5");
        Assert.Null(Find("Canvas/RotateHint"));
        Run("wait 1");
        Assert.NotNull(Find("Canvas/RotateHint"));
    }

    [Fact]
    public void DraggingOrbitsTheCameraAndTheRotateHintIsNotShownAfterwards()
    {
        ToGarage();
        OrbitCamera orbit = Get<OrbitCamera>("GarageCamera");
        Transform camera = orbit.transform;
        // As the gesture test shows, drag takes a start x and y followed by an offset. The camera
        // keeps its dragged spot through the wait, away from its start angles but still 6 units
        // from the origin. The drag marks the tutorial viewed, so the hint never appears.
        Run("drag 500 500 200 0");
        Vector3 dragged = camera.position;
        Run("wait 1.1");
        Assert.Equal(dragged, camera.position);
        Assert.NotEqual(Quaternion.Euler(orbit.startAngles.x, orbit.startAngles.y, 0f) * Vector3.back * orbit.distance, camera.position);
        Assert.Equal(6f, Vector3.Distance(camera.position, Vector3.zero), 2);
        Assert.True(PlayerInfo.GarageTutorialViewed);
        Run("wait 3");
        Assert.Null(Find("Canvas/RotateHint"));
    }

    [Fact]
    public void BackClosesTheLevelListAndMenuReturnsToTheMainMenu()
    {
        ToGarage();
        Run("click Canvas/Main/Select", "click Canvas/Levels/Back");
        Assert.Null(Find("Canvas/Levels"));
        Assert.NotNull(Find("Canvas/Main"));
        Run("click Canvas/Main/Menu", "wait 0.1");
        Assert.Equal("MAIN_MENU", Scene);
    }
}
