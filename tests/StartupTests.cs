/*
 * Checks startup and the main menu: the splash fading into the preloader and then the menu, a
 * stored old version resetting progress, the menu cameras taking turns behind fades, a single
 * music player kept across scenes, a hint shown only once, and the choice of controls.
 * NewVersionTests overrides Setup, which Play's constructor calls after clearing PlayerPrefs and
 * before Host.Start, so its stored values are what startup reads. MenuTests reaches the menu with
 * a 5.2 s wait and drives everything else with host commands and frames.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartupTests : Play
{
    [Fact]
    public void SplashLoadsTheMainMenuThroughThePreloaderWithAnalyticsAndMusic()
    {
        // At 4.9 s the splash is still fully opaque in the INIT scene.
        Run("wait 4.9");
        Assert.Equal("INIT", Scene);
        Image splash = Get<Image>("Canvas/Splash");
        Assert.Equal(1f, splash.color.a);
        float shown = 1f;
        string scenes = string.Empty;
        // Steps up to 20 frames, recording the scene after each one; shown keeps the last splash
        // alpha sampled while still in INIT, so it must have faded to 0.01 or less before the
        // switch.
        for (int i = 0; i < 20 && Scene != "MAIN_MENU"; i++)
        {
            shown = Scene == "INIT" ? splash.color.a : shown;
            Engine.Frame(Engine.FrameTime);
            scenes += Scene + " ";
        }
        // EndsWith, because INIT may repeat before the switch; the preloader must come between
        // INIT and the main menu.
        Assert.EndsWith("INIT PRELOADER MAIN_MENU ", scenes);
        Assert.True(shown <= .01f);
        Assert.Contains("Flurry: session started", Log);
        Assert.Contains("Audio: playing menu_theme", Log);
        Assert.False(PlayerInfo.IsAdmin);
    }
}

public class NewVersionTests : Play
{
    protected override void Setup()
    {
        PlayerInfo.FirstLaunchDate = 1234;
        PlayerInfo.LevelReached = 2;
        PlayerInfo.SelectedControlType = PlayerInfo.ControlType.ARROWS_LEFT;
        // A stored version of 0 is older than the version 1 asserted after startup, so startup
        // runs the reset.
        PlayerPrefs.SetInt("info_version", 0);
    }

    [Fact]
    public void ANewVersionClearsProgressAndSettingsButKeepsTheFirstLaunch()
    {
        Assert.Equal(PlayerInfo.LEVEL_REACHED_NONE, PlayerInfo.LevelReached);
        Assert.Equal(PlayerInfo.ControlType.ACCELEROMETER, PlayerInfo.SelectedControlType);
        // The first launch date survives the reset, while the level and the control type return to
        // their defaults.
        Assert.Equal(1234, PlayerInfo.FirstLaunchDate);
        Assert.Equal(1, PlayerInfo.Version);
    }
}

public class MenuTests : Play
{
    static void ToMenu()
    {
        Run("wait 5.2");
        Assert.Equal("MAIN_MENU", Scene);
    }

    [Fact]
    public void TheMenuCamerasTakeTurnsWithAFadeOutBeforeEachSwitchAndAFadeInAfter()
    {
        ToMenu();
        Image fade = Get<Image>("Canvas/Fade");
        // Counted from reaching the menu: faded in at 1.5 s, fading out at 3.5 s, switched to
        // Path2 at 4.5 s with the camera past x 8, and back on Path1 at 9 s.
        Run("wait 1.5");
        Assert.True(fade.color.a < 0.2f);
        Run("wait 2");
        Assert.True(fade.color.a > 0.4f);
        Assert.NotNull(Find("CameraPaths/Path1"));
        Run("wait 1");
        Assert.NotNull(Find("CameraPaths/Path2"));
        Assert.Null(Find("CameraPaths/Path1"));
        Assert.True(Get<Camera>("Main Camera").transform.position.x > 8f);
        Run("show Main Camera");
        Assert.Contains("Main Camera at (", Log);
        Run("wait 4.5");
        Assert.NotNull(Find("CameraPaths/Path1"));
    }

    [Fact]
    public void OneMusicPlayerKeepsPlayingAcrossScenes()
    {
        ToMenu();
        StaticSoundManager music = StaticSoundManager.Instance;
        Run("click Canvas/Garage", "wait 0.1", "click Canvas/Main/Menu", "wait 0.1");
        Assert.Equal("MAIN_MENU", Scene);
        // Coming back to the menu must not leave a second player; the original one remains the
        // instance and keeps playing.
        Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(StaticSoundManager)));
        Assert.Same(music, StaticSoundManager.Instance);
        Assert.True(music.Audio.isPlaying);
        music.Pause();
        Run("wait 0.1");
        Assert.False(music.Audio.isPlaying);
    }

    [Fact]
    public void ALaterMusicPlayerHandsOverItsListOrReplacesThePlayer()
    {
        ToMenu();
        StaticSoundManager music = StaticSoundManager.Instance;
        AudioClip[] garageMusic = new AudioClip[] { AudioClip.Create("garage_theme", 44100, 1, 44100, false) };
        GameObject copy = new GameObject("Music");
        // With the object inactive, AddComponent defers the component's Awake, so its fields are
        // set before it runs on SetActive(true).
        copy.SetActive(false);
        StaticSoundManager handover = copy.AddComponent<StaticSoundManager>();
        handover.overrideLoop = true;
        handover.musicLoop = garageMusic;
        copy.SetActive(true);
        Run("wait 0.1");
        Assert.Same(music, StaticSoundManager.Instance);
        Assert.Same(garageMusic, music.musicLoop);
        // Unity's == reports a destroyed object as null: the newcomer handed its list to the
        // existing player and was removed.
        Assert.True(copy == null);

        GameObject replacement = new GameObject("Music");
        replacement.SetActive(false);
        // With destroyInstance set, the newcomer destroys the old player and takes its place,
        // playing its own clip.
        replacement.AddComponent<StaticSoundManager>().destroyInstance = true;
        replacement.GetComponent<AudioSource>().clip = garageMusic[0];
        replacement.SetActive(true);
        Run("wait 0.1");
        Assert.True(music == null);
        Assert.Same(replacement.GetComponent<StaticSoundManager>(), StaticSoundManager.Instance);
        Assert.True(StaticSoundManager.Instance.Audio.isPlaying);
    }

    [Fact]
    public void TheMenuHintShowsAfterItsDelayOnlyOnce()
    {
        ToMenu();
        Assert.Null(Find("Canvas/Hint"));
        Run("wait 2.1");
        Assert.NotNull(Find("Canvas/Hint"));
        // After going to the garage and back, 3 s is more than the 2.1 s delay, yet the hint does
        // not show again.
        Run("click Canvas/Garage", "wait 0.1", "click Canvas/Main/Menu", "wait 3");
        Assert.Equal("MAIN_MENU", Scene);
        Assert.Null(Find("Canvas/Hint"));
    }

    [Fact]
    public void TheChosenControlTypeIsStoredAndTheGarageOpensThroughThePreloader()
    {
        ToMenu();
        Run("click Canvas/Controls/ARROWS_LEFT");
        Assert.Equal(PlayerInfo.ControlType.ARROWS_LEFT, PlayerInfo.SelectedControlType);
        // The selected control is tinted white and the others grey.
        Assert.Equal(Color.white, Get<Image>("Canvas/Controls/ARROWS_LEFT").color);
        Assert.Equal(Color.grey, Get<Image>("Canvas/Controls/ACCELEROMETER").color);
        // The garage is reached through the preloader: 0.02 s after the click the scene is
        // PRELOADER, and 0.02 s later it is GARAGE.
        Run("click Canvas/Garage", "wait 0.02");
        Assert.Equal("PRELOADER", Scene);
        Run("wait 0.02");
        Assert.Equal("GARAGE", Scene);
    }
}
