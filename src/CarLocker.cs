using UnityEngine;

/// <summary>
/// A car stays locked until the player reaches its level or buys it.
/// </summary>
public class CarLocker : MonoBehaviour
{
    public int reachLevelCount;
    public string productId;

    public bool Locked
    {
        get { return PlayerInfo.LevelReached < reachLevelCount - 1 && PlayerPrefs.GetInt(PrefsTag, 0) == 0; }
        // Setting it false records the purchase.
        set { PlayerPrefs.SetInt(PrefsTag, value ? 0 : 1); }
    }

    private string PrefsTag
    {
        get { return "car_bought_" + productId; }
    }
}
