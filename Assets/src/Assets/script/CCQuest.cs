/*
 * Tracks quest completion for the whole game. StartChecking loads every quest from the shared data
 * into three static collections keyed by each quest's brief. It then starts a coroutine that
 * re-checks fixed conditions once per second and sets a trigger for each quest whose condition is
 * met and that is not yet cleared. While no quest overlay is showing, SendTriggerToClear turns one
 * pending trigger into a clear. That clear saves the quest record, opens the overlay and refreshes
 * the QuestBox children under QuestSceneContent. IsClear, SetTrigger, Get and ClearedNum are
 * static, so they read whatever the last StartChecking call loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CCQuest : MonoBehaviour {
    public static CCQuest Instance = null;
    /// <summary>
    /// Handle of the running check loop. StartChecking stops it before starting a new one, so only
    /// one loop sets triggers at a time.
    /// </summary>
    private static Coroutine Check = null;
    /// <summary>
    /// Set true by ClearQuest and reset to false by QuestSceneHandler.OnEnterScene, so it marks
    /// clears made since the quest scene was last entered.
    /// </summary>
    public static bool NewClearedHere = false;
    [SerializeField]
    private Transform QuestSceneContent;

    //Init
    private static List<Data.Quest> quests = new List<Data.Quest>();
    /// <summary>
    /// Maps each brief to a pending flag. SetTrigger raises the flag and ClearQuest lowers it
    /// again.
    /// </summary>
    private static Dictionary<string, bool> questTriggers = new Dictionary<string, bool>();
    /// <summary>
    /// Maps each brief to a cleared flag, seeded from each quest's saved record and kept in step
    /// with it by ClearQuest.
    /// </summary>
    private static Dictionary<string, bool> questCleared = new Dictionary<string, bool>();
    /// <summary>
    /// Rebuilds all three collections from the data. Dictionary.Add throws on a repeated key, so
    /// every quest brief must be unique. Every trigger starts false, so triggers left pending from
    /// an earlier run are dropped.
    /// </summary>
    private void AssignQuest() {
        quests.Clear();
        foreach (Data.Quest quest in DataContainer<Data.Root>.Data.quests) {
            quests.Add(quest);
        }

        questTriggers.Clear();
        foreach (Data.Quest quest in DataContainer<Data.Root>.Data.quests) {
            questTriggers.Add(quest.brief, false);
        }

        questCleared.Clear();
        foreach (Data.Quest quest in DataContainer<Data.Root>.Data.quests) {
            questCleared.Add(quest.brief, quest.record.isClear);
        }
    }
    private void ShowDic(Dictionary<string, bool> dictionary) {
        foreach (KeyValuePair<string, bool> kvp in dictionary) {
            Debug.Log(kvp.Key + ", " + kvp.Value);
        }
    }
    
    private void Awake() {
        Instance = this.GetComponent<CCQuest>();
    }

    /// <summary>
    /// Must run before the static lookups are used, since IsClear throws for any brief not loaded
    /// here.
    /// </summary>
    public void StartChecking() {
        AssignQuest();
        if (Check != null) {
            StopCoroutine(Check);
        }
        Check = StartCoroutine(CoStartCheck());
    }
    
    private IEnumerator CoStartCheck() {
        while (true) {
            // Measured from Director.StartTime, so 3600 seconds is one hour after that moment.
            var elapseTime = DateTime.Now - Director.StartTime;
            if (elapseTime.TotalSeconds > 3600 && !IsClear("1Hour")) {
                SetTrigger("1Hour");
            }
            if (elapseTime.TotalSeconds > 7200 && !IsClear("2Hour")) {
                SetTrigger("2Hour");
            }
            // The tutorial quest depends on the active data set: set A needs tuto2played and set B
            // needs tuto3played, and TutorialMain writes both flags.
            if (PlayerPrefs.GetInt("tuto2played", 0) == 1 && PlayerPrefs.GetString("DataSet", "A").Equals("A") && !IsClear("ClearTuto")) {
                SetTrigger("ClearTuto");
            }
            if (PlayerPrefs.GetInt("tuto3played", 0) == 1 && PlayerPrefs.GetString("DataSet", "A").Equals("B") && !IsClear("ClearTuto")) {
                SetTrigger("ClearTuto");
            }

            // Each package that reports itself clear raises the quest whose brief is "Clear" plus
            // the package name. IsClear runs first and throws for an unknown key, so every package
            // name needs a matching quest.
            foreach (Data.Package package in DataContainer<Data.Root>.Data.packageTables) {
                if (package.IsClear && !IsClear("Clear" + package.name)) {
                    SetTrigger("Clear" + package.name);
                }
            }
            // Fixed package and level indexes: the package table needs at least six packages, and
            // these packages need enough levels, or the indexer throws.
            if (DataContainer<Data.Root>.Data.packageTables[0].levels[29].record.isClear && !IsClear("Clear30")) {
                SetTrigger("Clear30");
            }
            if (DataContainer<Data.Root>.Data.packageTables[1].levels[34].record.isClear && !IsClear("Clear80")) {
                SetTrigger("Clear80");
            }
            if (DataContainer<Data.Root>.Data.packageTables[5].levels[24].record.isClear && !IsClear("Clear250")) {
                SetTrigger("Clear250");
            }

            // The streak checks are independent, so a seven-day streak also meets the two- and
            // three-day conditions and all three can trigger in the same pass.
            if (AttendDaysInARow(2) && !IsClear("2Day")) {
                SetTrigger("2Day");
            }
            if (AttendDaysInARow(3) && !IsClear("3Day")) {
                SetTrigger("3Day");
            }
            if (AttendDaysInARow(7) && !IsClear("7Day")) {
                SetTrigger("7Day");
            }
            if (AttendDaysInARow(14) && !IsClear("14Day")) {
                SetTrigger("14Day");
            }
            
            if (ClearedSpecialCount() >= 50 && !IsClear("Clear50Special")) {
                SetTrigger("Clear50Special");
            }
            
            // Counts quests already cleared, so this can only trigger after earlier clears have
            // gone through SendTriggerToClear.
            if (ClearedQuestCount() >= 38 && !IsClear("Clear38Quest")) {
                SetTrigger("Clear38Quest");
            }

            if (Player.Point >= 520 && !IsClear("520Point")) {
                SetTrigger("520Point");
            }
            if (Player.Point >= 5000 && !IsClear("5000Point")) {
                SetTrigger("5000Point");
            }
            if (Player.Point >= 15000 && !IsClear("15000Point")) {
                SetTrigger("15000Point");
            }

            if (PlayerPrefs.GetInt("Red_painted", 0) >= 100 && !IsClear("100Red")) {
                SetTrigger("100Red");
            }
            if (PlayerPrefs.GetInt("Yellow_painted", 0) >= 100 && !IsClear("100Yellow")) {
                SetTrigger("100Yellow");
            }
            if (PlayerPrefs.GetInt("Green_painted", 0) >= 100 && !IsClear("100Green")) {
                SetTrigger("100Green");
            }
            if (PlayerPrefs.GetInt("Blue_painted", 0) >= 100 && !IsClear("100Blue")) {
                SetTrigger("100Blue");
            }

            // Clears wait while an overlay is showing, so at most one quest is cleared per tick
            // and each clear gets its own overlay.
            if (!QuestOverlay.isShowing) {
                SendTriggerToClear();
            }
            
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// True when each of the days-1 calendar days before today has a "_visited" flag of 1; today
    /// itself is not checked. Example: days = 3 reads yesterday, then the day before, and returns
    /// false at the first missing flag. days = 1 returns true without reading anything.
    /// </summary>
    private bool AttendDaysInARow(int days) {
        var nowDate = DateTime.Now;
        for (int i = 1; i < days; i++) {
            var lastDate = nowDate.AddDays(-1);
            if (PlayerPrefs.GetInt(lastDate.ToString("yyyy/MM/dd") + "_visited", -1) != 1) {
                return false;
            } else {
                nowDate = lastDate;
            }
        }
        return true;
    }

    /// <summary>
    /// Scans every level of every package, so each tick costs time in proportion to the total level
    /// count.
    /// </summary>
    private int ClearedSpecialCount() {
        int cnt = 0;
        foreach (Data.Package package in DataContainer<Data.Root>.Data.packageTables) {
            foreach (Data.Level level in package.levels) {
                if (level.IsSpecialLevel && level.record.isClear) {
                    cnt++;
                }
            }
        }
        return cnt;
    }

    private int ClearedQuestCount() {
        return questCleared.Where(x => x.Value == true).Count();
    }

    /// <summary>
    /// Clears at most one quest per call: the first brief in dictionary enumeration order whose
    /// trigger is set and that is not yet cleared. Nothing happens when no trigger is pending.
    /// </summary>
    public void SendTriggerToClear() {
        string brief = string.Empty;
        foreach (var trigger in questTriggers) {
            if (trigger.Value == true) {
                if (questCleared[trigger.Key] == false) {
                    brief = trigger.Key;
                    break;
                }
            }
        }
        if (!string.IsNullOrEmpty(brief)) {
            ClearQuest(brief);
        }
    }

    /// <summary>
    /// The indexer throws KeyNotFoundException for a brief that AssignQuest did not load.
    /// </summary>
    public static bool IsClear(string brief) {
        return questCleared[brief];
    }

    /// <summary>
    /// Expects a brief loaded by AssignQuest. The trigger is lowered first so SendTriggerToClear
    /// does not pick the same quest again.
    /// </summary>
    private void ClearQuest(string brief) {
        questTriggers[brief] = false;
        questCleared[brief] = true;
        var quest = quests.FirstOrDefault(x => x.brief.Equals(brief));
        quest.record.isClear = true;
        quest.SaveContext();
        Scene.ShowOverlay("QuestOverlay", brief);
        NewClearedHere = true;
        // Every child of QuestSceneContent is expected to carry a QuestBox. Each box re-reads its
        // record and rewrites the cleared counter.
        if (QuestSceneContent.childCount > 0) {
            for (int i = 0; i < QuestSceneContent.childCount; i++) {
                QuestSceneContent.GetChild(i).GetComponent<QuestBox>().UpdateBox();
            }
        }
    }

    /// <summary>
    /// Only raises the flag; the quest clears later, when SendTriggerToClear runs. Assigning
    /// through the indexer adds the key if it is missing.
    /// </summary>
    public static void SetTrigger(string brief) {
        questTriggers[brief] = true;
    }

    /// <summary>
    /// FirstOrDefault yields the default value when no loaded quest has this brief.
    /// </summary>
    public static Data.Quest Get(string brief) {
        return quests.FirstOrDefault(x => x.brief.Equals(brief));
    }

    /// <summary>
    /// Same count as ClearedQuestCount, exposed for the quest scene's progress text.
    /// </summary>
    public static int ClearedNum() {
        return questCleared.Where(x => x.Value == true).Count();
    }
}
