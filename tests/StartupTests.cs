using System;
using UnityEngine;
using Xunit;

public class StartupTests : Play
{
    [Fact]
    public void SplashLoadsTheMainMenuThroughThePreloaderWithAnalyticsAndMusic()
    {
        Run("wait 4.9");
        Assert.Equal("INIT", Scene);
        string scenes = string.Empty;
        for (int i = 0; i < 20 && Scene != "MAIN_MENU"; i++)
        {
            Engine.Frame(Engine.FrameTime);
            scenes += Scene + " ";
        }
        Assert.EndsWith("INIT PRELOADER MAIN_MENU ", scenes);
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
        PlayerPrefs.SetInt("info_version", 0);
    }

    [Fact]
    public void ANewVersionClearsProgressAndSettingsButKeepsTheFirstLaunch()
    {
        Assert.Equal(PlayerInfo.LEVEL_REACHED_NONE, PlayerInfo.LevelReached);
        Assert.Equal(PlayerInfo.ControlType.ACCELEROMETER, PlayerInfo.SelectedControlType);
        Assert.Equal(1234, PlayerInfo.FirstLaunchDate);
        Assert.Equal(1, PlayerInfo.Version);
    }
}
