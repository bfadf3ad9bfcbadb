/*
 * Runs the online menu on Photon: a nickname panel, then a lobby listing open rooms, then a room
 * view with host and guest cards, track choice and Ready/Start buttons, and finally the race scene
 * load. Photon callbacks drive most panel changes, while button handlers start network calls and
 * show the preloader until a callback hides it. The local ready flag and stats are mirrored into
 * the player's custom properties by UpdatePlayerProperties. The master pushes the chosen track
 * into the room properties, which other clients read back in OnPhotonCustomRoomPropertiesChanged.
 */
using Photon;
using RALNEDEX;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PUNMenu : PunBehaviour
{
    public Transform startButton;
    public GameObject randomButton;
    public Transform readyButton;

    public Transform roomPanel;
    public Transform nicknamePanel;
    public Transform lobbyPanel;

    [Header("Nickname")]
    public InputField edtNickname;
    public Button setNicknameButton;

    [Header("Tracks")]
    public Image trackSprite;
    public Text trackNumberText;
    public Button nextLevelButton;
    public Button prevLevelButton;

    [Header("Players")]
    public Gradient winrateGradient;
    [Space]
    public PlayerInfoHolder hostHolder;
    public PlayerInfoHolder playerHolder;
    [Space]
    public string nextLevelEarnXpFormat = "Earn {0} XP to reach next level";
    public Text earnXPText;
    public PlayerInfoHolder menuPlayerHolder;

    [Header("Cars")]
    public string unknownCarName;
    public Sprite unknownCarIcon;

    [Header("Preloader")]
    public GameObject preloaderPanel;
    public Text preloaderMessage;

    [Header("Lobby")]
    public Transform lobbyContent;

    public GameObject buttonPrefab;

    public GameObject emptyRoomsText;

    [Header("Text")]
    public string loadingText = "Loading...";
    public string enteringLobbyText = "Entring lobby...";
    public string connectingText = "Connecting...";
    public string creatingText = "Creating...";
    public string findingRoomText = "Finding game...";
    public string joiningRoomText = "Joining game...";

    [Header("Room")]

    public byte MaxPlayers = 2;
    [Space]
    public bool IsReady = false;

    private List<RoomJoiner> rooms = new List<RoomJoiner>();

    private int carIndex = 0;
    /// <summary>
    /// Index into availableLevels of the shown track, shared with other clients through the room's
    /// TRACK_PROPERTY.
    /// </summary>
    private int trackIndex = 0;

    private List<LevelController> availableLevels;
    private List<CarConfig> availableCars;

    #region Mono

    /// <summary>
    /// Room and lobby panels stay hidden until a connection step shows them; with an empty stored
    /// nickname only the nickname panel is offered, otherwise EnteredNickname connects or goes
    /// straight to the lobby view.
    /// </summary>
    private void Start()
    {
        roomPanel.gameObject.SetActive(false);
        lobbyPanel.gameObject.SetActive(false);

        edtNickname.text = PlayerInfo.Nickname;

        LoadLevels();
        LoadCars();
        
        // When already connected, the lobby view is built at once instead of waiting for a
        // callback.
        if (PhotonNetwork.connected)
        {
            OnJoinedLobby();
        }

        // Show/hide nickname panel
        if (string.IsNullOrEmpty(PlayerInfo.Nickname))
        {
            HidePreloader();
            nicknamePanel.gameObject.SetActive(true);
        } else
        {
            EnteredNickname();
        }
    }

    private void LoadLevels()
    {
        availableLevels = new List<LevelController>();
        // Each location prefab must carry a LevelController; every client must build the same
        // order for the shared track index to mean the same track.
        foreach (var location in OGResources.Locations.GetAll())
        {
            availableLevels.Add(location.GetComponent<LevelController>());
        }

        // trackIndex is still 0 here, so this call does not reach UpdatePlayerProperties, which
        // would index availableCars before LoadCars fills it.
        UpdateTrack(0);
    }

    private void LoadCars()
    {
        availableCars = new List<CarConfig>();
        // FillPlayerData looks remote players' CAR_PROPERTY indices up in this list, and
        // UpdatePlayerProperties uses PlayerInfo.CurrentCarIndex on it, so the order must match
        // those indices.
        foreach (var car in OGResources.Cars.GetAll())
        {
            availableCars.Add(car.GetComponent<CarConfig>());
        }
    }

    #endregion
    #region Nickname

    public void OnNicknameTextChanged(string name)
    {
        // Keeps an empty nickname from being confirmed.
        setNicknameButton.interactable = !string.IsNullOrEmpty(name);
    }

    /// <summary>
    /// Stores the nickname on the Photon player and in PlayerInfo and publishes a not-ready state,
    /// then either shows the lobby at once or connects, continuing in OnConnectedToMaster.
    /// </summary>
    public void EnteredNickname()
    {
        ShowPreloaderWithText(connectingText);
        PhotonNetwork.player.name = edtNickname.text;
        PlayerInfo.Nickname = edtNickname.text;

        IsReady = false;
        UpdatePlayerProperties();

        if (PhotonNetwork.connected)
        {
            OnJoinedLobby();
        } else
        {
            // Photon matches only clients that use the same game version string.
            PhotonNetwork.ConnectUsingSettings("v1.0");
        }
    }

    #endregion
    #region Connection

    public override void OnConnectedToMaster()
    {
        Debug.Log("Connected");

        // If the client is still in a room the room view is shown; otherwise it joins the default
        // lobby and the preloader waits for OnJoinedLobby.
        if (PhotonNetwork.room != null)
        {
            OnJoinedRoom();
        } else
        {
            PhotonNetwork.JoinLobby();
            ShowPreloaderWithText(enteringLobbyText);
        }
    }

    public override void OnConnectionFail(DisconnectCause cause)
    {
        // Only the preloader is hidden; the visible panel stays as it was.
        HidePreloader();
    }

    /// <summary>
    /// Switches to the lobby panel, resets and republishes the ready state, then fills the local
    /// player's card; FillPlayerData reads the local player's properties, so UpdatePlayerProperties
    /// must come first.
    /// </summary>
    public override void OnJoinedLobby()
    {
        Debug.Log("Join lobby");

        nicknamePanel.gameObject.SetActive(false);
        lobbyPanel.gameObject.SetActive(true);

        HidePreloader();

        IsReady = false;
        UpdatePlayerProperties();

        FillPlayerData(menuPlayerHolder, PhotonNetwork.player);
        earnXPText.text = string.Format(nextLevelEarnXpFormat, PlayerInfo.XPToNextLevel);

        if (PhotonNetwork.room != null)
        {
            OnJoinedRoom();
        }
    }

    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        // Update list in case of incorrect one
        OnReceivedRoomListUpdate();
        HidePreloader();
    }

    /// <summary>
    /// Publishes the full set of stats, car, tuning state and IsReady; PlayerInfo.CurrentCarIndex
    /// must be a valid index into availableCars or the tuning lookup throws.
    /// </summary>
    private void UpdatePlayerProperties()
    {
        PhotonPlayer player = PhotonNetwork.player;
        Hashtable properties = new Hashtable()
        {
            { PlayerProperty.RATING_PROPERTY, PlayerInfo.OnlineRating },
            { PlayerProperty.WINS_PROPERTY, PlayerInfo.OnlineWins },
            { PlayerProperty.LOOSES_PROPERTY, PlayerInfo.OnlineLooses },
            { PlayerProperty.CAR_PROPERTY, PlayerInfo.CurrentCarIndex },
            { PlayerProperty.TUNING_STATE_PROPERTY, availableCars[PlayerInfo.CurrentCarIndex].GetComponent<TuningController>().GetSerializedStateString() },
            { PlayerProperty.PLAYER_LEVEL_PROPERTY, PlayerInfo.PlayerLevel },
            { PlayerProperty.PLAYER_READY_PROPERTY, IsReady }
        };
        player.SetCustomProperties(properties);
    }

    public void CreateGame()
    {
        CreateGame(PhotonNetwork.player.name);
    }

    /// <summary>
    /// The room starts on track 0; only the display name is exposed to the lobby, so the room list
    /// can label rooms while the track is read after joining.
    /// </summary>
    public void CreateGame(string name)
    {
        RoomOptions roomOptions = new RoomOptions()
        {
            maxPlayers = MaxPlayers
        };

        roomOptions.customRoomProperties = new Hashtable()
        {
            {RoomProperty.TRACK_PROPERTY, 0 },
            {RoomProperty.NAME_PROPERTY, name }
        };
        roomOptions.customRoomPropertiesForLobby = new string[] { RoomProperty.NAME_PROPERTY };

        // The Photon room id comes from GenerateRoomName and the typed name lives only in a
        // property; a duplicate id is retried in OnPhotonCreateRoomFailed.
        PhotonNetwork.CreateRoom(GenerateRoomName(name), roomOptions, TypedLobby.Default);
        ShowPreloaderWithText(creatingText);
    }

    public void QuickGame()
    {
        ShowPreloaderWithText(findingRoomText);

        // A failure lands in OnPhotonRandomJoinFailed, which only hides the preloader.
        PhotonNetwork.JoinRandomRoom();
    }
    
    public void JoinRoom(string name)
    {
        ShowPreloaderWithText(joiningRoomText);

        PhotonNetwork.JoinRoom(name);
    }

    /// <summary>
    /// Rebuilds the lobby buttons from the current room list, skipping closed rooms and marking
    /// hidden ones as in game.
    /// </summary>
    public override void OnReceivedRoomListUpdate()
    {
        Debug.Log("Update room list");

        // Remove all objects
        for (int i = 0; i < lobbyContent.childCount; i++)
        {
            // Destroy takes effect after the current frame, so childCount stays the same during
            // this loop and every child is reached.
            Destroy(lobbyContent.GetChild(i).gameObject);
        }

        // Get rooms list
        RoomInfo[] roomsList = PhotonNetwork.GetRoomList();
        foreach (var room in roomsList)
        {
            if (!room.open)
            {
                continue;
            }

            // Instantiate
            GameObject obj = Instantiate(buttonPrefab);
            LobbyButtonHolder holder = obj.GetComponent<LobbyButtonHolder>();

            // Pass room id and name to
            string roomId = room.name;

            // Rooms without a name property are shown as PLAYER.
            string roomCustomName = room.customProperties.ContainsKey(RoomProperty.NAME_PROPERTY) ? (string)room.customProperties[RoomProperty.NAME_PROPERTY] : "PLAYER";

            // For example, the name Alice with one of two players gives Alice | 1/2.
            string roomPresentationName = CreateRoomName(roomCustomName.Trim(), 0, room.playerCount, room.maxPlayers);

            holder.text.text = roomPresentationName;
            // roomId is a new local on each pass, so each button's lambda joins its own room.
            obj.GetComponent<Button>().onClick.AddListener(() => JoinRoom(roomId));

            // CallLoadRace hides a room when its race starts, so a hidden room gets the in-game
            // marker.
            holder.inGameObject.SetActive(!room.visible);


            obj.transform.SetParent(lobbyContent, false);
        }

        // The empty text appears only when no listed room is open.
        emptyRoomsText.SetActive(!Array.Exists(roomsList, room => room.open));
    }

    public void OnChangeNicknameButtonClick()
    {
        lobbyPanel.gameObject.SetActive(false);
        nicknamePanel.gameObject.SetActive(true);
    }
            
    public override void OnPhotonCreateRoomFailed(object[] codeMessage)
    {
        print("Create fail");
        // The preloader is hidden first; the retry below shows it again through CreateGame.
        HidePreloader();

        // If room exists, retry: CreateGame makes a new id from the current ticks
        if ((short)codeMessage[0] == ErrorCode.GameIdAlreadyExists)
        {
            CreateGame(PhotonNetwork.player.name);
        }

        base.OnPhotonCreateRoomFailed(codeMessage);
    }

    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        HidePreloader();
    }

    public override void OnDisconnectedFromPhoton()
    {
        // Any disconnect, including Back from the lobby, returns to the main menu.
        LoadLevel((int)OGScene.MAIN_MENU);
    }

    public override void OnCreatedRoom()
    {
        HidePreloader();
    }

    /// <summary>
    /// Switches to the room view and takes the track from the room properties, defaulting to 0.
    /// </summary>
    public override void OnJoinedRoom()
    {
        Debug.Log("Join room");

        HidePreloader();

        // Show room panel
        lobbyPanel.gameObject.SetActive(false);
        roomPanel.gameObject.SetActive(true);

        // trackIndex is set before UpdateTrack below, so joining does not count as a track change
        // and leaves the ready state alone.
        trackIndex = PhotonNetwork.room.customProperties.ContainsKey(RoomProperty.TRACK_PROPERTY)
            ? (int)PhotonNetwork.room.customProperties[RoomProperty.TRACK_PROPERTY]
            : 0;

        if (PhotonNetwork.player.isMasterClient)
        {
            // The master makes the room visible again, undoing CallLoadRace, so other lobbies stop
            // marking it as in game.
            PhotonNetwork.room.visible = true;
        }

        // Show room
        UpdateRoom();

        UpdateTrack(trackIndex);
    }
    public override void OnLeftRoom()
    {
        roomPanel.gameObject.SetActive(false);
        lobbyPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Full room: the master's card goes in the host slot and the other players in the guest slot.
    /// Not full: only the local player is shown, in the host slot, and the guest slot shows its
    /// placeholder.
    /// </summary>
    private void UpdateRoom()
    {
        Debug.Log("Update room");

        if (PhotonNetwork.room.playerCount == PhotonNetwork.room.maxPlayers)
        {
            hostHolder.Clear();
            playerHolder.Clear();

            for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
            {
                PhotonPlayer player = PhotonNetwork.playerList[i];
                
                if (player.isMasterClient)
                {
                    FillPlayerData(hostHolder, player);
                }
                else
                {
                    FillPlayerData(playerHolder, player);
                }
            }
        }
        else
        {
            hostHolder.Clear();

            FillPlayerData(hostHolder, PhotonNetwork.player);

            playerHolder.placeholderObject.SetActive(true);
            playerHolder.mainPanel.SetActive(false);
        }

        UpdatePlayButtons();
    }

    public override void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
    {
        // Other clients learn about a new track here; UpdateTrack resets their ready state when
        // the index differs.
        if (propertiesThatChanged.ContainsKey(RoomProperty.TRACK_PROPERTY))
        {
            UpdateTrack((int)PhotonNetwork.room.customProperties[RoomProperty.TRACK_PROPERTY]);
        }
    }

    #endregion
    #region Player

    /// <summary>
    /// Each property is cast directly, so the player must already have published every key set by
    /// UpdatePlayerProperties or the cast fails.
    /// </summary>
    private void FillPlayerData(PlayerInfoHolder holder, PhotonPlayer player)
    {
        float rating        = (float)player.customProperties[PlayerProperty.RATING_PROPERTY];
        int wins            = (int)player.customProperties[PlayerProperty.WINS_PROPERTY];
        int looses          = (int)player.customProperties[PlayerProperty.LOOSES_PROPERTY];
        int carIndex        = (int)player.customProperties[PlayerProperty.CAR_PROPERTY];
        bool isReady        = (bool)player.customProperties[PlayerProperty.PLAYER_READY_PROPERTY];
        int playerLevel     = (int)player.customProperties[PlayerProperty.PLAYER_LEVEL_PROPERTY];

        if (holder.placeholderObject)
        {
            holder.placeholderObject.SetActive(false);
        }

        if (holder.mainPanel)
        {
            holder.mainPanel.SetActive(true);
        }

        // Negative or out-of-range car indices fall back to unknownCarIcon.
        if (carIndex >= 0 && carIndex < availableCars.Count)
        {
            holder.CarIcon.sprite = availableCars[carIndex].GetComponent<CarConfig>().CarIcon;
        }
        else
        {
            holder.CarIcon.sprite = unknownCarIcon;
        }
        
        holder.NameText.text = player.name;

        holder.levelText.text = playerLevel.ToString();

        holder.wins.text = wins.ToString();
        holder.looses.text = looses.ToString();

        if (holder.readyObject)
        {
            // The master never shows a ready mark; UpdatePlayButtons reads the guest card's mark
            // to decide whether to offer Start.
            holder.readyObject.SetActive(isReady && !player.isMasterClient);
        }

        // Percentage of games won: 3 wins and 1 loss give 3/4*100 = 75, shown as 75.00% and
        // coloured at 0.75 on the gradient; with no games it is 0.
        float winLooseRate = wins + looses > 0 ? (float)wins / (wins + looses) * 100.0f : 0;
        holder.winLooseRate.text = string.Format("{0:0.00}%", winLooseRate);
        holder.winLooseRate.color = winrateGradient.Evaluate(winLooseRate / 100.0f);

        // The XP hint appears only on the local player's card.
        holder.xpText.text = player.isLocal ? string.Format(nextLevelEarnXpFormat, PlayerInfo.XPToNextLevel) : string.Empty;
    }

    /// <summary>
    /// Only ever sets ready to true; it returns to false on track change, master switch or lobby
    /// entry.
    /// </summary>
    public void ChangeReadyState()
    {
        IsReady = true;
        UpdatePlayerProperties();

        UpdatePlayButtons();
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        UpdateRoom();
        // Reuses the current index, so track buttons and preview refresh without touching the
        // ready state.
        UpdateTrack(trackIndex);
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer disconnetedPlayer)
    {
        UpdateRoom();
    }

    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        // Property changes can arrive in the lobby, where room is null and UpdateRoom would fail.
        if (PhotonNetwork.room != null)
        {
            UpdateRoom();
        }
    }

    /// <summary>
    /// Every client starts unready, and the new master gets the track controls.
    /// </summary>
    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        // Reset current state
        IsReady = false;

        UpdatePlayerProperties();
        UpdateTrackButtons();
    }

    public void NextTrack()
    {
        // The guard keeps the index inside availableLevels; only the master's change reaches the
        // room in UpdateRoomProperties.
        if (trackIndex < availableLevels.Count - 1)
        {
            UpdateTrack(trackIndex + 1);
            UpdateRoomProperties();
        }
    }

    public void PreviousTrack()
    {
        if (trackIndex > 0)
        {
            UpdateTrack(trackIndex - 1);
            UpdateRoomProperties();
        }
    }

    public void RandomizeTrack()
    {
        // Random.Range with ints excludes the upper bound, so the result is a valid index; drawing
        // the current track changes nothing, not even the ready state.
        UpdateTrack(UnityEngine.Random.Range(0, availableLevels.Count));
        UpdateRoomProperties();
    }

    private void UpdateTrackButtons()
    {
        bool isMaster = PhotonNetwork.player.isMasterClient;

        // Track arrows and the random button appear only for the master, and each arrow hides at
        // its end of the list.
        nextLevelButton.gameObject.SetActive(isMaster && trackIndex < availableLevels.Count - 1);
        prevLevelButton.gameObject.SetActive(isMaster && trackIndex > 0);
        randomButton.SetActive(isMaster);
    }

    private void UpdatePlayButtons()
    {
        var isMaster = PhotonNetwork.player.isMasterClient;

        // Start is offered to the master only once the guest card's ready mark is on; Ready is
        // offered only to a guest who has not confirmed.
        startButton.gameObject.SetActive(isMaster && playerHolder.readyObject && playerHolder.readyObject.GetActive());
        readyButton.gameObject.SetActive(!isMaster && !IsReady);
    }

    #endregion
    #region Level
    /// <summary>
    /// A real change of index makes the local player unready and republishes that; the number is
    /// shown 1-based, so index 0 reads 1, and the index must lie within availableLevels.
    /// </summary>
    public void UpdateTrack(int index)
    {
        if (trackIndex != index)
        {
            IsReady = false;
            UpdatePlayerProperties();
        }

        trackIndex = index;

        trackNumberText.text = (trackIndex + 1).ToString();
        trackSprite.sprite = availableLevels[trackIndex].levelPreviewImage;

        UpdateTrackButtons();
    }

    public void CallLoadRace()
    {
        // A hidden room is marked as in game in the lobby list until OnJoinedRoom makes it visible
        // again.
        if (PhotonNetwork.player.isMasterClient)
        {
            // Update room
            PhotonNetwork.room.visible = false;
        }

        // PhotonTargets.All runs LoadRace on every client in the room, this one included.
        photonView.RPC("LoadRace", PhotonTargets.All);
    }

    [PunRPC]
    public void LoadRace()
    {
        // The track comes from the room property set by the master, not the local trackIndex, so
        // all clients load the same level; SceneTransaction carries it into the race scene under
        // the key level.
        int trackIndex = (int)PhotonNetwork.room.customProperties[RoomProperty.TRACK_PROPERTY];

        SceneTransaction.Instance.Put("level", trackIndex);

        Debug.LogFormat("Joining race {0} {1}", PhotonNetwork.player.name, PhotonNetwork.player.customProperties[PlayerProperty.TUNING_STATE_PROPERTY]);

        LoadLevel((int)OGScene.MULTIPLAYER_GAME);
    }

    #endregion
    #region Panels

    /// <summary>
    /// Back leaves the topmost state: the preloader first, then the room, lobby and nickname
    /// panels.
    /// </summary>
    public void OnBackPressed()
    {
        if (preloaderPanel.activeSelf)
        {
            // Only the overlay is hidden; any request it was waiting on keeps running.
            HidePreloader();
        }
        // Return from room to lobby
        else if (roomPanel.gameObject.activeSelf)
        {
            PhotonNetwork.LeaveRoom();
        }
        // Return from lobby to menu
        else if (lobbyPanel.gameObject.activeSelf)
        {
            // Disconnecting triggers OnDisconnectedFromPhoton, which loads the main menu.
            PhotonNetwork.Disconnect();
        }
        // Return from nickname to lobby or menu
        else if (nicknamePanel.gameObject.activeSelf)
        {
            if (PhotonNetwork.connected)
            {
                // Edits are dropped and the stored nickname restored before returning to the
                // lobby.
                edtNickname.text = PlayerInfo.Nickname;

                OnJoinedLobby();
            }
            else
            {
                // Not connected, so this loads the main menu directly.
                OnDisconnectedFromPhoton();
            }
        }
    }

    public void ShowPreloaderWithText(string text)
    {
        // Show panel and text
        preloaderPanel.SetActive(true);
        preloaderMessage.text = text;
    }

    public void HidePreloader()
    {
        preloaderPanel.SetActive(false);
    }
    #endregion
    #region Updates
    private void UpdateRoomProperties()
    {
        // Only the master writes the track; others receive it through
        // OnPhotonCustomRoomPropertiesChanged.
        if (PhotonNetwork.player.isMasterClient)
        {
            Room room = PhotonNetwork.room;
            Hashtable properties = new Hashtable()
            {
                { RoomProperty.TRACK_PROPERTY, trackIndex }
            };
            room.SetCustomProperties(properties);
        }
    }

    /// <summary>
    /// Photon's message queue is paused before the scene load, so incoming messages wait instead of
    /// being handled during the load.
    /// </summary>
    private void LoadLevel(int index)
    {
        // Prepare loading
        PhotonNetwork.networkingPeer.SetLevelInPropsIfSynced(index);
        PhotonNetwork.isMessageQueueRunning = false;
        PhotonNetwork.networkingPeer.loadingLevelAndPausedNetwork = true;

        // Load scene
        SceneLoader.LoadScene(index, true, true);
    }
    #endregion
    #region Utils
    /// <summary>
    /// Generate presentation room name.
    /// </summary>
    private string CreateRoomName(string name, int track, int players, int maxPlayers)
    {
        return string.Format("{0} | {1}/{2}", name, players, maxPlayers);
    }
        
    /// <summary>
    /// Generates timestamp-based hash.
    /// </summary>
    private string GenerateRoomName(string playerName)
    {
        // Hash of the player name plus the current UTC tick count, so a retry a moment later
        // yields a different id; a negative hash gives a leading minus sign.
        return playerName.GetHashCode().ToString() + DateTime.UtcNow.Ticks.ToString();
    }
    #endregion
}
