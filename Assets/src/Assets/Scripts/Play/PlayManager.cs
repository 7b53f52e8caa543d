/*
 * Static hub for one puzzle session. It holds the scene components filled in by
 * PuzzlePlaySceneHandler.AssignInstances, plus the loaded level dictionary and chosen colors, so
 * those references must be set before any method here runs. Level moves go through PlayLevel or
 * PlayReceivedLevel, which draw the board and restart PlayLogic. ClearLevel gathers rewards, saves
 * progress and fires quest triggers. OnClickHint reveals solution colors one at a time for 45
 * coins each.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public static class PlayManager
{
    public static BoardDrawer boardDrawer;
    public static PlayLogic logic;
    public static PlaySceneInputHandler inputHandler;
    public static PuzzlePlaySceneHandler playScene;
    public static PlayDataHandler dataHandler;
    public static PlayManagerService service;
    public static PlaySceneUIHandler uiHandler;

    public static Dictionary<string, object> level;

    public static Color32[] colorSet;
    /// <summary>
    /// Blocks the player connected, in order; IgnoreHint compares them with the solution and
    /// SavePaintedColor counts their colors.
    /// </summary>
    public static List<BlockProperty> userTrackLog = new List<BlockProperty>();
    public static int BlockIdxOnMouse = -1;
    public static bool MouseIsOnBlock = false;
    public static bool clickedIsStartBlock = false;
    public static bool clickedIsStar = false;
    /// <summary>
    /// Maps each palette color to a name used in PlayerPrefs keys. Every color in colorSet must
    /// match one of these six exactly, or SavePaintedColor throws.
    /// </summary>
    static Dictionary<Color32, string> colorName = new Dictionary<Color32, string>
    {
        { new Color32(247, 116, 115, 255), "Red"},
        { new Color32(250, 201, 82, 255), "Yellow"},
        { new Color32(58, 197, 104, 255), "Green"},
        { new Color32(26, 162, 211, 255), "Blue"},
        { new Color32(247, 145, 59, 255), "Orange"},
        { new Color32(109, 59, 189, 255), "Purple"}
    };

    // For calculate hint / hintless BI value
    // hintColorIdx means how many colors hinted
    public static int hintColorIdx = 0;

    // for blocking bug while reset btn and hint button clicked at the same time
    static bool didntReset = true;

    #region Move to level --------------------------------------------------
    public static void PlayRelativeLevel(int addedPackIdx, int addedLevelIdx)
    {
        int packIdx = (int)level["packIdx"] + addedPackIdx;
        int levelIdx = (int)level["levelIdx"] + addedLevelIdx;

        // Moving back from level 0 stops here; there is no step into the previous pack.
        if (packIdx < 0 || levelIdx < 0) return;

        // for temporary update plan.
        if (packIdx > dataHandler.GetPackCount() - 1)
        {
            return;
        }
        // Level 45 is one past the end of a pack. For example, pack 0 level 44 plus one becomes
        // pack 1 level 0 whenever pack 0 is not the last pack.
        if (levelIdx == 45 && packIdx < dataHandler.GetPackCount() - 1)
        {
            packIdx++;
            levelIdx = 0;
        }

        PlayLevel(packIdx, levelIdx);
    }

    public static void PlayLastPlayedLevel()
    {
        Vector2 lastPlayedPackLevelIdx = dataHandler.LoadLastPlayedLevel();
        PlayLevel((int)lastPlayedPackLevelIdx.x, (int)lastPlayedPackLevelIdx.y);
    }

    public static void PlayNextLevel()
    {
        PlayRelativeLevel(0, 1);
    }

    public static void PlayPrevLevel()
    {
        PlayRelativeLevel(0, -1);
    }

    public static void PlayLevel(int packIdx, int levelIdx)
    {
        inputHandler.EnableButton();
        level = dataHandler.LoadLevel(packIdx, levelIdx);
        PlayReceivedLevel(level);
        // The tutorial check runs after the new level's board has been drawn.
        service.ChkAndPlayTutorial(packIdx, levelIdx);
    }

    public static void PlayReceivedLevel(Dictionary<string, object> level)
    {
        PlayManager.level = level;
        hintColorIdx = 0;
        uiHandler.SetPackName(level["packName"].ToString());
        uiHandler.SetLevelNumber((int)level["levelIdx"] + 1);

		// Tutorial levels (pack 0 level 8 for group "A", level 3 for group "B") use a fixed red
		// and yellow set until their tutorial flag has been stored; GetInt returns -1 only for a
		// key that was never set.
		if (PlayerPrefs.GetString("DataSet", "A").Equals("A") && PlayerPrefs.GetInt("tuto2played", -1) == -1
			&& (int)level["levelIdx"] == 8 && (int)level["packIdx"] == 0)
			colorSet = new Color32[] { new Color32(247, 116, 115, 255), new Color32(250, 201, 82, 255) };
		
		else if (PlayerPrefs.GetString("DataSet", "A").Equals("B") && PlayerPrefs.GetInt("tuto4played", -1) == -1
			&& (int)level["levelIdx"] == 3 && (int)level["packIdx"] == 0)
			colorSet = new Color32[] { new Color32(247, 116, 115, 255), new Color32(250, 201, 82, 255) };
		
		else
			colorSet = dataHandler.GetRandomColorSet();

        boardDrawer.DrawBoard(level);
        logic.Reset();
        logic.StartLogic();
        didntReset = true;

		// Restores the music volume that ClearLevel lowers to 0.3. The track starts only if it is
		// not already playing, so moving between levels keeps it running.
		BMSoundHelper.VolumeBGM = 1f;

        if(!BMSoundHelper.IsPlaying("2_playscene_bgm")) {
            BMSoundHelper.PlayBGM("2_playscene_bgm", 0, true, true);
        }

        SendStartStageEvent();
    }

    public static void Replay()
    {
        if(!BMSoundHelper.IsPlaying("2_playscene_bgm")) {
            BMSoundHelper.PlayBGM("2_playscene_bgm", 0, true, true);
        }     

        inputHandler.EnableButton();
        boardDrawer.DrawBoard(level);
        logic.Reset();
        logic.StartLogic();
        // Replay keeps colorSet and hintColorIdx but clears didntReset, so the next hint click is
        // charged even if every color was already hinted.
        didntReset = false;
    }
    #endregion


    public static void ClearLevel()
    {
        if(BMSoundHelper.IsPlaying("2_playscene_bgm")) {
            BMSoundHelper.VolumeBGM = 0.3f;
        }
        
        inputHandler.DisableButton();
        logic.StopLogic();
        // GetClearInfo runs before SaveClearData, so its already-cleared check sees the state from
        // before this clear.
        playScene.ClearLevel(service.GetClearInfo(level));
        dataHandler.SaveClearData(level);

        SetQuestTriggerWhenCleared();
    }

    public static void SetQuestTriggerWhenCleared()
    {
        int levelIdx = (int)level["levelIdx"];
        int packIdx = (int)level["packIdx"];

        // Fires when the number of hinted colors equals the number of solution paths, that is,
        // when the whole solution was hinted.
        if (hintColorIdx == ((byte[][])level["solution"]).Length
                && CCQuest.IsClear("ClearUsingHint") == false)
            CCQuest.SetTrigger("ClearUsingHint");
        if (((byte[][])level["solution"]).Length == 3
            && CCQuest.IsClear("ClearUsing3Colors") == false)
            CCQuest.SetTrigger("ClearUsing3Colors");
        if (IgnoreHint()
            && CCQuest.IsClear("IgnoreHint") == false)
            CCQuest.SetTrigger("IgnoreHint");

        SavePaintedColor();
    }

    /// <summary>
    /// Flattens the solution paths into one sequence of block indices and compares it with
    /// userTrackLog position by position. Any difference, after at least one hint, counts as
    /// ignoring the hint. Example: solution {{1,2},{5}} gives 1,2,5, and a log of 1,2,6 returns
    /// true. The log must hold at least as many entries as the flattened solution.
    /// </summary>
    static bool IgnoreHint()
    {
        if (hintColorIdx == 0) return false;

        List<int> sol = ((byte[][])level["solution"])
                        .SelectMany(x => x)
                        .Select(x => (int)x)
                        .ToList();
        for (int i = 0; i < sol.Count; i++)
        {
            if (sol[i] != userTrackLog[i].index) return true;
        }
        return false;
    }

    static void SavePaintedColor()
    {
        foreach(BlockProperty track in userTrackLog)
        {
            // Each tracked block adds one to the "<Name>_painted" counter of its color, such as
            // "Red_painted".
            string col = colorName[colorSet[track.colorIdx]];
            PlayerPrefs.SetInt(string.Format("{0}_painted", col), PlayerPrefs.GetInt(string.Format("{0}_painted", col), 0) + 1);
        }
    }

    public static void GetPoint(int addedPoint)
    {
        Player.AddPoint(addedPoint);
        uiHandler.SetPoint(Player.Point);
    }

    public static void GetCoin(int addedCoin)
    {
        Player.AddCoin(addedCoin);
        uiHandler.SetCoin(Player.Coin);
    }

    static byte[][] Solution { get { return (byte[][])level["solution"]; } }

    public static void OnClickHint()
    {
        // tuto방지!
        if ((int)level["packIdx"] == 0 && (int)level["levelIdx"] == 0 && PlayerPrefs.GetInt("tuto1played", -1) != 1) return;

        // With fewer than 45 coins the store popup opens instead, and nothing is drawn or charged.
        if (Player.Coin < 45)
        {
            Scene.ShowPopup("StorePopup", null, null);
            return;
        }

        if(PlayerPrefs.GetInt("DidUseHint", -1) == -1)
        {
            string level_info = string.Format("{0}_{1}", level["packIdx"], level["levelIdx"]);
            DWATTHelper.logEvent("FIRST_USE_HINT", level_info, "1");

            PlayerPrefs.SetInt("DidUseHint", 1);
            PlayerPrefs.Save();
        }
        else
        {
            string level_info = string.Format("{0}_{1}", level["packIdx"], level["levelIdx"]);
            DWATTHelper.logEvent("USE_HINT", level_info, "1");
        }

        BMSoundHelper.Play("13_show_hint", false, 1f);
        // The current hint count is passed as the color index, so the first click asks for path 0.
        boardDrawer.DrawSolution(Solution, hintColorIdx);

        if (CCQuest.IsClear("UseHintFirst") == false)
            CCQuest.SetTrigger("UseHintFirst");

        // Once every path has been hinted and no Replay has happened since, further clicks redraw
        // for free. Otherwise 45 coins are taken and the count grows by one.
        if (hintColorIdx >= Solution.Length && didntReset) return;

        Player.UseCoin(45);
        uiHandler.SetCoin(Player.Coin);
        hintColorIdx++;

        didntReset = true;
    }

    public static void ShowSolution(int colorIdx)
    {
        boardDrawer.DrawSolution(Solution, colorIdx);
    }

    public static void RemoveSolution()
    {
        boardDrawer.RemoveSolution();
    }

	static void SendStartStageEvent() {
		string level_info = string.Format("{0}_{1}", level["packIdx"], level["levelIdx"]);
	    DWATTHelper.startStageEvent(level_info);
	}
}
