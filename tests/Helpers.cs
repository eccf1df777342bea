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

    /// <summary>Runs the player's commands and returns what it printed.</summary>
    public static string Play(params string[] lines)
    {
        var output = new StringWriter();
        TextWriter old = Console.Out;
        Console.SetOut(output);
        try { foreach (string line in lines) Player.Run(line); }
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
