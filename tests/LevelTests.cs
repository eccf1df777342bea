/*
 * Checks that LoadLightweight reads the creator's text format, and that CharController.Face
 * rotates a 3×3 tile grid with its walls and decides moves from exit and entry walls on bare
 * GameObjects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LevelTests
{
    [Fact]
    public void LoadLightweightReadsTheCreatorsFormat()
    {
        new GameObject("Pool").AddComponent<ResourcePool>();
        // Name, start "i,j", text with "/" for a newline, RQ requirement, then face blocks (FF,
        // XF, YF) of three rows; ";" separates three cells and ",2" gives a rotation.
        string text = "L-7\n2,0\nFirst line/second_line\nRQ 3\nFF\nrocks1;;ship1\n;;\n;rocks1,2;\n\n"
            + "XF\n;;\n;;\n;;\n\nYF\nrocks1;;\n;;\n;;\nYF\n;;\n;;\n;;rocks1\n\nSOLUTION 4\nStart > UP > FINISH";
        var level = new Level();
        level.LoadLightweight(text.Split('\n').ToList());

        Assert.Equal("L-7", level.levelName);
        Assert.Equal(2, level.pos.i);
        Assert.Equal(0, level.pos.j);
        Assert.Equal("First line\nsecond_line", level.text);
        Assert.Equal(3, level.req);

        List<List<Level.Block>> faces = Helpers.Faces(level);
        // Cells are read row by row, nine per face; "rocks1,2" is index 7, with rotation 2.
        Assert.Equal(new[] { "rocks1", "", "ship1", "", "", "", "", "rocks1", "" }, faces[0].Select(b => b.name));
        Assert.Equal(2, faces[0][7].rot);
        Assert.Equal(0, faces[0][0].rot);
        // FF, XF and both YF blocks, in file order.
        Assert.Equal(4, faces.Count);
        Assert.Equal("", faces[1][0].name);
        Assert.Equal("rocks1", faces[2][0].name);
        Assert.Equal("rocks1", faces[3][8].name);
    }
}

public class FaceTests
{
    /// <summary>
    /// Tiles named "0" to "8" in row-major order.
    /// </summary>
    static GameObject[] Tiles()
    {
        return Enumerable.Range(0, 9).Select(k => new GameObject(k.ToString())).ToArray();
    }

    static BlockMeta Walls(GameObject go, params int[] sides)
    {
        var bm = go.AddComponent<BlockMeta>();
        foreach (int s in sides) bm.walls[s] = true;
        return bm;
    }

    [Fact]
    public void RotateCCWAndCWMoveTilesAndTurnTheirWalls()
    {
        GameObject[] tiles = Tiles();
        BlockMeta corner = Walls(tiles[0], 0);
        var face = new CharController.Face(tiles);

        // One counterclockwise turn moves tile 2 to [0,0] and tile 0 to [2,0], and wall 0 becomes
        // wall 3.
        face.RotateCCW();
        Assert.Equal("2", face.tiles[0, 0].name);
        Assert.Equal("0", face.tiles[2, 0].name);
        Assert.Equal(1, face.rotation);
        Assert.Equal(new[] { false, false, false, true }, corner.walls);

        // Two clockwise turns from rotation 1 give a net one clockwise turn: rotation 3, tile 6 at
        // [0,0], wall 0 now at index 1.
        face.RotateCW();
        face.RotateCW();
        Assert.Equal("6", face.tiles[0, 0].name);
        Assert.Equal("0", face.tiles[0, 2].name);
        Assert.Equal(3, face.rotation);
        Assert.Equal(new[] { false, true, false, false }, corner.walls);
    }

    [Fact]
    public void CanMoveOnChecksTheExitAndEntryWalls()
    {
        var face = new CharController.Face(3);
        BlockMeta from = Walls(new GameObject("from"), 0);
        GameObject open = new GameObject("open");
        GameObject walled = new GameObject("walled");
        Walls(walled, 3);

        // Direction 0 is blocked by the source's exit wall 0; for entry, wall (d+2)%4 of the
        // target counts, so direction 1 meets walled's wall 3 and direction 2 checks its open wall
        // 0.
        Assert.False(face.CanMoveOn(from, open, 0));
        Assert.True(face.CanMoveOn(from, open, 1));
        Assert.False(face.CanMoveOn(from, walled, 1));
        Assert.True(face.CanMoveOn(from, walled, 2));
        // A null source skips the exit check.
        Assert.True(face.CanMoveOn(null, open, 0));

        // Targets tagged Empty or Finish are entered despite their wall.
        walled.tag = "Empty";
        Assert.True(face.CanMoveOn(from, walled, 1));
        walled.tag = "Finish";
        Assert.True(face.CanMoveOn(from, walled, 1));
    }
}
