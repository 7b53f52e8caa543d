/*
 * These UI tests drive the game with text commands through Start.Run and search the dump that
 * "show" returns. They also read Scene.Current and Scene.PopupName. Records are set with
 * Start.Clear before a scene opens, and a scene already on screen is left and reopened so it is
 * rebuilt from the new records.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void MainSceneOpensPlayPopupsAndFlipsTheDataSet()
    {
        Start.Boot();
        var main = Start.Run("show");
        Assert.Contains("dataSetTxt: \"A\"", main);
        Assert.Contains("point: \"0\"", main);
        Assert.DoesNotContain("ABTest", main);
        // Booting stores a visited flag whose key starts with today's date in yyyy/MM/dd form. The
        // test builds the same key.
        Assert.Equal(1, PlayerPrefs.GetInt(System.DateTime.Now.ToString("yyyy/MM/dd") + "_visited", -1));
        Start.Run("click Settings");
        Assert.Equal("SettingPopup", Scene.PopupName);
        // The ABTest button is absent from the main scene until enabled. Clicking it flips the
        // data set from A to B.
        Start.Run("popup x", "enable ABTest", "click ABTest");
        Assert.Contains("dataSetTxt: \"B\"", Start.Run("show"));
        // Rebooting with keepPrefs keeps the same working directory and prefs file, so B survives
        // the restart.
        Start.Boot(keepPrefs: true);
        Assert.Contains("dataSetTxt: \"B\"", Start.Run("show"));
        Start.Run("click play");
        Assert.Equal("PuzzlePlayScene", Scene.Current);
        // Walks back from the play scene. The last back opens NoticePopup, and answering no sets
        // Application.quitting.
        Start.Run("back", "popup quit", "click back", "click back", "back");
        Assert.Equal("NoticePopup", Scene.PopupName);
        Start.Run("popup no");
        Assert.True(Application.quitting);
    }

    [Fact]
    public void PackageSceneShowsProgressLocksAndOpensOpenPackages()
    {
        Start.Boot();
        var shown = Start.Run("click packages", "show");
        Assert.Contains("PackageButton x7", shown);
        Assert.Contains("packageName: \"Coming Soon\"", shown);
        // On a fresh start, six lines carry a lock.
        Assert.Equal(6, shown.Split('\n').Count(l => l.Contains("packageLock")));
        // Buttons are numbered from 1, so button 2 is the Ocean package, which is still locked;
        // the scene does not change. Button 1 opens Forest.
        Start.Run("click PackageButton 2");
        Assert.Equal("PackageScene", Scene.Current);
        Assert.Contains("packageName: \"Forest\"", Start.Run("click PackageButton 1", "show"));
        Assert.Equal("LevelScene", Scene.Current);
        Start.Run("click back", "click back");
        Assert.Equal("MainScene", Scene.Current);
    }

    [Fact]
    public void PackageLockAndProgressFollowTheRecords()
    {
        Start.Boot();
        Start.Clear(0, 0);
        Start.Clear(0, 1);
        Start.Clear(0, 3);
        var shown = Start.Run("click packages", "show");
        // Three records are set, yet the expected progress is 2/45, so progress is not simply a
        // count of cleared records.
        Assert.Contains("progressText: \"2/45\"", shown);
        Assert.DoesNotContain("clearMark", shown);
        for (int i = 0; i < 45; i++)
        {
            Start.Clear(0, i);
        }
        // Leaving and reopening rebuilds the scene from the records just saved.
        shown = Start.Run("click back", "click packages", "show");
        Assert.Contains("progressText: \"45/45\"", shown);
        Assert.Single(shown.Split('\n'), l => l.Contains("clearMark"));
        // With all 45 cleared, one lock goes, and button 2 then opens the level scene.
        Assert.Equal(5, shown.Split('\n').Count(l => l.Contains("packageLock")));
        Start.Run("click PackageButton 2");
        Assert.Equal("LevelScene", Scene.Current);
    }

    [Fact]
    public void LevelSceneShowsStatusAndOpensPlayableLevels()
    {
        Start.Boot();
        // Before any clear, the first button has the colour that moves to the second button once
        // level 0 is cleared.
        Assert.Equal("  backgroundImage colour 250.201.82.255", Start.Run("click levels", "show").Split('\n').First(l => l.Contains("backgroundImage")));
        Start.Run("click back", "click back");
        Start.Clear(0, 0);
        var shown = Start.Run("click levels", "show").Split('\n');
        // Only 40 buttons appear until level index 39 is cleared. After that there are 45.
        Assert.Contains("buttons: back, LevelButton x40", shown);
        Assert.Equal(4, shown.Count(l => l.Contains("coinIcon")));
        var backgrounds = shown.Where(l => l.Contains("backgroundImage")).Take(3).ToArray();
        Assert.Equal(new[] { "  backgroundImage colour 59.196.105.255", "  backgroundImage colour 250.201.82.255", "  backgroundImage colour 153.153.153.255" }, backgrounds);
        // LevelButton 5 is not yet open, so the scene stays. Button 2 opens the level shown as
        // number 2.
        Start.Run("click LevelButton 5");
        Assert.Equal("LevelScene", Scene.Current);
        Start.Run("click LevelButton 2");
        Assert.Equal("PuzzlePlayScene", Scene.Current);
        Assert.Contains("levelNumber: \"2\"", Start.Run("show"));
    }

    [Fact]
    public void SpecialLevelsAppearOnceLevelFortyIsCleared()
    {
        Start.Boot();
        Start.Clear(0, 39);
        var shown = Start.Run("click levels", "show").Split('\n');
        Assert.Contains("buttons: back, LevelButton x45", shown);
        // The five special levels add five coin icons to the three seen before.
        Assert.Equal(3 + 5, shown.Count(l => l.Contains("coinIcon")));
    }

    [Fact]
    public void QuestTriggerClearsItsQuestOnceAndShowsIt()
    {
        Start.Boot();
        var quests = Start.Run("click Achieve", "show");
        // None of the 30 quests are done, and a hidden quest shows "?" as its content.
        Assert.Contains("achieveTxt: \"0/30\"", quests);
        Assert.Contains("content: \"?\"", quests);
        quests = Start.Run("wait 1", "show");
        Assert.Contains("overlay: QuestOverlay TapQuest", quests);
        Assert.Contains("questName: \"Curious\"", quests);
        Assert.Contains("achieveTxt: \"1/30\"", quests);
        Assert.Contains("{\"isClear\":true}", PlayerPrefs.GetString("quests.TapQuest", ""));
        Assert.Contains("questNotice", Start.Run("wait 2", "click back", "show"));
        // Reopening does not show the overlay again, because a cleared quest is not cleared twice.
        Assert.DoesNotContain("overlay", Start.Run("click Achieve", "wait 2", "show"));
        // SetTrigger takes a brief. After the wait its content is revealed, bringing the cleared
        // count to 2.
        CCQuest.SetTrigger("IgnoreHint");
        Assert.Contains("content: \"Clear a level off the hint's path\"", Start.Run("wait 1", "show"));
        Assert.Equal(2, CCQuest.ClearedNum());
    }
}
