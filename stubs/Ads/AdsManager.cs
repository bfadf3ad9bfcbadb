// Stand-in for the game's ads manager over the ad networks: no ad network is here, so it writes
// the ad that would show to the log, and a reward video can never play.
using UnityEngine;
using UnityEngine.Events;

public enum Location
{
    MissionEnd
}

public class AdsManager : MonoBehaviour
{
    public static AdsManager Instance { get; private set; }

    /// <summary>
    /// True until the game turns ads off.
    /// </summary>
    public static bool AdsEnabled = true;

    public UnityEvent onRewardWatched = new UnityEvent();
    public UnityEvent onRewardWatchError = new UnityEvent();

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void ShowAds(Location location, float delay = 0)
    {
        if (AdsEnabled)
        {
            Debug.Log(string.Format("Ads: interstitial at {0} after {1} s", location, delay));
        }
    }

    public void ShowAdsReward()
    {
        Debug.Log("Ads: no reward video can play here");
        onRewardWatchError.Invoke();
    }
}
