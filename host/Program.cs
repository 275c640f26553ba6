/*
 * Entry point of the host. It reads the options, points persistent data at a folder, registers the
 * scenes, loads MenuScene and then runs a fixed-rate frame loop until Engine reports a quit. A
 * background thread feeds lines from standard input into a queue. The loop takes at most one
 * command per frame, and only once the time set by a wait command has passed; when input has ended
 * and no wait is pending, it quits.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// Plays Unity's part: loads MenuScene, runs the frames in real time and takes a player's commands from standard input.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // Default data folder when --data is not given.
        var dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PokemonOnet");
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length)
            {
                dataPath = args[++i];
            }
            else if (args[i] == "--broadcast" && i + 1 < args.Length)
            {
                Scenes.BroadcastAddress = args[++i];
            }
            else
            {
                // An unknown option, or an option missing its value, prints usage and exits before
                // anything is loaded.
                Console.WriteLine("Usage: mono Host.exe [--data DIR] [--broadcast ADDRESS]");
                return;
            }
        }
        Directory.CreateDirectory(dataPath);
        // The shown setter also loads PlayerPrefs, so this must come before any scene reads saved
        // data.
        Application.persistentDataPath = dataPath;
        Scenes.Register();
        Engine.Load("MenuScene");

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            // Completing the queue at end of input lets the loop tell "no line yet" from "no more
            // lines".
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        var commands = new Commands();
        while (!Engine.QuitRequested)
        {
            // Recomputed every frame because the game may change targetFrameRate; zero or less
            // means 60 fps, a frame of about 0.0167 s.
            var frameTime = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            var frameEnd = clock.Elapsed.TotalSeconds + frameTime;
            string command;
            if (clock.Elapsed.TotalSeconds >= commands.WaitUntil && lines.TryTake(out command))
            {
                commands.Execute(command, clock.Elapsed.TotalSeconds);
            }
            else if (clock.Elapsed.TotalSeconds >= commands.WaitUntil && lines.IsCompleted)
            {
                // Quitting also waits for WaitUntil, so a final "wait 2" still plays two seconds
                // before the host stops.
                Application.Quit();
            }
            Engine.Step(frameTime);
            // Sleeps only for what remains of the frame; a frame that overran starts the next one
            // at once.
            var rest = frameEnd - clock.Elapsed.TotalSeconds;
            if (rest > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
        }
    }
}
