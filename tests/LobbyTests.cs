/*
 * Exercises the multiplayer nickname, lobby and room screens on top of Photon networking. remote
 * commands act as another player who hosts, joins, leaves or sets properties. ToLobby presets the
 * nickname so the nickname panel is skipped. The tests check preloader messages, the room list,
 * host and guest slots, the ready flag, the track choice, starting a race and each Back step.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests : Play
{
    static void ToLobby()
    {
        // With a stored nickname the Multiplayer click goes straight to connecting. The 6 s wait
        // on the main menu comes before that click here and in the tests that skip this helper.
        PlayerInfo.Nickname = "Ann";
        Run("wait 6", "click Canvas/Multiplayer", "wait 0.1");
    }

    [Fact]
    public void ANicknameConnectsToTheLobbyAndIsRemembered()
    {
        Run("wait 6", "click Canvas/Multiplayer", "wait 0.1");
        // Set stays disabled until a name is typed.
        Assert.False(Get<Button>("Canvas/Nickname/Set").interactable);
        Run("type Canvas/Nickname/Name Ann", "click Canvas/Nickname/Set");
        Assert.Equal("Connecting...", Text("Canvas/Preloader/Message"));
        // A single engine frame moves the message from connecting to entering the lobby. The 0.1 s
        // wait then finishes and removes the preloader.
        Engine.Frame(Engine.FrameTime);
        Assert.Equal("Entring lobby...", Text("Canvas/Preloader/Message"));
        Run("wait 0.1");
        Assert.Null(Find("Canvas/Preloader"));
        Assert.Equal("Ann", PlayerInfo.Nickname);

        // On a return visit the nickname panel is skipped and the saved name is shown.
        Run("click Canvas/Back", "wait 0.1", "click Canvas/Multiplayer", "wait 0.1");
        Assert.Null(Find("Canvas/Nickname"));
        Assert.Equal("Ann", Text("Canvas/Lobby/Player/Info/Name"));
    }

    [Fact]
    public void TheLobbyShowsThePlayerAndListsTheRooms()
    {
        PlayerInfo.OnlineWins = 3;
        PlayerInfo.OnlineLooses = 1;
        PlayerInfo.XP = 400;
        ToLobby();
        Assert.Equal("3", Text("Canvas/Lobby/Player/Info/Wins"));
        Assert.Equal("1", Text("Canvas/Lobby/Player/Info/Losses"));
        // 3 wins and 1 loss give 3 / 4 = 75.00%, and the rate color is (0.25, 0.75, 0), the loss
        // share in red and the win share in green. XP 400 leaves 600 to earn, which matches the
        // 1000 XP first threshold checked in PartsTests.
        Assert.Equal("75.00%", Text("Canvas/Lobby/Player/Info/Rate"));
        Assert.Equal(new Color(0.25f, 0.75f, 0f), Get<Text>("Canvas/Lobby/Player/Info/Rate").color);
        Assert.Equal("Earn 600 XP to reach next level", Text("Canvas/Lobby/EarnXP"));
        Assert.NotNull(Find("Canvas/Lobby/Empty"));

        // A room hidden from matchmaking is still listed, as host name and 1/2 players, with an
        // InGame marker. A host with no name is listed as PLAYER.
        Run("remote host Bob", "remote room visible false", "wait 0.1");
        Assert.Equal("Bob | 1/2", Text("Canvas/Lobby/Rooms/#0/Name"));
        Assert.NotNull(Find("Canvas/Lobby/Rooms/#0/InGame"));
        Assert.Null(Find("Canvas/Lobby/Empty"));
        Run("remote leave", "remote host", "wait 0.1");
        Assert.Equal("PLAYER | 1/2", Text("Canvas/Lobby/Rooms/#0/Name"));
        Assert.Null(Find("Canvas/Lobby/Rooms/#0/InGame"));
    }

    [Fact]
    public void CreatingARoomShowsThePlayerAsHostWithTheTrackChoice()
    {
        ToLobby();
        Run("click Canvas/Lobby/Create");
        // A new room shows the player as host with an empty guest slot. Only Next is offered for
        // the track, since the choice starts at the first one. Ready and Start are absent.
        Assert.Equal("Creating...", Text("Canvas/Preloader/Message"));
        Run("wait 0.1");
        Assert.Equal("Ann", PhotonNetwork.room.customProperties[RoomProperty.NAME_PROPERTY]);
        Assert.Equal("Ann", Text("Canvas/Room/Host/Info/Name"));
        Assert.NotNull(Find("Canvas/Room/Guest/Waiting"));
        Assert.Null(Find("Canvas/Room/Guest/Info"));
        Assert.NotNull(Find("Canvas/Room/Track/Next"));
        Assert.Null(Find("Canvas/Room/Track/Previous"));
        Assert.Null(Find("Canvas/Room/Ready"));
        Assert.Null(Find("Canvas/Room/Start"));
    }

    [Fact]
    public void ATakenRoomNameIsReplacedAndTheRoomCreated()
    {
        ToLobby();
        Run("remote host Bob", "wait 0.1");
        string taken = PhotonNetwork.GetRoomList()[0].name;
        // Creating a room under a name already in the list still opens a room, under another name,
        // so two rooms are listed.
        PhotonNetwork.CreateRoom(taken, new RoomOptions() { maxPlayers = 2 }, TypedLobby.Default);
        Run("wait 0.1");
        Assert.NotNull(Find("Canvas/Room"));
        Assert.NotEqual(taken, PhotonNetwork.room.name);
        Assert.Equal(2, PhotonNetwork.GetRoomList().Length);
    }

    [Fact]
    public void AListedRoomIsJoinedByClickingIt()
    {
        ToLobby();
        Run("remote host Bob", "wait 0.1", "click Canvas/Lobby/Rooms/#0", "wait 0.1");
        Assert.Equal("Bob", Text("Canvas/Room/Host/Info/Name"));
        Assert.Equal("Ann", Text("Canvas/Room/Guest/Info/Name"));
        Assert.NotNull(Find("Canvas/Room/Ready"));
        Assert.Null(Find("Canvas/Room/Track/Next"));
    }

    [Fact]
    public void QuickGameJoinsAnOpenRoomOrStaysInTheLobby()
    {
        ToLobby();
        // With no rooms, a quick game shows its search message and falls back to the lobby. Once
        // Bob hosts, it joins his room.
        Run("click Canvas/Lobby/Quick");
        Assert.Equal("Finding game...", Text("Canvas/Preloader/Message"));
        Run("wait 0.1");
        Assert.Null(Find("Canvas/Preloader"));
        Assert.NotNull(Find("Canvas/Lobby"));

        Run("remote host Bob", "click Canvas/Lobby/Quick", "wait 0.1");
        Assert.Equal("Bob", Text("Canvas/Room/Host/Info/Name"));
    }

    [Fact]
    public void JoiningARoomThatIsGoneRefreshesTheList()
    {
        ToLobby();
        Run("remote host Bob", "wait 0.1");
        int updates = Logged("Update room list");
        Run("remote leave", "click Canvas/Lobby/Rooms/#0", "wait 0.1");
        // Clicking a room that has already gone raises the room list update count by two and
        // leaves the player in the lobby.
        Assert.Equal(updates + 2, Logged("Update room list"));
        Assert.Null(Find("Canvas/Preloader"));
        Assert.NotNull(Find("Canvas/Lobby"));
    }

    [Fact]
    public void TheHostSeesTheGuestAndStartsOnlyOnceTheGuestIsReady()
    {
        ToLobby();
        // car_index 7 shows the unknown car icon while the host shows the Sedan icon. 1 win and 3
        // losses give 1 / 4 = 25.00%. Start appears only after the guest sets ready.
        Run("click Canvas/Lobby/Create", "wait 0.1", "remote join Bob", "remote set car_index 7", "remote set wins 1", "remote set looses 3", "wait 0.1");
        Assert.Equal("Bob", Text("Canvas/Room/Guest/Info/Name"));
        Assert.Equal("UnknownCar", Get<Image>("Canvas/Room/Guest/Info/Car").sprite.name);
        Assert.Equal("SedanIcon", Get<Image>("Canvas/Room/Host/Info/Car").sprite.name);
        Assert.Equal("25.00%", Text("Canvas/Room/Guest/Info/Rate"));
        Assert.Null(Find("Canvas/Room/Start"));
        Run("remote set ready true", "wait 0.1");
        Assert.NotNull(Find("Canvas/Room/Guest/Info/Ready"));
        Assert.NotNull(Find("Canvas/Room/Start"));
    }

    [Fact]
    public void TheGuestGetsReadyAndATrackChangeByTheHostClearsIt()
    {
        ToLobby();
        Run("remote host Bob", "wait 0.1", "click Canvas/Lobby/Rooms/#0", "wait 0.1", "click Canvas/Room/Ready", "wait 0.1");
        Assert.Equal(true, PhotonNetwork.player.customProperties[PlayerProperty.PLAYER_READY_PROPERTY]);
        Assert.Null(Find("Canvas/Room/Ready"));
        Assert.NotNull(Find("Canvas/Room/Guest/Info/Ready"));

        // Track index 1 is shown as 2. The host's track change resets the guest's ready property
        // to false and brings Ready back.
        Run("remote room track 1", "wait 0.1");
        Assert.Equal("2", Text("Canvas/Room/Track/Number"));
        Assert.Equal(false, PhotonNetwork.player.customProperties[PlayerProperty.PLAYER_READY_PROPERTY]);
        Assert.NotNull(Find("Canvas/Room/Ready"));
    }

    [Fact]
    public void StartingTheRaceHidesTheRoomAndLoadsTheRoomsTrackWithTheQueuePaused()
    {
        ToLobby();
        // Start hides the room, pauses the message queue and sends LoadRace to the others. Once
        // the race scene loads with the chosen second track, the queue runs again.
        Run("click Canvas/Lobby/Create", "wait 0.1", "remote join Bob", "click Canvas/Room/Track/Next", "remote set ready true", "wait 0.1", "click Canvas/Room/Start");
        Assert.False(PhotonNetwork.room.visible);
        Assert.False(PhotonNetwork.isMessageQueueRunning);
        Assert.Contains("RPC LoadRace() sent to the other players", Log);
        Run("wait 0.1");
        Assert.Equal("MULTIPLAYER_GAME", Scene);
        Assert.NotNull(Find("Level/Parking2(Clone)"));
        Assert.True(PhotonNetwork.isMessageQueueRunning);
    }

    [Fact]
    public void BackLeavesTheRoomThenDisconnectsToTheMenu()
    {
        ToLobby();
        // Back steps out one level at a time: from the room to the lobby, from the name change to
        // the lobby, then from the lobby to a disconnect and the main menu.
        Run("click Canvas/Lobby/Create", "wait 0.1", "click Canvas/Back", "wait 0.1");
        Assert.Null(PhotonNetwork.room);
        Assert.NotNull(Find("Canvas/Lobby"));
        Run("click Canvas/Lobby/ChangeName", "click Canvas/Back");
        Assert.NotNull(Find("Canvas/Lobby"));
        Run("click Canvas/Back", "wait 0.1");
        Assert.False(PhotonNetwork.connected);
        Assert.Equal("MAIN_MENU", Scene);
    }

    [Fact]
    public void BackFromTheNicknamePanelBeforeConnectingReturnsToTheMenu()
    {
        Run("wait 6", "click Canvas/Multiplayer", "wait 0.1", "click Canvas/Back", "wait 0.1");
        Assert.Equal("MAIN_MENU", Scene);
    }

    [Fact]
    public void AGuestLeavingEmptiesItsSlotAndAHostLeavingMakesTheGuestMaster()
    {
        ToLobby();
        Run("click Canvas/Lobby/Create", "wait 0.1", "remote join Bob", "wait 0.1", "remote leave", "wait 0.1");
        Assert.NotNull(Find("Canvas/Room/Guest/Waiting"));

        // When the host leaves, the guest becomes master client and moves into the host slot with
        // the guest slot waiting.
        Run("click Canvas/Back", "wait 0.1", "remote host Bob", "wait 0.1", "click Canvas/Lobby/Rooms/#0", "wait 0.1", "remote leave", "wait 0.1");
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.Equal("Ann", Text("Canvas/Room/Host/Info/Name"));
        Assert.NotNull(Find("Canvas/Room/Guest/Waiting"));
    }
}
