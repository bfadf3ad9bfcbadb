// Stand-in for the Flurry analytics SDK: writes the session start and each event with its
// parameters to the log while logging is on.
using System.Collections.Generic;
using UnityEngine;

public class Flurry
{
    static readonly Flurry instance = new Flurry();
    internal static bool logEnabled;

    public static Flurry Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Only writes to the log, and only while logging is on; the Flurry SDK starts a real analytics
    /// session with the key.
    /// </summary>
    public void StartSession(string iosApiKey, string androidApiKey)
    {
        Write("session started (iOS key " + iosApiKey + ", Android key " + androidApiKey + ")");
    }

    public void LogEvent(string eventName, bool isTimed)
    {
        Write("event " + eventName + (isTimed ? " (timed)" : string.Empty));
    }

    public void LogEvent(string eventName, Dictionary<string, string> parameters)
    {
        List<string> parts = new List<string>();
        foreach (KeyValuePair<string, string> pair in parameters)
        {
            parts.Add(pair.Key + "=" + pair.Value);
        }
        Write("event " + eventName + " {" + string.Join(", ", parts.ToArray()) + "}");
    }

    static void Write(string text)
    {
        if (logEnabled)
        {
            Debug.Log("Flurry: " + text);
        }
    }
}

public static class FlurryAndroid
{
    public static void SetLogEnabled(bool enabled)
    {
        Flurry.logEnabled = enabled;
    }
}

public static class FlurryIOS
{
    public static void SetDebugLogEnabled(bool enabled)
    {
        Flurry.logEnabled = enabled;
    }
}
