/*
 * Joins the Photon room whose name is stored in RoomName when Join runs.
 */
using UnityEngine;

public class RoomJoiner : MonoBehaviour
{
    public string RoomName { get; set; }

    public void Join()
    {
        PhotonNetwork.JoinRoom(RoomName);
    }
}
