using System;
using UnityEngine;

/// <summary>
/// Starts the game in the stand-in engine and plays the commands read from standard input until
/// it ends; then the player's progress is saved.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host.Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Host.Run(line);
        }
        PlayerPrefs.Save();
    }
}
