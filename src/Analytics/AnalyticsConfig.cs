/*
 * Configures the Flurry analytics SDK when its GameObject wakes by applying the logging flag to
 * both the Android and iOS wrappers, then starting one session with both platform keys.
 */
namespace Analytics
{
    using UnityEngine;

    public class AnalyticsConfig : MonoBehaviour
    {
        /// <summary>
        /// Should logs be sent to the unity console?
        /// </summary>
        public bool logsEnabled = true;

        [Space]
        public string androidKey = "android_key";

        public string iosKey = "ios_key";

        void Awake()
        {
            FlurryAndroid.SetLogEnabled(logsEnabled);
            FlurryIOS.SetDebugLogEnabled(logsEnabled);
            Flurry.Instance.StartSession(iosKey, androidKey);
        }
    }
}
