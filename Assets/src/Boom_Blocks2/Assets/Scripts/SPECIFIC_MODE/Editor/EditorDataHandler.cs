/*
 * Holds the level data the editor works on. package is the list of level dictionaries being edited
 * and packInfo holds their pack's name and index; LoadPackage builds both from root data, and
 * GenerateNewPack builds them for a pack placed one past the last table. GetLevel chooses between
 * held levels and root levels by LOAD_TYPE, falling back to a blank level, and SaveLevel writes
 * levels back by index. SavePackage and SaveColorSet rewrite JSON text files under
 * Assets/Data/text, and GetColorSet parses color strings from root data. A pack must be loaded or
 * generated before the level methods are called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using PriveLio.Diagnostics;
using JsonFx.Json;

public class EditorDataHandler : MonoBehaviour
{
    public static EditorDataHandler Instance;
    /// <summary>
    /// Levels in pack order; entries keep levelIdx and packIdx keys, which are stripped only in the
    /// written file.
    /// </summary>
    List<Dictionary<string, object>> package;
    /// <summary>
    /// Many getters read this, so LoadPackage or GenerateNewPack must have set it first.
    /// </summary>
    Dictionary<string, object> packInfo;
    void Awake()
    {
        if (Instance == null)
            Instance = GetComponent<EditorDataHandler>();
    }

    public string GetPackName()
    {
        return (string)packInfo["packName"];
    }

    public int GetPackIdx()
    {
        return (int)packInfo["packIdx"];
    }

    public void SetPackName(string packName)
    {
        packInfo["packName"] = packName;
    }

    /// <summary>
    /// True when no loaded table has this exact, case-sensitive name.
    /// </summary>
    public bool IsNewPackage(string packName)
    {
        foreach (var p in DataContainer<Data.Root>.Data.packageTables)
        {
            if (p.name.Equals(packName))
                return false;
        }
        return true;
    }

    public void GenerateNewPack()
    {
        package = new List<Dictionary<string, object>>();
        packInfo = new Dictionary<string, object>();
        packInfo.Add("packName", string.Empty);
        // The new pack takes the index just past the loaded tables, e.g. 5 when tables 0 to 4
        // exist; GetPackNameFromPacIdx relies on this to fall back to packInfo.
        packInfo.Add("packIdx", DataContainer<Data.Root>.Data.packageTables.Length);
    }

    public void LoadPackage(int packIdx)
    {
        package = new List<Dictionary<string, object>>();
        // Each root level gets its own copy of the solution, so edits never reach root data.
        for (int i = 0; i < DataContainer<Data.Root>.Data.packageTables[packIdx].levels.Length; i++)
        {
            var level = DataContainer<Data.Root>.Data.packageTables[packIdx].levels[i];
            Dictionary<string, object> levelDict = new Dictionary<string, object>();
            levelDict.Add("key", level.key);
            levelDict.Add("solution", CopySolution(level.solution));
            levelDict.Add("colorSetIdx", level.colorsetIdx);
            levelDict.Add("levelIdx", i);
            levelDict.Add("packIdx", packIdx);
            if (level.IsSpecialLevel)
                levelDict.Add("special", level.special.Select(s => new Dictionary<string, object> { { "blockIdx", s.blockIdx }, { "colorIdx", s.colorIdx }, { "type", s.type } }).ToList());
            package.Add(levelDict);
        }
        packInfo = new Dictionary<string, object>();
        var p = DataContainer<Data.Root>.Data.packageTables[packIdx];
        packInfo.Add("packName", p.name);
        packInfo.Add("packIdx", packIdx);
    }

    public void SavePackage()
    {
        // A pack is written only when it has at least 45 levels; with fewer, a message is shown
        // and nothing is written.
        if (package.Count < 45)
        {
            EditorUIHandler.Instance.ShowMessage("Invalid\nlevelNumber");
            return;
        }
        SavePackageIntoTxt();
        SavePackageTableIntoTxt();
        EditorUIHandler.Instance.ShowMessage("package\nSaved");
    }

    void SavePackageIntoTxt()
    {
        var editing = package.Select(level => new Dictionary<string, object>(level)).ToList(); // 편집은 계속되므로 다듬지 않은 사본을 유지
        // TrimPackage strips the index keys from the dictionaries in package, not from the copies
        // in editing, which are put back after writing.
        TrimPackage();
        // With pack name X, the file Assets/Data/text/X_package.txt is written, replacing any
        // earlier one.
        string path = string.Format("Assets/Data/text/" + packInfo["packName"] + "_package.txt");
        string jsonText = JsonWriter.Serialize(package);

        File.WriteAllText(path, jsonText);
        package = editing;
    }

    void TrimPackage()
    {
        for (int i = 0; i < package.Count; i++)
        {
            if (package[i].ContainsKey("levelIdx"))
                package[i].Remove("levelIdx");
            if (package[i].ContainsKey("packIdx"))
                package[i].Remove("packIdx");
        }
    }

    void SavePackageTableIntoTxt()
    {
        // Table entry pointing at the pack file by name; it is added only for a name not found in
        // the loaded tables.
        var packageTableElement = new Dictionary<string, object>()
        {
            { "key", "packageTables." + packInfo["packName"] },
            { "name", packInfo["packName"].ToString() },
            { "releaseVersion", VersionManager.CurrentVersion },
            { "onSale", false },
            { "onLive", true },
            { "levels", packInfo["packName"] + "_package" },
        };

        string path = string.Format("Assets/Data/text/packageTables.txt");
        string prevPackageTablesText = File.ReadAllText(path);
        // The file must hold a JSON array of objects for this cast to succeed.
        var currentPackageTables = ((Dictionary<string, object>[])JsonReader.Deserialize(prevPackageTablesText)).ToList();
        if (IsNewPackage(packInfo["packName"].ToString()))
            currentPackageTables.Add(packageTableElement);
        File.WriteAllText(path, JsonWriter.Serialize(currentPackageTables));
    }

    public int GetPackIdxFromPackName(string packName)
    {
        var tables = DataContainer<Data.Root>.Data.packageTables;
        for (int i = 0; i < tables.Length; i++)
        {
            if (tables[i].name.Equals(packName))
                return i;
        }
        // ApplyPackage calls this only for names IsNewPackage found, so there it always gets a
        // real index.
        return -1;
    }

    public string GetPackNameFromPacIdx(int packIdx)
    {
        var tables = DataContainer<Data.Root>.Data.packageTables;
        // An index past the loaded tables means the generated pack, whose name exists only in
        // packInfo.
        if (tables.Length > packIdx)
            return tables[packIdx].name;
        else
            return GetPackName();
    }

    public Dictionary<string, object> GetLevel(int packIdx, int levelIdx, LOAD_TYPE loadType)
    {
        // Example: ROOT_FIRST for pack 0, level 3 returns the reloaded entry 3 when pack 0 has at
        // least four root levels, else held entry 3, else a blank level.
        switch (loadType)
        {
            case LOAD_TYPE.EDITING_FIRST:
                // 편집중인 레벨이 있다면 그것을 반환함
                if (IsExistEditingLevel(levelIdx)) 
                    return package[levelIdx];
                // 기존에 짜놓은 레벨(ROOT)이 있다면 그것을 반환. solution은 복사본임
                if (IsExistRootLevel(packIdx, levelIdx))
                    return LoadLevelFromRoot(packIdx, levelIdx);
                break;
            case LOAD_TYPE.EDITING_ONLY:
                // 편집중인 레벨이 있다면 그것을 반환함
                if (IsExistEditingLevel(levelIdx))
                    return package[levelIdx];
                break;
            case LOAD_TYPE.ROOT_FIRST:
                // 기존에 짜놓은 레벨(ROOT)이 있다면 그것을 반환. solution은 복사본임
                if (IsExistRootLevel(packIdx, levelIdx))
                    return LoadLevelFromRoot(packIdx, levelIdx);
                // 편집중인 레벨이 있다면 그것을 반환함
                if (IsExistEditingLevel(levelIdx))
                    return package[levelIdx];
                break;
            case LOAD_TYPE.ROOT_ONLY:
                // 기존에 짜놓은 레벨(ROOT)이 있다면 그것을 반환. solution은 복사본임
                if (IsExistRootLevel(packIdx, levelIdx))
                    return LoadLevelFromRoot(packIdx, levelIdx);
                break;
            case LOAD_TYPE.NEW:
                // 아무 레벨도 없을 때
                break;
        }
        // The blank level has six empty pieces and color set 0, and its packIdx is the count of
        // loaded tables whatever pack was asked for.
        Dictionary<string, object> levelDict = new Dictionary<string, object>();
        levelDict.Add("packIdx", DataContainer<Data.Root>.Data.packageTables.Length);
        levelDict.Add("levelIdx", levelIdx);
        levelDict.Add("colorSetIdx", (byte)0);
        levelDict.Add("solution", new byte[6][]);
        levelDict.Add("key", "packageTables." + packInfo["packName"] + ".levels." + levelIdx);
        return levelDict;
    }

    public Dictionary<string, object> GetCurrentLevel(LOAD_TYPE loadType)
    {
        var packIdx = (int)packInfo["packIdx"];
        var levelIdx = EditorControlCenter.Instance.levelIdx;
        return GetLevel(packIdx, levelIdx, loadType);
    }

    /// <summary>
    /// Only the position in the held list is checked, not which pack the list belongs to.
    /// </summary>
    bool IsExistEditingLevel(int levelIdx)
    {
        return package.Count > levelIdx;
    }

    bool IsExistRootLevel(int packIdx, int levelIdx)
    {
        return DataContainer<Data.Root>.Data.packageTables.Length > packIdx
            && DataContainer<Data.Root>.Data.packageTables[packIdx].levels.Length > levelIdx;
    }

    /// <summary>
    /// Reloading replaces package, so held edits to every level of the list are dropped.
    /// </summary>
    Dictionary<string, object> LoadLevelFromRoot(int packIdx, int levelIdx)
    {
        LoadPackage(packIdx);
        return package[levelIdx];
    }

    public void SaveLevel(Dictionary<string, object> level)
    {
        // A level without levelIdx is stored at position 0.
        int levelIdx = 0;
        if (level.ContainsKey("levelIdx"))
            levelIdx = (int)level["levelIdx"];
        // The copy is shallow: the dictionary is new, but its solution array and star list are
        // shared with the caller.
        var levelDict = new Dictionary<string, object>(level);
        // Example: with 2 held levels, level 1 replaces entry 1, while level 5 is appended at
        // position 2.
        if (package.Count > levelIdx)
        {
            package.RemoveAt(levelIdx);
            package.Insert(levelIdx, levelDict);
        }
        else
        {
            package.Add(levelDict);
        }
    }

    public Color32[] GetColorSet(int colorSetIdx)
    {
        List<Color32> colors = new List<Color32>();
        var colorset = DataContainer<Data.Root>.Data.colorset[colorSetIdx];
        // A set is r.g.b triples separated by '/', e.g. "255.0.0/0.0.255" gives red then blue,
        // each with alpha 255.
        string[] strColor = colorset.Split('/');
        foreach (var color in strColor)
        {
            var rgb = color.Split('.');
            byte r, g, b;
            // A channel that fails to parse is left at 0 by TryParse.
            Debugger.Assert(byte.TryParse(rgb[0], out r));
            Debugger.Assert(byte.TryParse(rgb[1], out g));
            Debugger.Assert(byte.TryParse(rgb[2], out b));
            colors.Add(new Color32(r, g, b, 255));
        }
        return colors.ToArray();
    }

    public void SaveColorSet(Color32[] colors)
    {
        // The set is added by editing text: the last line is cut, then a comma, the quoted set and
        // a new closing bracket are appended; the file must contain a newline.
        string path = string.Format("Assets/Data/text/colorset.txt");
        var prevFile = File.ReadAllText(path);
        StringBuilder sb = new StringBuilder();
        sb.Append(DeleteLastLine(prevFile));
        sb.Append(",\n\t\"");
        sb.Append(ColorsetToString(colors));
        sb.Append("\"\n]");

        File.WriteAllText(path, sb.ToString());
    }

    /// <summary>
    /// Writes the format GetColorSet parses, with '/' only between colors.
    /// </summary>
    string ColorsetToString(Color32[] colorset)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < colorset.Length; i++)
        {
            sb.Append(colorset[i].r); sb.Append(".");
            sb.Append(colorset[i].g); sb.Append(".");
            sb.Append(colorset[i].b);
            if (i + 1 != colorset.Length)
                sb.Append("/");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Result holds only pieces before the first null, each in a new array.
    /// </summary>
    public byte[][] CopySolution(byte[][] solution)
    {
        var fitted = FitLengthOfSolution(solution);
        return fitted.Select(piece => piece.ToArray()).ToArray();
    }

    byte[][] FitLengthOfSolution(byte[][] prevSolution)
    {
        // Counts leading non-null pieces: [p0, p1, null, p3] gives 2, dropping p3.
        int length = 0;
        for (int i = 0; i < prevSolution.Length; i++)
        {
            if (prevSolution[i] == null)
                break;
            length++;
        }

        byte[][] fittedSolution = new byte[length][];
        for (int i = 0; i < length; i++)
        {
            if (prevSolution[i] == null)
                break;
            byte[] copy = new byte[prevSolution[i].Length];
            Array.Copy(prevSolution[i], copy, prevSolution[i].Length);
            fittedSolution[i] = copy;
        }
        return fittedSolution;
    }

    string DeleteLastLine(string input)
    {
        // Removes everything from the last newline on.
        return input.Remove(input.LastIndexOf('\n'));
    }
}
