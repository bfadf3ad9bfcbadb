/*
 * Custom property keys used with Photon: player keys written by PUNMenu.UpdatePlayerProperties and
 * read by FillPlayerData, room keys set in CreateGame and UpdateRoomProperties.
 */
using UnityEngine;

public abstract class PlayerProperty
{
    public const string RATING_PROPERTY     = "rating";
    public const string WINS_PROPERTY       = "wins";
    public const string LOOSES_PROPERTY     = "looses";
    public const string CAR_PROPERTY        = "car_index";
    public const string CAR_COLOR_PROPERTY  = "car_color";
    public const string TUNING_STATE_PROPERTY = "tuning_state";
    public const string PLAYER_LEVEL_PROPERTY = "player_level";
    public const string PLAYER_READY_PROPERTY = "ready";
}

/// <summary>
/// Only NAME_PROPERTY is exposed to the lobby room list.
/// </summary>
public abstract class RoomProperty
{
    public const string TRACK_PROPERTY = "track";
    public const string NAME_PROPERTY = "room_name";
}
