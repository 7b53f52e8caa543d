/*
 * These tests cover the play scene: drawing paths with drags, move rules, clearing and its
 * rewards, the popups after a clear, hints, pause, coin amounts and tutorials. Play opens a stored
 * level and Solve drags its whole solution. PlayDrawn opens a hand-built level, and OnPath counts
 * the drawn cells in the dump. Most tests call SkipTutorials first, so no tutorial overlay takes
 * the drags.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests
{
    static void SkipTutorials()
    {
        // Setting these four flags to 1 marks each tutorial as played.
        foreach (var key in new[] { "tuto1played", "tuto2played", "tuto3played", "tuto4played" })
        {
            PlayerPrefs.SetInt(key, 1);
        }
    }

    static string Play(int pack, int level)
    {
        // The vector holds the pack in x and the level index in y. The wait lets the scene finish
        // loading before the dump.
        Scene.ChangeTo("PuzzlePlayScene", new Vector2(pack, level));
        return Start.Run("wait 1", "show");
    }

    static string Solve(int pack, int level)
    {
        // Flattens the paths in order. Because each path starts beside the previous one's end, one
        // drag covers them all.
        var solution = Start.Data.packageTables[pack].levels[level].solution.SelectMany(x => x);
        return Start.Run("drag " + string.Join(" ", solution), "wait 2", "show");
    }

    // A level as the editor sends it to the play scene: it is played but not cleared.
    static string PlayDrawn(byte[][] solution, params Dictionary<string, object>[] stars)
    {
        // isSpecialLevel is true only when stars are passed, and the stars go in as specialBlocks.
        // Only the wait's output is returned, with no dump.
        Scene.ChangeTo("PuzzlePlayScene", new Dictionary<string, object>
        {
            { "packIdx", 0 }, { "levelIdx", 0 }, { "packName", "Drawn" }, { "solution", solution }, { "colorSetIdx", (byte)0 },
            { "isSpecialLevel", stars.Length > 0 }, { "specialBlocks", stars.ToList() },
        });
        return Start.Run("wait 1");
    }

    static int OnPath(string shown)
    {
        // Each '#' in the dump is a cell on a drawn path.
        return shown.Count(c => c == '#');
    }

    [Fact]
    public void PlayingALevelDrawsItAndFollowsTheDrag()
    {
        Start.Boot();
        SkipTutorials();
        var shown = Play(1, 5);
        Assert.Contains("packName: \"Ocean\"", shown);
        Assert.Contains("levelNumber: \"6\"", shown);
        Assert.Contains("music: 2_playscene_bgm", shown);
        Assert.Contains("*0 ", shown);
        var solution = Start.Data.packageTables[1].levels[5].solution;
        // Dragging onto a cell that is not a path start draws nothing. Dragging onto the second
        // path's start shows a guide.
        Assert.Equal(0, OnPath(Start.Run("drag " + solution[0][1], "show")));
        Assert.Contains("txt: \"Start here!\"", Start.Run("drag " + solution[1][0], "show"));
        Assert.Equal(3, OnPath(Start.Run("drag " + string.Join(" ", solution[0].Take(3)), "show")));
        // Dragging back onto an earlier cell shortens the path from 3 cells to 2.
        Assert.Equal(2, OnPath(Start.Run("drag " + solution[0][1], "show")));
        Assert.Equal(0, OnPath(Start.Run("click resetBtn", "show")));
    }

    [Fact]
    public void MoveRulesRefuseStartAfterStartWrongStarColourAndFullBoardOffAStart()
    {
        Start.Boot();
        SkipTutorials();
        PlayDrawn(new[] { new byte[] { 1, 0 }, new byte[] { 2, 3 } });
        // Cell 3 is not a start, so nothing is drawn. In "1 2", cell 2 is the start of the other
        // path, so only cell 1 stays.
        Assert.Equal(0, OnPath(Start.Run("drag 3", "show")));
        Assert.Equal(1, OnPath(Start.Run("drag 1 2", "show")));
        PlayDrawn(new[] { new byte[] { 8, 0, 1, 2, 3, 4, 5, 6, 7 } });
        // 8 and 7 differ by 1 but lie in different rows (8/8 is 1, 7/8 is 0), so the step is
        // refused.
        Assert.Equal(1, OnPath(Start.Run("drag 8 7", "show")));
        PlayDrawn(new[] { new byte[] { 0, 1, 2 }, new byte[] { 10, 9, 8 } },
            new Dictionary<string, object> { { "blockIdx", 9 }, { "colorIdx", 0 }, { "type", "star" } });
        // The star on cell 9 is colour 0, but the drag reaches it on colour 1's path, so the drag
        // stops after four cells.
        var shown = Start.Run("drag 0 1 2 10 9", "show");
        Assert.Equal(4, OnPath(shown));
        Assert.Contains("guideTxt: \"Step on a star", shown);
        PlayDrawn(new[] { new byte[] { 0, 1 }, new byte[] { 9, 10, 2 } });
        // All five cells are visited, yet only four are drawn and no clear popup opens.
        shown = Start.Run("drag 0 1 2 10 9", "show");
        Assert.Equal(4, OnPath(shown));
        Assert.Contains("guideTxt2: \"Not connected yet", shown);
        Assert.Null(Scene.PopupName);
    }

    [Fact]
    public void ClearingSavesTheRecordGrantsRewardsAndGoesToTheNextLevel()
    {
        Start.Boot();
        SkipTutorials();
        Play(0, 9);
        var shown = Solve(0, 9);
        // The first clear gives 10 points and 20 coins.
        Assert.Contains("popup: ClearPopup {point: 10, coin: 20, levelIdx: 9}", shown);
        Assert.Contains("point: \"10\"", shown);
        Assert.Contains("coin: \"20\"", shown);
        // A new Level built with only the key reads back the saved record.
        Assert.True(new Data.Level { key = "packageTables.Forest.levels.9" }.record.isClear);
        // The last played level moves on to the next index.
        Assert.Equal(new Vector2(0, 10), PlayDataHandler.Instance.LoadLastPlayedLevel());
        Assert.True(PlayerPrefs.GetInt("Red_painted", 0) + PlayerPrefs.GetInt("Blue_painted", 0) + PlayerPrefs.GetInt("Green_painted", 0)
            + PlayerPrefs.GetInt("Yellow_painted", 0) + PlayerPrefs.GetInt("Orange_painted", 0) + PlayerPrefs.GetInt("Purple_painted", 0) > 0);
        Assert.Equal(0, OnPath(Start.Run("popup replay", "show")));
        // Clearing the same level again gives 0 points and 0 coins.
        Assert.Contains("popup: ClearPopup {point: 0, coin: 0, levelIdx: 9}", Solve(0, 9));
        // Next opens index 10, which is shown as number 11.
        Assert.Contains("levelNumber: \"11\"", Start.Run("popup next", "wait 1", "show"));
        Play(0, 44);
        Solve(0, 44);
        Start.Run("popup next");
        // Next after the last level of a package goes to the package scene.
        Assert.Equal("PackageScene", Scene.Current);
        Assert.Contains("levelNumber: \"45\"", Start.Run("back", "click play", "wait 1", "show"));
        Assert.Equal(0f, Scene.Get("PuzzlePlayScene").GetComponentsInChildren<Transform>(false).First(x => x.name == "BoardRoot").localPosition.x);
        // Clears all 6 × 45 = 270 levels. The last level arrived at becomes pack 5, index 44.
        for (int i = 0; i < 6 * 45; i++)
        {
            Start.Clear(i / 45, i % 45);
        }
        Assert.Equal(new Vector2(5, 44), PlayDataHandler.Instance.LoadLastArrivedPackAndLevelIdx());
    }

    [Fact]
    public void ClearPopupResultsOpenTheirScenes()
    {
        Start.Boot();
        SkipTutorials();
        foreach (var result in new[] { "level", "special", "package" })
        {
            Play(0, 2);
            Solve(0, 2);
            // The popup command picks the result. Special and package results first show their own
            // popup, and after ok a package result goes to the package scene while the others go
            // to the level scene.
            Start.Run("popup " + result);
            if (result != "level")
            {
                Assert.Equal(result == "special" ? "SpLevelUnlockPopup" : "PackageClearPopup", Scene.PopupName);
                Start.Run("popup ok");
            }
            Assert.Equal(result == "package" ? "PackageScene" : "LevelScene", Scene.Current);
        }
    }

    [Fact]
    public void RatePopupShowsOnceADayAfterLevelTwenty()
    {
        Start.Boot();
        SkipTutorials();
        // Index 19 is level 20. The rate popup appears after next, but not a second time on the
        // same day.
        Play(0, 19);
        Solve(0, 19);
        Start.Run("popup next");
        Assert.Equal("RatePopup", Scene.PopupName);
        Assert.Contains("levelNumber: \"21\"", Start.Run("popup later", "wait 1", "show"));
        Play(0, 19);
        Solve(0, 19);
        Start.Run("popup next");
        Assert.Null(Scene.PopupName);
    }

    [Fact]
    public void ClearOnAThreeColourLevelSetsItsQuest()
    {
        Start.Boot();
        SkipTutorials();
        // Range(9, 36) covers indices 9 to 44, and the first three-colour level among them is
        // chosen.
        var level = Enumerable.Range(9, 36).First(i => Start.Data.packageTables[0].levels[i].solution.Length == 3);
        Play(0, level);
        Solve(0, level);
        Start.Run("popup level", "wait 5");
        Assert.True(CCQuest.IsClear("ClearUsing3Colors"));
        Assert.False(CCQuest.IsClear("ClearUsingHint"));
    }

    [Fact]
    public void HintNeedsFortyFiveCoinsAndDrawsTheSolution()
    {
        Start.Boot();
        Play(0, 0);
        // On level 0, with tutorials not yet played, the hint button opens no popup.
        Start.Run("wait 2", "click hintBtn");
        Assert.Null(Scene.PopupName);
        SkipTutorials();
        Play(0, 3);
        Start.Run("click hintBtn");
        // With no coins, hint opens the store popup instead.
        Assert.Equal("StorePopup", Scene.PopupName);
        Assert.Equal(0, Player.Coin);
        Start.Run("popup x");
        Player.AddCoin(50);
        // With 50 coins the hint costs 45, leaving 5. It marks every cell of the first path except
        // its start with 'h'.
        var shown = Start.Run("click hintBtn", "wait 3", "show");
        Assert.Equal(Start.Data.packageTables[0].levels[3].solution[0].Length - 1, shown.Substring(shown.IndexOf("board:")).Count(c => c == 'h'));
        Assert.Equal(5, Player.Coin);
        Assert.Contains("coin: \"5\"", shown);
        Assert.Equal(1, PlayerPrefs.GetInt("DidUseHint", -1));
        Solve(0, 3);
        Start.Run("popup level", "wait 5");
        Assert.True(CCQuest.IsClear("UseHintFirst"));
    }

    [Fact]
    public void PauseResumesOrQuitsToTheLevelScene()
    {
        Start.Boot();
        SkipTutorials();
        Play(0, 3);
        Start.Run("wait 3", "click pauseBtn", "popup resume");
        Assert.Equal("PuzzlePlayScene", Scene.Current);
        Start.Run("click pauseBtn", "popup quit");
        Assert.Equal("LevelScene", Scene.Current);
    }

    [Fact]
    public void CoinsDependOnTheDataSetAndAreGivenOnlyOnce()
    {
        Start.Boot();
        Play(0, 4);
        var level = PlayManager.level;
        // Index 4 gives 0 coins in set A and 10 in set B. The DataSet pref is read when
        // GetClearInfo runs, so no reboot is needed.
        Assert.Equal(0, PlayManagerService.Instance.GetClearInfo(level)["coin"]);
        PlayerPrefs.SetString("DataSet", "B");
        Assert.Equal(10, PlayManagerService.Instance.GetClearInfo(level)["coin"]);
        level["levelIdx"] = 42;
        // Index 42, a special level, gives 30 coins. Once it is cleared its point reward drops to
        // 0.
        Assert.Equal(30, PlayManagerService.Instance.GetClearInfo(level)["coin"]);
        Start.Clear(0, 42);
        Assert.Equal(0, PlayManagerService.Instance.GetClearInfo(level)["point"]);
    }

    [Fact]
    public void FirstLevelTutorialHoldsInputUntilTheZoomEndsAndIsRemembered()
    {
        Start.Boot();
        var shown = Start.Run("click play", "show");
        Assert.Contains("text0: \"This is the start block.\"", shown);
        // Dragging before the tutorial's zoom ends draws nothing.
        Assert.Equal(0, OnPath(Start.Run("drag 41 40", "show")));
        Start.Run("wait 2");
        Solve(0, 0);
        Assert.Equal("ClearPopup", Scene.PopupName);
        Assert.Equal(1, PlayerPrefs.GetInt("tuto1played", 0));
        // LevelButton 1 reopens index 0. With tuto1played saved, the tutorial text no longer
        // appears.
        Start.Run("popup level", "click LevelButton 1");
        Assert.DoesNotContain("text0", Start.Run("show"));
    }

    [Fact]
    public void DataSetBPlaysTheFingerTutorialOnLevelFour()
    {
        Start.Boot();
        PlayerPrefs.SetString("DataSet", "B");
        // The reboot makes set B the active set from the start.
        Start.Boot(keepPrefs: true);
        var shown = Play(0, 3) + Start.Run("wait 1", "show");
        Assert.Contains("text1: \"Follow the finger!\"", shown);
        // The finger tutorial marks the board with 'h' cells.
        Assert.Contains("h", shown.Substring(shown.IndexOf("board:")));
        Solve(0, 3);
        Assert.Equal(1, PlayerPrefs.GetInt("tuto4played", 0));
        Start.Run("popup level");
        // Setting tuto3played and waiting clears the ClearTuto quest.
        PlayerPrefs.SetInt("tuto3played", 1);
        Start.Run("wait 1");
        Assert.True(CCQuest.IsClear("ClearTuto"));
    }
}
