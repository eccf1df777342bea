/*
 * Fills scene 1's creator form, generates levels into a fresh folder, stops the run, then parses
 * each file with Level.LoadLightweight to check it against the form's limits.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelCreatorTests
{
    [Fact]
    public void Scene1WritesLevelsTheGameReads()
    {
        string folder = Helpers.NewFolder() + "/";
        Player.Start(1);
        // Steps 4 to 8 set the SOLUTION range checked below.
        string output = Helpers.Play("type ui_xfmin 1", "type ui_xfmax 2", "type ui_yfmin 1", "type ui_yfmax 2",
            "type ui_stepsmin 4", "type ui_stepsmax 8", "type ui_percDown 0", "type ui_percLeft 0", "type ui_visitAll 0",
            "type ui_folder " + folder, "type ui_pretext t", "button Begin", "wait 3", "button Terminate");
        string[] files = Directory.GetFiles(folder);
        Assert.NotEmpty(files);
        Assert.Contains("Shortest path", output);
        string tries = Helpers.Play("show").Split('\n').First(l => l.Contains("Tries:"));
        // The Tries line stays the same one second after Terminate, so generation has stopped.
        Assert.Contains(tries, Helpers.Play("wait 1", "show").Split('\n'));

        // Created before loading, as LevelTests also does.
        new GameObject("Pool").AddComponent<ResourcePool>();
        foreach (string file in files)
        {
            var lines = File.ReadAllLines(file).ToList();
            var level = new Level();
            level.LoadLightweight(lines);
            Assert.InRange(level.pos.i, 0, 2);
            Assert.Single(Helpers.Faces(level).SelectMany(f => f), b => b.name == "ship1");
            int steps = int.Parse(lines.Single(l => l.StartsWith("SOLUTION ")).Substring(9));
            Assert.InRange(steps, 4, 8);
            // The last line is "Start > move > … > FINISH"; with one move, "Start > UP > FINISH"
            // splits into 3 parts, so parts minus 2 equals the steps.
            Assert.Equal(steps, lines.Last().Split('>').Length - 2);
        }
    }
}
