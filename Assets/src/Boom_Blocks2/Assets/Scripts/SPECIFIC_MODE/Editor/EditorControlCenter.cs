/*
 * Coordinates the level editor. It caches the other editor singletons on enable and turns button
 * clicks, hotkeys and inspector edits into level navigation, saving and play requests. Its public
 * fields mirror the level on screen. Every level change ends in GoSpecificLevel, which first
 * stores the board held by EditorDrawLogic into EditorDataHandler, then loads, draws and hands the
 * target level's solution back to EditorDrawLogic. Initialize must run after the singletons exist,
 * and OnValidate reacts only after GetReadyForValidate has taken its first snapshot.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EditorControlCenter : MonoBehaviour
{
    public static EditorControlCenter Instance;
    EditorBoardDrawer boardDrawer;
    EditorDataHandler dataHandler;
    EditorDrawLogic logic;
    EditorUIHandler uiHandler;
    LevelEditorSceneHandler editorScene;

    /// <summary>
    /// These fields can be edited in the inspector; OnValidate compares them with the *_prev
    /// snapshots to decide what to reload.
    /// </summary>
    public string packName;
    public int levelIdx;
    public int colorSetIdx;
    public Color32[] colors;
    /// <summary>
    /// Index of the pack in use, set by GoNewPackage and ApplyPackage; the btnLoadPack button
    /// reloads whichever pack it names.
    /// </summary>
    int packIdx;
    bool isStarSelected;

    void Awake()
    {
        // Only the first component to wake becomes Instance; any later copy keeps running but is
        // not reachable through it.
        if (Instance == null)
            Instance = GetComponent<EditorControlCenter>();
    }

    void OnEnable()
    {
        AssignInstances();
    }

    /// <summary>
    /// Each singleton must already have set its Instance, since these fields are read only here and
    /// cleared in OnDisable.
    /// </summary>
    void AssignInstances()
    {
        boardDrawer = EditorBoardDrawer.Instance;
        dataHandler = EditorDataHandler.Instance;
        logic = EditorDrawLogic.Instance;
        uiHandler = EditorUIHandler.Instance;
        editorScene = LevelEditorSceneHandler.Instance;
    }

    void OnDisable()
    {
        ClearInstances();
    }

    void ClearInstances()
    {
        boardDrawer = null;
        dataHandler = null;
        logic = null;
        uiHandler = null;
        editorScene = null;
    }

    public void Initialize()
    {
        // GetReadyForValidate comes last so that the field changes made while loading are not
        // taken for inspector edits.
        LoadPack(0);
        GoSpecificLevel(0, 0, LOAD_TYPE.ROOT_FIRST);
        GetReadyForValidate();
    }

    void OnClick(tk2dUIItem item)
    {
        // Buttons are told apart by GameObject name; an unmatched name does nothing.
        switch (item.gameObject.name)
        {
            case "arrowL":
                GoRelativeLevel(-1, LOAD_TYPE.EDITING_FIRST); break;
            case "arrowR":
                GoRelativeLevel(1, LOAD_TYPE.EDITING_FIRST); break;
            case "btnNewPack":
                GoNewPackage(); break;
            case "btnLoadPack":
                LoadPack(packIdx); break;
            case "btnLoadLevel":
                LoadCurrentLevel(); break;
            case "btnSavePack":
                SavePackage(); break;
            case "btnSaveColor":
                SaveColorSet(); break;
            case "btnPlayLevel":
                PlayLevel(); break;
            case "btnRemoveAll":
                boardDrawer.ClearBoard(); break;
        }
    }

    void GoCurrentLevel(LOAD_TYPE loadType)
    {
        GoRelativeLevel(0, loadType);
    }

    void GoRelativeLevel(int addedValue, LOAD_TYPE loadType)
    {
        var currentLevel = dataHandler.GetCurrentLevel(loadType);
        // Example: at level 0 an offset of -1 gives -1, so nothing is saved or loaded; at level 4
        // with +1 it moves to level 5 of the same pack.
        if ((int)currentLevel["levelIdx"] + addedValue < 0)
            return;
        GoSpecificLevel((int)currentLevel["packIdx"], (int)currentLevel["levelIdx"] + addedValue, loadType);
    }

    void GoSpecificLevel(int packIdx, int levelIdx, LOAD_TYPE loadType)
    {
        // Saving must come first, because ApplyLevelToPanel next overwrites packName, levelIdx and
        // colorSetIdx with the target's values.
        SaveCurrentLevel();
        var level = dataHandler.GetLevel(packIdx, levelIdx, loadType);
        ApplyLevelToPanel(level);
        // Keeping levelIdx_prev in step stops a later OnValidate from reading this navigation as
        // an inspector edit.
        levelIdx_prev = levelIdx;
        uiHandler.ApplyLevelToUi(level);
        boardDrawer.DrawEditorBoard(level);
        // Reset leaves six null pieces, and CopyTo fills the leading ones, so the level must have
        // at most six pieces; a shorter level keeps nulls after its last piece.
        logic.Reset();
        ((byte[][])level["solution"]).CopyTo(logic.Solution, 0); // 보이는 레벨을 이어서 편집
        if (level.ContainsKey("special"))
            logic.starBlocks = (List<Dictionary<string, object>>)level["special"];
    }

    void SaveCurrentLevel()
    {
        // The key is built from the current packName and levelIdx, and the solution is copied only
        // up to its first null piece; SaveLevel replaces the entry at levelIdx or appends.
        var level = new Dictionary<string, object>();
        level["key"] = "packageTables." + packName + ".levels." + levelIdx; // 기존 Packge의 Level이라면 key는 필수적임. 새 Package라면 그렇지 않음.
        level["levelIdx"] = levelIdx; // 편의성을 위해 levelIdx 저장
        level["packIdx"] = dataHandler.GetPackIdx(); // 편의성을 위해 packIdx 저장
        level["solution"] = dataHandler.CopySolution(logic.Solution);
        level["colorSetIdx"] = (byte)colorSetIdx;
        if (logic.IsSpecialLevel())
            level.Add("special", logic.starBlocks);
        dataHandler.SaveLevel(level);
    }

    void ApplyLevelToPanel(Dictionary<string, object> level)
    {
        // A pack index past the loaded tables (a generated pack) takes its name from the data
        // handler's pack info.
        packName = dataHandler.GetPackNameFromPacIdx((int)level["packIdx"]);
        levelIdx = (int)level["levelIdx"];
        // The value is unboxed as byte, so each level dictionary must hold colorSetIdx as a byte,
        // as SaveCurrentLevel and GetLevel store it.
        colorSetIdx = (byte)level["colorSetIdx"];
        GetColorAndApply(colorSetIdx);
    }

    void GetColorAndApply(int colorSetIdx)
    {
        Color32[] colorSet = dataHandler.GetColorSet(colorSetIdx);
        // Copying means inspector edits change only this array, which AreColorsChanged compares
        // with its snapshot.
        this.colors = new Color32[colorSet.Length];
        colorSet.CopyTo(this.colors, 0);
    }

    void GoNewPackage()
    {
        // The package list is empty now, so the save inside GoSpecificLevel appends the board
        // still on screen as the new pack's first entry before a blank level 0 is shown.
        dataHandler.GenerateNewPack();
        packIdx = dataHandler.GetPackIdx();
        GoSpecificLevel(packIdx, 0, LOAD_TYPE.NEW);
    }

    void LoadPack(int packIdx)
    {
        // The save inside GoSpecificLevel writes the on-screen board into this freshly loaded
        // list; when the pack has a root level 0, the ROOT_FIRST lookup reloads the pack and drops
        // that write.
        dataHandler.LoadPackage(packIdx);
        GoSpecificLevel(packIdx, 0, LOAD_TYPE.ROOT_FIRST);
        uiHandler.ShowMessage("package\nLoaded");
    }

    void LoadCurrentLevel()
    {
        // ROOT_ONLY fetches the level from root data, which reloads the whole pack list and
        // discards held edits; with no root level, a blank one is shown.
        GoCurrentLevel(LOAD_TYPE.ROOT_ONLY);
    }

    void SavePackage()
    {
        SaveCurrentLevel();
        dataHandler.SavePackage();
    }

    void OnClickColors(tk2dUIItem item)
    {
        var name = item.gameObject.name;
        // The last character of the name is read as a 1-based digit, so a name ending in '3'
        // selects color index 2.
        var idx = GetLastChar(name) - '0';
        SelectColor(idx - 1);
    }

    void SaveColorSet()
    {
        dataHandler.SaveColorSet(colors);
        uiHandler.ShowMessage("New colorSet\nSaved");
    }

    void PlayLevel()
    {
        SaveCurrentLevel();
        // Copying keeps the keys added for play out of the stored package.
        var level = new Dictionary<string, object>(dataHandler.GetCurrentLevel(LOAD_TYPE.EDITING_FIRST));
        level["packName"] = packName;
        level["isSpecialLevel"] = logic.IsSpecialLevel();
        level["specialBlocks"] = logic.starBlocks;
        editorScene.PlayLevel(level);
    }

    char GetLastChar(string str)
    {
        return str[str.Length - 1];
    }

    void Update()
    {
        // Shortcuts: Q and W step through levels, 1 to 6 pick color indexes 0 to 5, P plays, R
        // clears the board and A toggles star mode.
        if (Input.GetKeyDown(KeyCode.Q))
            GoRelativeLevel(-1, LOAD_TYPE.EDITING_FIRST);
        if (Input.GetKeyDown(KeyCode.W))
            GoRelativeLevel(1, LOAD_TYPE.EDITING_FIRST);
        if (Input.GetKeyDown(KeyCode.Alpha1))
            SelectColor(0);
        if (Input.GetKeyDown(KeyCode.Alpha2))
            SelectColor(1);
        if (Input.GetKeyDown(KeyCode.Alpha3))
            SelectColor(2);
        if (Input.GetKeyDown(KeyCode.Alpha4))
            SelectColor(3);
        if (Input.GetKeyDown(KeyCode.Alpha5))
            SelectColor(4);
        if (Input.GetKeyDown(KeyCode.Alpha6))
            SelectColor(5);
        if (Input.GetKeyDown(KeyCode.P))
            PlayLevel();
        if (Input.GetKeyDown(KeyCode.R))
            boardDrawer.ClearBoard();
        if (Input.GetKeyDown(KeyCode.A))
            SelectStar();
    }

    void SelectColor(int idx)
    {
        // The next drawn block will start a fresh piece instead of extending the old one.
        logic.selectOtherColor = true;
        logic.selectedColorIdx = idx;
        uiHandler.SelectColor(idx);
    }

    void SelectStar()
    {
        this.isStarSelected = !isStarSelected;
        logic.isStarSelected = isStarSelected;
        uiHandler.SelectStar(isStarSelected);
    }

    #region inspector changing event
    /// <summary>
    /// Kinds of change OnValidate can react to; only one is handled per call.
    /// </summary>
    enum CHANGABLE
    {
        PACKNAME_CHANGED, LEVELIDX_CHANGED, COLORSETIDX_CHANGED, COLORS_CHANGED, NONE
    }

    string packName_prev;
    int levelIdx_prev;
    int colorSetIdx_prev;
    Color32[] colors_prev;

    bool readyForValidate = false; // 에디터 실행할 때도 OnValidate가 호출되므로, 셋업을 다 할 때 까지는 방지해야함.

    /// <summary>
    /// Unity calls this after inspector edits. Re-snapshotting at the end means field changes made
    /// by the handler itself are not seen again.
    /// </summary>
    void OnValidate()
    {
        if (!readyForValidate)
            return;
        switch (WhatChanged())
        {
            case CHANGABLE.PACKNAME_CHANGED:
                ApplyPackage();
                break;
            case CHANGABLE.LEVELIDX_CHANGED:
                ApplyLevelIdx();
                break;
            case CHANGABLE.COLORSETIDX_CHANGED:
                ApplyColorSetIdx();
                break;
            case CHANGABLE.COLORS_CHANGED:
                ApplyColors();
                break;
            default:
                Reset();
                break;
        }
        GetReadyForValidate();
    }

    void GetReadyForValidate()
    {
        packName_prev = packName;
        levelIdx_prev = levelIdx;
        colorSetIdx_prev = colorSetIdx;
        colors_prev = new List<Color32>(colors).ToArray();
        readyForValidate = true;
    }

    CHANGABLE WhatChanged()
    {
        // Checked in a fixed priority: if packName and levelIdx both changed, only the pack change
        // is applied.
        if (!packName.Equals(packName_prev))
            return CHANGABLE.PACKNAME_CHANGED;
        if (levelIdx != levelIdx_prev)
            return CHANGABLE.LEVELIDX_CHANGED;
        if (colorSetIdx != colorSetIdx_prev)
            return CHANGABLE.COLORSETIDX_CHANGED;
        if (AreColorsChanged())
            return CHANGABLE.COLORS_CHANGED;
        return CHANGABLE.NONE;
    }

    bool AreColorsChanged()
    {
        // Compared element by element; a different length also counts as a change.
        return !colors.SequenceEqual(colors_prev);
    }

    void ApplyPackage()
    {
        // GoNewPackage replaces packName with the new pack's stored name, so the typed name is
        // kept aside, written back and recorded in the pack info for saving.
        if (dataHandler.IsNewPackage(packName))
        {
            string prevPackName = packName;
            GoNewPackage();
            packName = prevPackName;
            packIdx = dataHandler.GetPackIdx();
            dataHandler.SetPackName(packName);
        }
        else
        {
            // An existing name maps to its table index, and that pack opens at its first level.
            packIdx = dataHandler.GetPackIdxFromPackName(packName);
            LoadPack(packIdx);
        }
    }

    void ApplyLevelIdx()
    {
        // Example: typing 7 over 3 keeps 7 aside and puts 3 back, so the save inside
        // GoSpecificLevel files the board as level 3 before level 7 is shown.
        int newLevelIdx = levelIdx;
        levelIdx = levelIdx_prev; // 보이는 레벨은 이전 인덱스로 저장
        GoSpecificLevel(packIdx, newLevelIdx, LOAD_TYPE.EDITING_FIRST);
    }

    void ApplyColorSetIdx()
    {
        var level = dataHandler.GetLevel(packIdx, levelIdx, LOAD_TYPE.EDITING_FIRST);
        dataHandler.SaveLevel(level);
        boardDrawer.DrawEditorBoard(dataHandler.GetLevel(packIdx, levelIdx, LOAD_TYPE.EDITING_FIRST));
        // The edited colorSetIdx takes effect here: the save step stores it with the level, and
        // ApplyLevelToPanel reloads that set's colors.
        GoCurrentLevel(LOAD_TYPE.EDITING_FIRST);
    }

    void ApplyColors()
    {
        // Edited colors are not stored automatically; this button lets them be appended as a new
        // set.
        uiHandler.ShowSaveColorSetBtn();
    }

    void Reset()
    {
        // Runs when no tracked field changed; Unity also calls a method named Reset when the
        // component is reset in the editor.
        uiHandler.HideSaveColorSetBtn();
    }
    #endregion
}
