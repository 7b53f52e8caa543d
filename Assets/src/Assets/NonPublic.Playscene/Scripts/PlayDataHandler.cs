/*
 * Reads and writes pack and level progress held in DataContainer<Data.Root>.Data, through a static
 * Instance set on the first Awake. The loaders turn saved records into pack and level indices,
 * returned as a Vector2 with the pack in x and the level in y. They also build a level dictionary
 * keyed by strings, and SaveClearData later reads its "packIdx" and "levelIdx" entries back. The
 * six play colors are handed out in a random order.
 */
using System.Collections;
using System.Collections.Generic;

using System;
using System.Linq;

using UnityEngine;

public class PlayDataHandler : MonoBehaviour {

    // use load and save data

    public static PlayDataHandler Instance;

    void Awake() {

        // Only the first instance to wake becomes Instance; later ones leave it unchanged.
        if (Instance == null)
        {

            Instance = GetComponent<PlayDataHandler>();

        }


    }

    public int GetPackCount() {

        return DataContainer<Data.Root>.Data.packageTables.Length;

    }

    public Vector2 LoadLastArrivedPackAndLevelIdx() {

        Data.Package[] packages = DataContainer<Data.Root>.Data.packageTables;

        // Picks the first pack that is not fully clear, or the last pack when every pack is clear,
        // then takes that pack's position in the table.
        int packIdx = Array.IndexOf(packages, packages.FirstOrDefault(x => { return !x.IsClear; }) ?? packages.Last());

        Data.Level[] levels = packages[packIdx].levels;

        // The level index points at the last cleared level of that pack, not at the one after it.
        int levelIdx = Array.IndexOf(levels, levels.LastOrDefault(x => { return x.record.isClear; }));

        return new Vector2(packIdx, levelIdx);

    }


    public Vector2 LoadLastPlayedLevel()
    {
        Data.GameData record = DataContainer<Data.Root>.Data.savedata;

        // When the saved context cannot be loaded, the caller gets pack 0, level 0.
        if (!record.LoadContext()) return Vector2.zero;

        int packIdx = record.record.lastPlayedPackIdx;

        int levelIdx = record.record.lastPlayedLevelIdx;

        // Moves on only when the saved level is clear and is not the pack's last. With 10 levels,
        // a cleared level 4 gives 5, but a cleared level 9 stays 9.
        if (DataContainer<Data.Root>.Data.packageTables[packIdx].levels[levelIdx].record.isClear
            && levelIdx + 1 < DataContainer<Data.Root>.Data.packageTables[packIdx].levels.Length)
        {

            levelIdx += 1;

        }

        return new Vector2(packIdx, levelIdx);

    }

    public Dictionary<string, object> LoadLevel(int packIdx,int levelIdx) {

        Dictionary<string, object> level = new Dictionary<string, object>();

        Data.Level data = DataContainer<Data.Root>.Data.packageTables[packIdx].levels[levelIdx];

        level.Add("packIdx",packIdx);

        level.Add("packName",GetPackNameFromIdx(packIdx));

        level.Add("levelIdx", levelIdx);

        level.Add("solution", data.solution);

        level.Add("colorSetIdx", data.colorsetIdx);

        level.Add("isSpecialLevel",data.IsSpecialLevel);


        // The "specialBlocks" key exists only for special levels, so readers must check
        // "isSpecialLevel" before looking it up.
        if (data.IsSpecialLevel) {

            List<Dictionary<string, object>> specialBlocks = new List<Dictionary<string, object>>();

            for (int i = 0; i < data.special.Length; i++) {

                Dictionary<string, object> special = new Dictionary<string, object>();

                special.Add("colorIdx", data.special[i].colorIdx);

                special.Add("blockIdx", data.special[i].blockIdx);

                special.Add("type",data.special[i].type);

                specialBlocks.Add(special);

            }

            level.Add("specialBlocks", specialBlocks);

        }

        return level;

    }

    public void SaveClearData(Dictionary<string, object> level)
    {

        // Both keys must hold boxed int values, as LoadLevel stores them; a value boxed as another
        // type makes the cast throw.
        int levelIdx = (int)level["levelIdx"];

        int packIdx = (int)level["packIdx"];

        Data.GameData gameData = DataContainer<Data.Root>.Data.savedata;

        gameData.record.lastPlayedPackIdx = packIdx;

        gameData.record.lastPlayedLevelIdx = levelIdx;

        // The clear flag is set in memory first, so the level's SaveContext writes the updated
        // record.
        DataContainer<Data.Root>.Data.packageTables[packIdx].levels[levelIdx].record.isClear = true;

        gameData.SaveContext();

        DataContainer<Data.Root>.Data.packageTables[packIdx].levels[levelIdx].SaveContext();

    }

    /// <summary>
    /// Six colors; GetRandomOrder always draws exactly six distinct indices, so both must stay the
    /// same length.
    /// </summary>
    Color32[] colors = new Color32[] {

        new Color32(247, 116, 115, 255),

        new Color32(250, 201, 82, 255),

        new Color32(58, 197, 104, 255),

        new Color32(26, 162, 211, 255),

        new Color32(247, 145, 59, 255),

        new Color32(109, 59, 189, 255),

    };

    int[] GetRandomOrder()
    {

        ArrayList list = new ArrayList();

        // Draws until six distinct values from 0 to 5 are collected. A repeat undoes the step with
        // i-- and draws again, so the result is a permutation of 0..5.
        for (int i = 0; i < 6; i++)
        {

            int rand = UnityEngine.Random.Range(0, 6);

            if (!list.Contains(rand))
            {

                list.Add(rand);

            }
            else
            {

                i--;

            }

        }

        return (int[])list.ToArray(typeof(int));

    }



    public Color32[] GetRandomColorSet() {

        var randOrder = GetRandomOrder();

        return new Color32[] {

            colors[randOrder[0]],

            colors[randOrder[1]],

            colors[randOrder[2]],

            colors[randOrder[3]],

            colors[randOrder[4]],

            colors[randOrder[5]],

        };

    }

    string GetPackNameFromIdx(int packIdx) {

        return DataContainer<Data.Root>.Data.packageTables[packIdx].name;

    }

    public bool IsLevelClear(int packIdx,int levelIdx) {



        return DataContainer<Data.Root>.Data.packageTables[packIdx].levels[levelIdx].record.isClear;

    }


    public bool IsPackOpened(int packIdx) {

        // Pack 0 is always open; any other pack opens once the pack before it is clear.
        if (packIdx == 0) return true;

        var packageTable = DataContainer<Data.Root>.Data.packageTables[packIdx - 1];

        return packageTable.IsClear;

    }

    public bool Rated() {

        return DataContainer<Data.Root>.Data.savedata.record.rated;

    }


}
