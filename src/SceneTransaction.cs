/*
 * Keeps one lazily created, shared map of string keys to objects: a scene stores values with Put,
 * and a later one reads them with Get or GetInt.
 */
using System.Collections.Generic;

/// <summary>
/// Values handed from one scene to the next, kept in memory.
/// </summary>
public class SceneTransaction
{
    private static SceneTransaction instance;

    private Dictionary<string, object> values = new Dictionary<string, object>();

    public static SceneTransaction Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new SceneTransaction();
            }
            return instance;
        }
    }

    public void Put(string key, object value)
    {
        values[key] = value;
    }

    public T Get<T>(string key, T defaultValue)
    {
        object value;
        // A missing key gives the default; a value of another type throws on the cast, such as a
        // string read with GetInt.
        return values.TryGetValue(key, out value) ? (T)value : defaultValue;
    }

    public int GetInt(string key, int defaultValue)
    {
        return Get<int>(key, defaultValue);
    }

    public void Clear()
    {
        values.Clear();
    }
}
