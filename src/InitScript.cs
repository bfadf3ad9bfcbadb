/*
 * Copies the inspector admin flag and data version into PlayerInfo at startup.
 */
using UnityEngine;
using RALNEDEX;

public class InitScript : MonoBehaviour {
    public bool IsAdmin;
    public int PlayerInfoVersion = 1;

	void Start () {
        PlayerInfo.IsAdmin = IsAdmin;
        PlayerInfo.Update(PlayerInfoVersion);
    }
}
