/*
 * Checks that PlayerData keeps only lower bests, counts completed levels and unlocks galaxies,
 * reading a second instance from the same folder to prove the values were saved.
 */
using Xunit;

public class PlayerDataTests
{
    [Fact]
    public void BestScoreIsReplacedOnlyByALowerOneAndReadBackFromTheFile()
    {
        string dir = Helpers.NewFolder();
        var data = new PlayerData(dir);
        // A level with no score reads back as -1.
        Assert.Equal(-1, data.GetBestScore("A-1"));

        data.SetBestScore("A-1", 7);
        // 9 does not replace 7.
        data.SetBestScore("A-1", 9);
        Assert.Equal(7, data.GetBestScore("A-1"));
        data.SetBestScore("A-1", 5);
        data.UnlockCategory("Capo Galaxy");

        var again = new PlayerData(dir);
        Assert.Equal(5, again.GetBestScore("A-1"));
        // Only A-1 has a score.
        Assert.Equal(1, again.TotalCompletedLevels());
        Assert.True(again.IsCategoryUnlocked("Capo Galaxy"));
    }

    [Fact]
    public void OnlyAltoGalaxyIsUnlockedOnAFreshFolder()
    {
        var data = new PlayerData(Helpers.NewFolder());
        // A fresh folder unlocks only Alto Galaxy.
        Assert.True(data.IsCategoryUnlocked("Alto Galaxy"));
        Assert.False(data.IsCategoryUnlocked("Bajo Galaxy"));
        data.UnlockCategory("Bajo Galaxy");
        Assert.True(data.IsCategoryUnlocked("Bajo Galaxy"));
        Assert.False(data.IsCategoryUnlocked("Echo Galaxy"));
    }
}
