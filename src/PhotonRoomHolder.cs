/*
 * Fluent wrapper over a Photon room's type and map: SetType and SetMap store values locally, and
 * Save writes both as custom room properties, the type as its int value. The Type and Map getters
 * read the room properties, falling back to type 0 and map -1 when a key is absent.
 */
using UnityEngine;
using System.Collections;
using Photon;
using System;

public class PhotonRoomHolder
{
    private const string ROOM_TYPE_PROPERTY = "room_type";

    private const string MAP_PROPERTY = "map";

    public Room PhotonRoom { get; internal set; }

    private PhotonRoomType type;
    public PhotonRoomType Type { get
        {
            return (PhotonRoomType) (PhotonRoom.customProperties.ContainsKey(ROOM_TYPE_PROPERTY) ? (int)PhotonRoom.customProperties[ROOM_TYPE_PROPERTY] : 0);
        }
    }
    
    private int map;
    public int Map
    {
        get
        {
            return PhotonRoom.customProperties.ContainsKey(MAP_PROPERTY) ? (int)PhotonRoom.customProperties[MAP_PROPERTY] : -1;
        }
    }

    public PhotonRoomHolder SetType(PhotonRoomType type)
    {
        this.type = type;
        return this;
    }

    public PhotonRoomHolder SetMap(int index)
    {
        this.map = index;
        return this;
    }

    public PhotonRoomHolder Save()
    {
        ExitGames.Client.Photon.Hashtable data = new ExitGames.Client.Photon.Hashtable();
        {
            // Fields left unset are saved as type 0 and map 0.
            data.Add(ROOM_TYPE_PROPERTY, (int)type);

            data.Add(MAP_PROPERTY, map);
        }
        PhotonRoom.SetCustomProperties(data);

        return this;
    }
}
