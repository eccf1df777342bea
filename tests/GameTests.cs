/*
 * Drives scene 0 as a player would, sending input commands (press, wait, click, swipe, button,
 * show) through Play and checking the text dump each call returns. StartGame or StartInGrid must
 * run first, and each test uses its own save folder, so PlayerData written there before a start
 * decides which bests and unlocks the grid shows. Positions from At or from a "[lock]" line's text
 * after " @ " feed back into "click" commands. Tests share one running game, so they run one at a
 * time.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Helpers;

/// <summary>Scene 0 as the player builds it, one job a test.</summary>
public class GameTests
{
    // Alto 1 starts at row 1, column 2; its ship is on the right face.
    static readonly string[] SolveAlto1 = { "press UpArrow", "wait 0.5", "press RightArrow", "wait 0.6", "press RightArrow", "wait 0.5",
        "press RightArrow", "wait 0.5", "press DownArrow", "wait 5" };

    /// <summary>
    /// Reads the grid with "show", clicks the position At gives for Alto 1, waits 2.5 s for the
    /// transition and returns the level dump; the grid must already be on screen.
    /// </summary>
    static string OpenAlto1()
    {
        return Play("click " + At(Play("show"), "Alto 1"), "wait 2.5", "show");
    }

    [Fact]
    public void TheLogoEndsInTheMainMenuAndSpaceReplaysIt()
    {
        Assert.Contains("Game Canvas: LandingToMainMenu", StartGame(NewFolder()));
        // Space after the menu replays the logo: the first 2 s contain no LandingToMainMenu, and
        // the next 2 s reach it again.
        Assert.DoesNotContain("LandingToMainMenu", Play("press Space", "wait 2"));
        Assert.Contains("Game Canvas: LandingToMainMenu", Play("wait 2"));
    }

    [Fact]
    public void PlayShowsTheGridAndEscapePressesTheVisibleBackButton()
    {
        string folder = NewFolder();
        // Written before StartGame so the start reads it; a best written after starting needs
        // Restart Game, as the last test shows.
        new PlayerData(folder).SetBestScore("Alto 2", 9);
        StartGame(folder);
        string grid = Play("button Play", "wait 1.5", "show");
        Assert.Contains("Category Name: Alto Galaxy", grid);
        // The best label is reported at the same position as the Alto 2 tile.
        Assert.Contains("Best: 9 @ " + At(grid, "Alto 2"), grid);
        // The grid names Alto 4 but not Alto 3, and exactly one tile is marked "[lock]".
        Assert.Contains("/Name: Alto 4 @", grid);
        Assert.DoesNotContain("Alto 3", grid);
        Assert.Single(grid.Split('\n'), l => l.Contains("[lock]"));
        Assert.Contains("LevelSelectionToMainMenu", Play("button Back To Main Menu", "wait 1"));

        Play("button Play", "wait 1.5");
        OpenAlto1();
        // Escape steps back one screen per press: level to grid, grid to main menu, and in the
        // menu it starts no canvas transition.
        Assert.Contains("Game Canvas: FromLevel", Play("press Escape", "wait 2"));
        Assert.Contains("Game Canvas: LevelSelectionToMainMenu", Play("press Escape", "wait 1"));
        Assert.DoesNotContain("Game Canvas", Play("press Escape", "wait 1"));
    }

    [Fact]
    public void GalaxiesChangeWithoutWrappingAndBoughtOnesAreLocked()
    {
        StartInGrid();
        // Previous on the first galaxy stays on Alto rather than wrapping.
        Assert.Contains("Category Name: Alto Galaxy", Play("button Previous Galaxy", "wait 1", "show"));
        string bajo = Play("button Next Galaxy", "wait 1.5", "show");
        Assert.Contains("Category Name: Bajo Galaxy", bajo);
        // An unbought galaxy shows two locked lines and no tile names.
        Assert.Equal(2, bajo.Split('\n').Count(l => l.Contains("[lock]")));
        Assert.DoesNotContain("/Name:", bajo);
        // Four more Next presses end on Echo Galaxy, so the last galaxy does not wrap either.
        string last = Play("button Next Galaxy", "wait 1", "button Next Galaxy", "wait 1", "button Next Galaxy", "wait 1",
            "button Next Galaxy", "wait 1", "show");
        Assert.Contains("Category Name: Echo Galaxy", last);
    }

    [Fact]
    public void KeysAndClicksOpenLevelsOrTheirDialogs()
    {
        StartInGrid();
        string grid = Play("show");
        // RightArrow moves the grid selection and LeftControl opens it; the face differs from Alto
        // 1's, checked below.
        Assert.Contains("FrontFace: @##/..#/.#.", Play("press RightArrow", "press LeftControl", "wait 2.5", "show"));
        Play("button Back To Levels", "wait 2");
        Assert.Contains("FrontFace: ##./..@/..#", OpenAlto1());
        Play("button Back To Levels", "wait 2");

        // The first "[lock]" line's text after " @ " is its screen position.
        string locked = Play("click " + grid.Split('\n').First(l => l.Contains("[lock]")).Split(" @ ")[1], "wait 1", "show");
        Assert.Contains("Info Dialog/Text: at least 2", locked);
        Assert.DoesNotContain("Info Dialog", Play("button Close", "wait 0.5", "show"));
        string bajo = Play("button Next Galaxy", "wait 1.5", "show");
        string dialog = Play("click " + bajo.Split('\n').First(l => l.Contains("[lock]")).Split(" @ ")[1], "wait 1", "show");
        // A locked tile in a bought galaxy opens the info dialog, but one in Bajo opens the
        // purchase dialog and starts no level transition.
        Assert.Contains("Bajo Dialog/Text: Bajo Galaxy", dialog);
        Assert.DoesNotContain("Game Canvas: ToLevel", dialog);
        // Escape closes the purchase dialog, and the credits dialog closes with its own button,
        // leaving no dialog text.
        Assert.DoesNotContain("Dialog/Text", Play("press Escape", "wait 1", "button Credits", "wait 1", "button Close", "wait 0.5", "show"));
    }

    [Fact]
    public void ALevelIsPlayedToTheShipAndItsBestShowsOnTheGrid()
    {
        StartInGrid();
        Assert.Contains("Steps: 0", OpenAlto1());
        // A blocked move plays FailMove_Down, leaves the face as it was and adds no step.
        string blocked = Play("press DownArrow", "wait 0.5", "show");
        Assert.Contains("Character: FailMove_Down", blocked);
        Assert.Contains("FrontFace: ##./..@/..#", blocked);
        // A vertical swipe counts as a move, so the step count becomes 1.
        string swiped = Play("swipe 640 300 640 420", "wait 0.5", "show");
        Assert.Contains("FrontFace: ##@/.../..#", swiped);
        Assert.Contains("Steps: 1", swiped);
        string rolled = Play("press RightArrow", "wait 0.6", "show");
        Assert.Contains("FrontFace: @../.#S/.#.", rolled);
        Assert.Contains("TopFace: #../#.#/#.#", rolled);
        // The swipe and RightArrow above stand in for the script's first four commands, so the
        // rest of it finishes the level.
        string done = Play(SolveAlto1.Skip(4).Append("show").ToArray());
        Assert.Contains("Ship: TakeOff", done);
        // Five moves in all: swipe, three RightArrows and the final DownArrow; the blocked press
        // is not counted.
        Assert.Contains("Level Complete/stepCount: 5", done);
        Assert.Contains("Level Complete/newBest: New Best!", done);
        string grid = Play("button Back To Levels", "wait 2", "show");
        Assert.Contains("Best: 5 @ " + At(grid, "Alto 1"), grid);
    }

    [Fact]
    public void EachLoadShufflesTheBlocksWithoutFailing()
    {
        StartInGrid();
        OpenAlto1();
        // initCube is called 20000 times on the only CharController to check that the shuffle
        // never throws; after the wait, the level still shows its starting face.
        CharController cc = Engine.All<CharController>().Single();
        for (int i = 0; i < 20000; i++)
            cc.initCube();
        Assert.Contains("FrontFace: ##./..@/..#", Play("wait 2.5", "show"));
    }

    [Fact]
    public void AOneColumnPortraitGridComesBackAfterALevel()
    {
        StartInGrid();
        // A 480×1280 portrait screen; positions read from this grid are reused after returning
        // from a level, so the layout must come back the same.
        Screen.width = 480;
        Screen.height = 1280;
        string grid = Play("wait 0.5", "show");
        Play("click " + At(grid, "Alto 1"), "wait 2.5", "button Back To Levels", "wait 2");
        Assert.Contains("FrontFace: .#./..#/@..", Play("click " + At(grid, "Alto 4"), "wait 2.5", "show"));
    }

    [Fact]
    public void RestartReplaysTheLevelAndNextLevelLoadsTheNextOne()
    {
        StartInGrid();
        OpenAlto1();
        // Solving once stores a best of 5 before Restart.
        Play(SolveAlto1);
        string again = Play("button Restart", "wait 2.5", "show");
        Assert.Contains("Steps: 0", again);
        Assert.Contains("FrontFace: ##./..@/..#", again);
        // Solving again in the same 5 steps shows bestCount 5 with no New Best, so an equal score
        // is not a new best.
        string best = Play(SolveAlto1.Append("show").ToArray());
        Assert.Contains("Level Complete/bestCount: 5", best);
        Assert.DoesNotContain("New Best!", best);
        // Next Level loads the same face the keyboard selection opened above.
        Assert.Contains("FrontFace: @##/..#/.#.", Play("button Next Level", "wait 2.5", "show"));
    }

    [Fact]
    public void TheStoreAnswersUnpaidAndTheGalaxyStaysLocked()
    {
        string folder = StartInGrid();
        string bajo = Play("button Next Galaxy", "wait 1.5", "show");
        Play("click " + bajo.Split('\n').First(l => l.Contains("[lock]")).Split(" @ ")[1], "wait 1");
        // With no approval the store fails the purchase, the grid keeps its two locks and the save
        // still has Bajo locked.
        Assert.Contains("OnPurchaseFailed: FAIL. Product: 'galaxy.bajo'", Play("button Buy", "wait 0.5"));
        Assert.Equal(2, Play("button Close", "wait 0.5", "show").Split('\n').Count(l => l.Contains("[lock]")));
        Assert.False(new PlayerData(folder).IsCategoryUnlocked("Bajo Galaxy"));
        Play("button Back To Main Menu", "wait 1");
        // Restore Purchases reports it is not supported here.
        Assert.Contains("RestorePurchases FAIL. Not supported on this platform", Play("button Restore Purchases"));
    }

    [Fact]
    public void AnApprovedPurchaseUnlocksTheGalaxy()
    {
        string folder = StartInGrid();
        string bajo = Play("button Next Galaxy", "wait 1.5", "show");
        Play("click " + bajo.Split('\n').First(l => l.Contains("[lock]")).Split(" @ ")[1], "wait 1");
        // Set before Buy so that this purchase is approved.
        UnityPurchasing.ApproveNextPurchaseForTest();
        string bought = Play("button Buy", "wait 1.5", "show");
        // Approval closes the dialog, removes every lock, shows Bajo 1 by name and saves the
        // unlock.
        Assert.Contains("ProcessPurchase: PASS. Product: 'galaxy.bajo'", bought);
        Assert.DoesNotContain("Bajo Dialog", bought);
        Assert.DoesNotContain("[lock]", bought);
        Assert.Contains("/Name: Bajo 1 @", bought);
        Assert.True(new PlayerData(folder).IsCategoryUnlocked("Bajo Galaxy"));
    }

    [Fact]
    public void CreditsOpenAndClose()
    {
        StartGame(NewFolder());
        Assert.Contains("Credits Dialog/Text: Credits", Play("button Credits", "wait 1", "show"));
        Assert.DoesNotContain("Credits Dialog", Play("button Close", "wait 0.5", "show"));
    }

    [Fact]
    public void ASecondStartReadsTheSavedScores()
    {
        string folder = StartInGrid();
        OpenAlto1();
        Play(SolveAlto1);
        StartGame(folder);
        string grid = Play("button Play", "wait 1.5", "show");
        Assert.Contains("Best: 5 @ " + At(grid, "Alto 1"), grid);
    }

    [Fact]
    public void MusicBackgroundAndFpsRun()
    {
        StartInGrid();
        // Taken before the galaxy change; the same material later carries Bajo's color.
        Material background = Engine.All<DynamicBackground>().Single().GetComponent<MeshRenderer>().material;
        Assert.NotEmpty(Engine.All<DynamicBackground>().Single().GetComponent<MeshFilter>().mesh.triangles);
        // Music is reported as playing on each of eight one-second checks.
        for (int i = 0; i < 8; i++)
            Assert.Contains("MusicManager: playing music", Play("wait 1", "show"));
        Play("button Next Galaxy", "wait 1.5");
        // TryParseHtmlString turns the hex string into the Color expected for Bajo.
        ColorUtility.TryParseHtmlString("#0B3D2E", out Color bajo);
        Assert.Equal(bajo, background.GetColor("_MainColor"));
        // The frame-time line is fixed at 16.7 ms, 60 fps, under the test clock.
        Assert.Contains("GUI: 16.7 ms (60 fps)", Play("show"));
    }

    [Fact]
    public void RestartGameStartsTheGameAgainAndReadsTheSavedBests()
    {
        string folder = NewFolder();
        StartGame(folder);
        new PlayerData(folder).SetBestScore("Alto 2", 9);
        // Restart Game replays the landing sequence and rereads the best written after the first
        // start.
        Assert.Contains("Game Canvas: LandingToMainMenu", Play("button Restart Game", "wait 5"));
        string grid = Play("button Play", "wait 1.5", "show");
        Assert.Contains("Best: 9 @ " + At(grid, "Alto 2"), grid);
    }
}
