/*
 * Plays a two-player online race through the host's scripted commands: the local player creates a
 * room, a remote player joins, readies and answers over RPC, and each test checks the panels under
 * Canvas, the PlayerInfo counters and the RPC lines in the captured log. ToRace stops while the
 * race still waits for the opponent's load, and ToRacing goes on past the countdown so the car can
 * be driven with the transmission slider. Gone advances frames until a spawned object disappears.
 * Because the assembly disables test parallelization, the static host, network and PlayerInfo
 * state is never shared between tests running at once.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RaceTests : Play
{
    static void ToRace()
    {
        PlayerInfo.Nickname = "Ann";
        // Waiting 6 s first lets startup reach the main menu, as ToGarage also does; the remote
        // player's ready flag is set before Start is clicked.
        Run("wait 6", "click Canvas/Multiplayer", "wait 0.1", "click Canvas/Lobby/Create", "wait 0.1", "remote join Bob",
            "remote set ready true", "wait 0.1", "click Canvas/Room/Start", "wait 0.1");
    }

    static void ToRacing()
    {
        ToRace();
        // After ConfirmLoad the countdown reaches "GO!" 3.5 s later, so 4.2 s leaves a margin and
        // the controls are live when this returns.
        Run("remote rpc Race ConfirmLoad", "wait 4.2");
    }

    /// <summary>
    /// Frames until the object at path is gone; false if it stays for 3 s.
    /// </summary>
    static bool Gone(string path)
    {
        // The condition is checked before each frame, so an object that is already gone costs no
        // frames; at most 150 frames run.
        for (int i = 0; i < 150 && Find(path) != null; i++)
        {
            Engine.Frame(Engine.FrameTime);
        }
        // Checked again because the loop can also end on its count while the object still exists.
        return Find(path) == null;
    }

    [Fact]
    public void TheRaceWaitsForTheOpponentToLoadThenTheMasterStartsTheCountdown()
    {
        ToRace();
        Assert.NotNull(Find("Level/Parking1(Clone)"));
        Assert.Equal(PhotonNetwork.player, Car.GetComponent<PhotonView>().owner);
        Assert.Equal(Car.transform, Get<RALNEDEX.GameCameraController>("CameraRig").target);
        Assert.Equal("Waiting for opponents...", Text("Canvas/Preloader/Message"));
        Assert.Null(Find("Canvas/Game"));
        // A second later the preloader must still be up, since the opponent has not confirmed its
        // load.
        Run("wait 1");
        Assert.NotNull(Find("Canvas/Preloader"));

        Run("remote rpc Race ConfirmLoad", "wait 0.1");
        Assert.Null(Find("Canvas/Preloader"));
        Assert.Equal("3", Text("Canvas/Countdown"));
        Assert.Contains("RPC StartCountdown(", Log);
    }

    [Fact]
    public void WithoutTheOpponentsConfirmationTheCountdownStartsAfterFiveSeconds()
    {
        ToRace();
        // 4.8 s and then 5.1 s bracket the five-second fallback: the preloader is still shown
        // before it and gone after it.
        Run("wait 4.8");
        Assert.NotNull(Find("Canvas/Preloader"));
        Run("wait 0.3");
        Assert.Null(Find("Canvas/Preloader"));
    }

    [Fact]
    public void TheCountdownEndsWithGoThenTheControlsAppearAndTheTimerRuns()
    {
        ToRace();
        Run("remote rpc Race ConfirmLoad", "wait 0.1");
        string shown = Text("Canvas/Countdown");
        // Records each change of the countdown text. shown's last word is compared with the
        // current text, so "3" then "2" gives "3 2". When the text empties after "GO!", " " + ""
        // is appended, which leaves the trailing space in "3 2 1 GO! "; after that the last word
        // is "" and equals the text, so nothing more is added.
        for (int i = 0; i < 200; i++)
        {
            Engine.Frame(Engine.FrameTime);
            string now = Text("Canvas/Countdown");
            if (now != shown.Substring(shown.LastIndexOf(' ') + 1))
            {
                shown += " " + now;
            }
        }
        Assert.Equal("3 2 1 GO! ", shown);
        Assert.NotNull(Find("Canvas/Game/Transmission"));
        Run("wait 2");
        // After 2 s the timer shows seconds with two decimals, such as "2.05"; past a minute it
        // switches to minutes, seconds and one decimal.
        Assert.Matches(@"^2\.\d\d$", Text("Canvas/Game/Timer"));
        Run("wait 60");
        Assert.Matches(@"^1:\d+\.\d$", Text("Canvas/Game/Timer"));
    }

    [Fact]
    public void EndPointsCountOnlyInDriveAndTheLastOneWinsTheRace()
    {
        // Starting at 950 XP, the 100 XP earned here is what produces the asserted level-up
        // message.
        PlayerInfo.XP = 950;
        ToRacing();
        // Driving in slider position 2 leaves EndPoint1 in place; back in position 3 it is taken
        // within 0.1 s.
        Run(Slider + "3", "wait 1.5", Slider + "2", "wait 1.5");
        Assert.NotNull(Find("Level/Parking1(Clone)/EndPoint1"));
        Run(Slider + "3", "wait 0.1");
        Assert.Null(Find("Level/Parking1(Clone)/EndPoint1"));
        Run("wait 3");
        Assert.NotNull(Find("Canvas/Win"));
        Assert.Matches(@"sec$", Text("Canvas/Win/Time"));
        Assert.Equal("+ 100 XP", Text("Canvas/Rewards/XP"));
        Assert.Equal("Level 1 reached!", Text("Canvas/Rewards/LevelUp"));
        Assert.Equal("Earned 100 RP", Text("Canvas/Rewards/Rating"));
        Assert.Equal(1, PlayerInfo.OnlineWins);
        Assert.Equal(100f, PlayerInfo.OnlineRating);
        // The winner tells the opponent it failed, so each side ends with the opposite result.
        Assert.Contains("RPC StopGameFail(True) sent to the other players", Log);
    }

    [Fact]
    public void CrashingLosesTheRaceAndTellsTheOpponentItWon()
    {
        ToRacing();
        // Driving forward from z 28 for 3 s ends in a loss, and the opponent is sent StopGameWin.
        Car.transform.position = new Vector3(0f, 0f, 28f);
        Run(Slider + "3", "wait 3");
        Assert.NotNull(Find("Canvas/Lose"));
        Assert.Equal("+ 25 XP", Text("Canvas/Rewards/XP"));
        Assert.Equal("You loss 100 RP", Text("Canvas/Rewards/Rating"));
        Assert.Equal(0f, PlayerInfo.OnlineRating);
        Assert.Equal(1, PlayerInfo.OnlineLooses);
        Assert.Contains("RPC StopGameWin(True) sent to the other players", Log);
    }

    [Theory]
    [InlineData("wait 4.2", "remote rpc Race StopGameFail true", "Canvas/Lose", "You loss 50 RP", 0, 1)]
    [InlineData("wait 4.2", "remote rpc Race StopGameWin true", "Canvas/Win", "Earned 50 RP", 1, 0)]
    [InlineData("wait 3.5", "remote leave", "Canvas/Win", "Earned 50 RP", 1, 0)]
    [InlineData(null, "remote leave", "Canvas/Win", "Earned 50 RP", 1, 0)]
    public void TheOpponentFinishingCrashingOrLeavingDecidesTheRaceForGood(string afterLoad, string command, string panel, string rating, int wins, int losses)
    {
        // This rating is the base that the 50 RP gain or loss in each row is applied to.
        PlayerInfo.OnlineRating = 100f;
        ToRace();
        // Without the opponent's load the race is still waiting; 3.5 s after it, "GO!" shows.
        if (afterLoad != null)
        {
            Run("remote rpc Race ConfirmLoad", afterLoad);
        }
        Run(command, "wait 0.1");
        // Neither a crash nor the master's countdown changes the result.
        Car.transform.position = new Vector3(0f, 0f, 34f);
        Run("wait 5");
        // Whichever way the race was decided, including before the load was confirmed, neither the
        // game controls nor the preloader remain.
        Assert.Null(Find("Canvas/Game"));
        Assert.Null(Find("Canvas/Preloader"));
        Assert.NotNull(Find(panel));
        Assert.Equal("+ 50 XP", Text("Canvas/Rewards/XP"));
        Assert.Equal(rating, Text("Canvas/Rewards/Rating"));
        Assert.Equal(wins, PlayerInfo.OnlineWins);
        Assert.Equal(losses, PlayerInfo.OnlineLooses);
    }

    [Fact]
    public void LeavingTheGameCountsALossAndReturnsToTheRoom()
    {
        ToRacing();
        Run("click Canvas/Game/Leave", "wait 0.1");
        Assert.Equal(1, PlayerInfo.OnlineLooses);
        // Leaving sends StopGameWin with False, unlike the crash, which sends True.
        Assert.Contains("RPC StopGameWin(False) sent to the other players", Log);
        Assert.Equal("MULTIPLAYER", Scene);
        Assert.NotNull(Find("Canvas/Room"));
    }

    [Fact]
    public void ClosingAfterTheRaceReturnsToTheRoomListedAgain()
    {
        ToRacing();
        Run("remote rpc Race StopGameWin true", "wait 0.1", "click Canvas/Win/Close");
        // Right after Close the message queue is paused; it runs again once the multiplayer scene
        // has loaded 0.1 s later.
        Assert.False(PhotonNetwork.isMessageQueueRunning);
        Run("wait 0.1");
        Assert.Equal("MULTIPLAYER", Scene);
        Assert.True(PhotonNetwork.isMessageQueueRunning);
        Assert.NotNull(Find("Canvas/Room"));
        // The room, first in the list, is visible again after the race.
        Assert.True(PhotonNetwork.GetRoomList()[0].visible);
    }

    [Fact]
    public void ASlowDownBulletPushesTheCarBackAndExplodes()
    {
        ToRacing();
        // The remote player places the bullet 4 units ahead, and the car drives into it.
        Run("remote place Bullets/SlowDown 0 0 4", Slider + "3");
        Assert.True(Gone("SlowDown(Clone)"));
        Assert.True(Car.GetComponent<Rigidbody>().velocity.z < 0f);
        Assert.NotNull(Find("Explosion(Clone)"));
        Assert.Contains("RPC Finish() sent to the other players", Log);
        Assert.True(Gone("Explosion(Clone)"));
    }

    [Fact]
    public void ASpinBulletTurnsTheCarForItsTimeThenExplodes()
    {
        ToRacing();
        // A second after the hit the Spin object still exists while the car turns about its y
        // axis.
        Run("remote place Bullets/Spin 0 0 4", Slider + "3", "wait 1");
        Assert.NotNull(Find("Spin(Clone)"));
        Assert.True(Car.GetComponent<Rigidbody>().angularVelocity.y > 1f);
        Assert.True(Gone("Spin(Clone)"));
        Assert.NotNull(Find("Explosion(Clone)"));
        Assert.True(Car.transform.forward.z < 0.99f);
    }

    [Fact]
    public void OwnBulletsMissTheCarAndABulletInTheWorldIsRemoved()
    {
        ToRacing();
        // A bullet instantiated by the local player belongs to it, so the car drives through: it
        // stays in place and the car keeps moving forward.
        PhotonNetwork.Instantiate("Bullets/SlowDown", new Vector3(0f, 0f, 4f), Quaternion.identity, 0);
        Run(Slider + "3", "wait 1.5");
        Assert.NotNull(Find("SlowDown(Clone)"));
        Assert.True(Car.GetComponent<Rigidbody>().velocity.z > 0f);
        // A remote Spin placed at z 34 must disappear within Gone's 150 frames.
        Run("remote place Bullets/Spin 0 0 34");
        Assert.True(Gone("Spin(Clone)"));
    }

    [Fact]
    public void ACollectableDrivenIntoIsTakenAway()
    {
        ToRacing();
        // The coin lies 4 units ahead; taking it removes it and sends Finish to the others.
        Run("remote place Collectables/Coin 0 0 4", Slider + "3");
        Assert.True(Gone("Coin(Clone)"));
        Assert.Contains("RPC Finish() sent to the other players", Log);
    }
}
