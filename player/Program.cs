// The player: registers the scenes and prefabs, loads scene "Start", runs the frame loop at a fixed step,
// prints the log, and obeys typed commands (see README).
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene("Start");
        Engine.Step();
        var console = new Commands(Console.Out);
        string line;
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line.Trim());
            if (!console.Run(line)) break;
        }
        Console.WriteLine("Player quit at " + Time.unscaledTime.ToString("0.00") + " s, frame " + Time.frameCount + ".");
        return 0;
    }
}
