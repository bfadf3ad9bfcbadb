// Stand-in for the Chartboost ads SDK: the interstitial events the game subscribes to. No ad
// network is here, so nothing raises them.
using System;

namespace ChartboostSDK
{
    public class CBLocation
    {
    }

    public enum CBImpressionError
    {
        Internal
    }

    public static class Chartboost
    {
        public static event Action<CBLocation> didDismissInterstitial;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
    }
}
