using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game from its start through the host, with the log captured.
/// </summary>
public abstract class Play : IDisposable
{
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected Play()
    {
        Console.SetOut(log);
        PlayerPrefs.DeleteAll();
        Setup();
        Host.Start();
    }

    /// <summary>
    /// Saved progress and settings from before this start.
    /// </summary>
    protected virtual void Setup()
    {
    }

    public void Dispose()
    {
        Console.SetOut(console);
    }

    protected string Log
    {
        get { return log.ToString(); }
    }

    /// <summary>
    /// How many times part stands in the log.
    /// </summary>
    protected int Logged(string part)
    {
        return Log.Split(new string[] { part }, StringSplitOptions.None).Length - 1;
    }

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Host.Run(command);
        }
    }

    protected static GameObject Find(string path)
    {
        return Host.Find(path);
    }

    protected static T Get<T>(string path)
    {
        GameObject go = Host.Find(path);
        Assert.True(go != null, "no active object at " + path);
        return go.GetComponent<T>();
    }

    protected const string Slider = "slide Canvas/Game/Transmission/Slider ";

    /// <summary>
    /// The player's car in a level or race.
    /// </summary>
    protected static GameObject Car
    {
        get { return Find("Level/Sedan(Clone)"); }
    }

    protected static string Text(string path)
    {
        return Get<UnityEngine.UI.Text>(path).text;
    }

    protected static string Scene
    {
        get { return ((RALNEDEX.OGScene)UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex).ToString(); }
    }

    /// <summary>
    /// Runs frames until done holds, for work that takes real time (a web request).
    /// </summary>
    protected static void WaitFor(Func<bool> done)
    {
        System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && watch.Elapsed.TotalSeconds < 15)
        {
            Engine.Frame(Engine.FrameTime);
            System.Threading.Thread.Sleep(1);
        }
        Assert.True(done());
    }

    protected static void ToGarage()
    {
        Run("wait 6", "click Canvas/Garage", "wait 0.1");
    }

    protected static void ToLevel(int index)
    {
        ToGarage();
        Run("click Canvas/Main/Select", "click Canvas/Levels/Content/#" + index, "wait 0.1");
    }
}
