/*
 * Drives the level editor end to end through Start's text commands: key, click, drag, set, wait
 * and show. Each test boots again and opens the editor, and the assertions search the text that
 * "show" returns, as well as Scene state. Boot with keepPrefs: true restarts without clearing
 * prefs, so saved packages and colour sets can be checked at the next start. The pattern
 * Split(token).Length - 1 counts how often a token occurs in the board text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class EditorTests
{
    static string OpenEditor()
    {
        Start.Boot();
        // Enables and opens the level editor, then returns the first dump for the assertions.
        return Start.Run("enable leveleditor", "click leveleditor", "show");
    }

    static string Board(string shown)
    {
        // Returns the text from the first "board:" to the end, or an empty string if it is absent,
        // so token counts ignore the rest of the dump.
        return shown.Contains("board:") ? shown.Substring(shown.IndexOf("board:")) : "";
    }

    [Fact]
    public void OpeningShowsPackageZeroLevelZero()
    {
        var shown = OpenEditor();
        Assert.Equal("LevelEditorScene", Scene.Current);
        Assert.Contains("packName: \"Forest\"", shown);
        // The level number is shown one-based: index 0 appears as "1".
        Assert.Contains("levelIdx: \"1\"", shown);
        Assert.Contains("color1 colour 247.116.115.255", shown);
        Assert.Contains("total: \"5\"", shown);
        Assert.Equal(4, Board(shown).Split("o0").Length - 1);
    }

    [Fact]
    public void DrawingFollowsTheColourRulesAndCounts()
    {
        OpenEditor();
        // The result of Run is passed straight to Board, so only board tokens are counted.
        Assert.Equal(1, Board(Start.Run("key 2", "drag 20 21", "show")).Split("S").Length - 1);
        Assert.Contains("count1: \"1\"", Start.Run("key 1", "drag 6 7 8", "show"));
        var shown = Start.Run("key 1", "drag 5 6 7", "key 2", "drag 6", "key 3", "drag 15 14", "key 2", "drag 30 31", "show");
        Assert.DoesNotContain("o1", Board(shown));
        shown = Start.Run("drag 15 14 13", "show");
        Assert.Contains("total: \"6\"", shown);
        Assert.Contains("count2: \"3\"", shown);
        Assert.Contains("S1", Board(shown));
        shown = Start.Run("key 1", "drag 4 3", "show");
        Assert.DoesNotContain("S1", Board(shown));
        Assert.Contains("count2: \"\"", shown);
        Assert.Equal(2, Board(shown).Split("0 ").Length - 1);
        // After key R no S0 remains and the total reads 0. Clicking color1 lets drawing resume,
        // and btnRemoveAll clears the board again.
        shown = Start.Run("key R", "show");
        Assert.DoesNotContain("S0", Board(shown));
        Assert.Contains("total: \"0\"", shown);
        Assert.Contains("S0", Board(Start.Run("click color1", "drag 9 10", "show")));
        Assert.DoesNotContain("S0", Board(Start.Run("click btnRemoveAll", "show")));
    }

    [Fact]
    public void StarsGoOnCellsOfTheSelectedColourOnly()
    {
        OpenEditor();
        Start.Run("key 1", "drag 5 6 7", "key 2", "drag 15 14 13", "key 1", "key A");
        // Three star drags leave a single "*" on the board (a Split length of 2 means one
        // occurrence) and one entry in starBlocks.
        var board = Board(Start.Run("drag 5", "drag 14", "drag 6", "show"));
        Assert.Equal(2, board.Split("*").Length);
        Assert.Contains("*0", board);
        Assert.Single(EditorDrawLogic.Instance.starBlocks);
    }

    [Fact]
    public void NavigatingKeepsTheDrawingAndReloadRestoresTheData()
    {
        OpenEditor();
        // Clicking arrowL on the first level keeps the index at level 1.
        Assert.Contains("levelIdx: \"1\"", Start.Run("click arrowL", "show"));
        Start.Run("key 1", "drag 5 6 7");
        Assert.Contains("levelIdx: \"2\"", Start.Run("key W", "show"));
        var shown = Start.Run("click arrowL", "show");
        Assert.Contains("levelIdx: \"1\"", shown);
        // Coming back to level 1 shows that the stroke drawn before moving was kept.
        Assert.Contains("S0  o0  o0", Board(shown));
        shown = Start.Run("key W", "key Q", "click btnLoadLevel", "show");
        // After btnLoadLevel the board again has the four o0 tokens of the freshly opened level.
        Assert.Equal(4, Board(shown).Split("o0").Length - 1);
        Assert.Contains("message: \"package\nLoaded\"", Start.Run("click btnLoadPack", "show"));
    }

    [Fact]
    public void AShownLevelKeepsItsPathAndStarsThroughNavigationAndSaving()
    {
        OpenEditor();
        // Captures the stored level before any editing, so its solution and stars can be compared
        // after the save and the reboot.
        var level = Start.Data.packageTables[0].levels[40];
        var shown = Start.Run("set EditorControlCenter.levelIdx 40", "key W", "key Q", "show");
        // The total shown equals the sum of the solution row lengths.
        Assert.Contains("total: \"" + level.solution.Sum(x => x.Length) + "\"", shown);
        Assert.Contains("*0", Board(shown));
        // Trace: index 40, W gives 41, Q gives 40; after the save, W gives 41, which is shown
        // one-based as "42".
        Assert.Contains("levelIdx: \"42\"", Start.Run("click btnSavePack", "key W", "show"));
        Start.Boot(keepPrefs: true);
        Assert.Equal(6, Start.Data.packageTables.Length);
        Assert.Equal(level.solution, Start.Data.packageTables[0].levels[40].solution);
        Assert.Equal(level.special[0].blockIdx, Start.Data.packageTables[0].levels[40].special[0].blockIdx);
    }

    [Fact]
    public void PlayOpensTheDrawnLevelWhichDoesNotClear()
    {
        OpenEditor();
        Start.Run("key 1", "drag 5 6 7", "key 2", "drag 15 14 13", "key P", "wait 1");
        Assert.Equal("PuzzlePlayScene", Scene.Current);
        var shown = Start.Run("drag 5 6 7 15 14 13", "wait 2", "show");
        // The drawn level is traced and six "#" appear, yet no popup opens. Afterwards a stored
        // level is opened from the level buttons, and tracing it raises ClearPopup.
        Assert.Equal(6, shown.Count(c => c == '#'));
        Assert.Null(Scene.PopupName);
        Start.Run("click pauseBtn", "popup quit", "click LevelButton 1", "wait 2", "drag 41 40 32 33 34", "wait 3");
        Assert.Equal("ClearPopup", Scene.PopupName);
    }

    [Fact]
    public void SavingANewPackageNeedsFortyFiveLevelsAndMakesItPlayable()
    {
        OpenEditor();
        Start.Run("click btnNewPack", "set EditorControlCenter.packName Moon", "key 1", "drag 0 1 2", "key 2", "drag 10 9 8");
        // With only one level the save is refused with "Invalid levelNumber" and no package file
        // is written.
        Assert.Contains("message: \"Invalid\nlevelNumber\"", Start.Run("click btnSavePack", "show"));
        Assert.False(File.Exists("Assets/Data/text/Moon_package.txt"));
        // The loop runs for i = 1 to 44, so together with the first level that makes 45 levels,
        // indices 0 to 44.
        for (int i = 1; i < 45; i++)
        {
            Start.Run("key W", "key 1", "drag 0 1 2", "key 2", "drag 10 9 8");
        }
        Assert.Contains("message: \"package\nSaved\"", Start.Run("click btnSavePack", "show"));
        Start.Boot(keepPrefs: true);
        // The new package comes after the six existing ones, at index 6, and its level keys follow
        // "packageTables.<name>.levels.<index>".
        Assert.Equal("Moon", Start.Data.packageTables[6].name);
        Assert.Equal("packageTables.Moon.levels.44", Start.Data.packageTables[6].levels[44].key);
        // Vector2(6, 44) opens package 6, level 44, directly; tracing both drawn strokes clears
        // it.
        Scene.ChangeTo("PuzzlePlayScene", new Vector2(6, 44));
        Start.Run("wait 1", "drag 0 1 2 10 9 8", "wait 2");
        Assert.Equal("ClearPopup", Scene.PopupName);
    }

    [Fact]
    public void InspectorChangesPackageLevelAndColours()
    {
        OpenEditor();
        Assert.Contains("o1  S1  o0", Board(Start.Run("key 1", "drag 5 6 7", "key W", "set EditorControlCenter.levelIdx 5", "show")));
        Assert.Contains("S0  o0  o0", Board(Start.Run("set EditorControlCenter.levelIdx 0", "show")));
        Assert.Contains("packName: \"Ocean\"", Start.Run("set EditorControlCenter.packName Ocean", "show"));
        // Setting levelIdx to 5 shows "6", because the display is one-based.
        Assert.Contains("levelIdx: \"6\"", Start.Run("set EditorControlCenter.levelIdx 5", "show"));
        Assert.Contains("color1 colour 250.201.82.255", Start.Run("set EditorControlCenter.colorSetIdx 2", "show"));
        // Editing a colour shows btnSaveColor, and changing the level hides it again.
        Assert.Contains("btnSaveColor", Start.Run("set EditorControlCenter.colors[0] 1.2.3", "show"));
        Assert.DoesNotContain("btnSaveColor", Start.Run("set EditorControlCenter.levelIdx 5", "show"));
        Assert.Contains("btnSaveColor", Start.Run("set EditorControlCenter.colors[0] 109.59.189", "set EditorControlCenter.colors[1] 247.145.59", "show"));
    }

    [Fact]
    public void SavedColourSetIsUsableAtTheNextStart()
    {
        OpenEditor();
        var shown = Start.Run("set EditorControlCenter.colors[0] 1.2.3", "click btnSaveColor", "show");
        Assert.Contains("message: \"New colorSet\nSaved\"", shown);
        Start.Boot(keepPrefs: true);
        // After the save there are five colour sets, and colorSetIdx 4 selects the one just saved.
        Assert.Equal(5, Start.Data.colorset.Length);
        Start.Run("enable leveleditor", "click leveleditor");
        Assert.Contains("color1 colour 1.2.3.255", Start.Run("set EditorControlCenter.colorSetIdx 4", "show"));
    }

    [Fact]
    public void DataHandlerLoadTypesParserAndTrimming()
    {
        OpenEditor();
        var data = EditorDataHandler.Instance;
        var edited = new Dictionary<string, object> { { "levelIdx", 0 }, { "solution", new byte[][] { new byte[] { 9 } } }, { "colorSetIdx", (byte)0 } };
        data.SaveLevel(edited);
        // EDITING_FIRST and EDITING_ONLY return the edited array itself. ROOT_FIRST returns the
        // stored level, whose first row has five entries. NEW returns only null rows.
        Assert.Same(edited["solution"], data.GetLevel(0, 0, LOAD_TYPE.EDITING_FIRST)["solution"]);
        Assert.Same(edited["solution"], data.GetLevel(0, 0, LOAD_TYPE.EDITING_ONLY)["solution"]);
        Assert.Equal(5, ((byte[][])data.GetLevel(0, 0, LOAD_TYPE.ROOT_FIRST)["solution"])[0].Length);
        Assert.All((byte[][])data.GetLevel(0, 0, LOAD_TYPE.NEW)["solution"], Assert.Null);
        Assert.Equal(6, data.GetLevel(9, 3, LOAD_TYPE.ROOT_ONLY)["packIdx"]);
        Assert.Equal(new Color32(26, 162, 211, 255), data.GetColorSet(1)[0]);
        // CopySolution keeps the rows before the first null, so [1,2], null, [3] becomes just
        // [1,2].
        var trimmed = data.CopySolution(new[] { new byte[] { 1, 2 }, null, new byte[] { 3 } });
        Assert.Single(trimmed);
        Assert.Equal(new byte[] { 1, 2 }, trimmed[0]);
    }
}
