using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

static class Helpers
{
    public static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "cube-tests-" + Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Starts scene 0 on a save folder, as a new process of the player would, and waits out the logo.</summary>
    public static string StartGame(string saveFolder)
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", saveFolder);
        GameManager.blockInput = false;
        return Printed(() => Player.Start(0)) + Play("wait 4");
    }

    /// <summary>Scene 0 on a new save folder, in the Alto level grid; returns the folder.</summary>
    public static string StartInGrid()
    {
        string folder = NewFolder();
        StartGame(folder);
        Play("button Play", "wait 1.5");
        return folder;
    }

    /// <summary>Where `show` says the level cube named <paramref name="level"/> is on screen: "X Y".</summary>
    public static string At(string shown, string level)
    {
        string line = shown.Split('\n').First(l => l.Contains("/Name: " + level + " @ "));
        return line.Substring(line.IndexOf(" @ ") + 3).Trim();
    }

    /// <summary>Runs the player's commands and returns what it printed.</summary>
    public static string Play(params string[] lines)
    {
        return Printed(() => { foreach (string line in lines) Player.Run(line); });
    }

    static string Printed(Action action)
    {
        var output = new StringWriter();
        TextWriter old = Console.Out;
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(old); }
        return output.ToString();
    }

    /// <summary>The blocks of each face read by Level.LoadLightweight: FF first, then XF, then YF.</summary>
    public static List<List<Level.Block>> Faces(Level level)
    {
        var flags = BindingFlags.NonPublic | BindingFlags.Instance;
        var faces = new List<Level.Face> { (Level.Face)typeof(Level).GetField("ff", flags).GetValue(level) };
        faces.AddRange((List<Level.Face>)typeof(Level).GetField("xf", flags).GetValue(level));
        faces.AddRange((List<Level.Face>)typeof(Level).GetField("yf", flags).GetValue(level));
        return faces.Select(f => f.blocks).ToList();
    }
}
