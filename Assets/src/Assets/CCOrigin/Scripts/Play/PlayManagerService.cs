/*
 * Works out tutorial triggers and clear rewards for the level in play. It branches on the
 * PlayerPrefs string "DataSet", which defaults to "A", so groups "A" and "B" get different
 * tutorial levels and coin tables. PlayManager calls ChkAndPlayTutorial after a level is loaded
 * and GetClearInfo when a level is cleared. GetClearInfo combines a point value from Calculation
 * with a coin value taken from the level-index arrays below.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayManagerService : MonoBehaviour {
    public static PlayManagerService Instance;

	/// <summary>
	/// Zero-based level indices that pay 10, 20 and 30 coins. The 10-coin table is read only for
	/// group "B" and only in pack 0; the other two apply in any pack.
	/// </summary>
	int[] Coin10Level = { 3, 4, 5 };
	int[] Coin20Level = { 9, 19, 29, 39 };
	int[] Coin30Level = { 40, 41, 42, 43, 44 };

    void Awake() 
    {
        // Overwritten on every Awake, so the last instance to wake is the one used.
        Instance = GetComponent<PlayManagerService>();
    }

   public void ChkAndPlayTutorial(int packIdx, int levelIdx) 
    {
        // Tutorials exist only in pack 0. Each one plays while its PlayerPrefs flag is still 0 or
        // absent.
        if (packIdx != 0) return;

        if (PlayerPrefs.GetString("DataSet", "A").Equals("A"))
        {
            if (levelIdx == 0 && PlayerPrefs.GetInt("tuto1played", 0) == 0)
            {
                TutorialMain.Instance.PlayTuto1();
            }
            else if(levelIdx == 1 && PlayerPrefs.GetInt("tuto3played", 0) == 0)
            {
                TutorialMain.Instance.PlayTuto3();
            }
            else if(levelIdx == 8 && PlayerPrefs.GetInt("tuto2played", 0) == 0)
            {
                TutorialMain.Instance.PlayTuto2();
            }
        }
        else if (PlayerPrefs.GetString("DataSet", "A").Equals("B"))
        {
            if (levelIdx == 0 && PlayerPrefs.GetInt("tuto1played", 0) == 0)
            {
                TutorialMain.Instance.PlayTuto1();
            }
            else if (levelIdx == 3 && PlayerPrefs.GetInt("tuto4played", 0) == 0)
            {
                TutorialMain.Instance.PlayTuto4();
            }
            else if (levelIdx == 6 && PlayerPrefs.GetInt("tuto3played", 0) == 0)
            {
                TutorialMain.Instance.PlayTuto3();
            }
        }
    }

    public Dictionary<string, object> GetClearInfo(Dictionary<string, object> level)
    {
        Dictionary<string, object> ret = new Dictionary<string, object>();
        // A level that was cleared before earns no points or coins again; levelIdx is copied in
        // both cases.
        if(PlayDataHandler.Instance.IsLevelClear((int)level["packIdx"], (int)level["levelIdx"]))
        {
            ret["point"] = 0;
            ret["coin"] = 0;
        }
        else
        {
            ret["point"] = GetWinPoint(level);
            ret["coin"] = GetWinCoin(level);
        }
        ret["levelIdx"] = (int)level["levelIdx"];

        return ret;
    }

    int GetWinPoint(Dictionary<string, object> level)
    {
        return Calculation.CalculatePoint((int)level["packIdx"], (int)level["levelIdx"]);
    }

    /// <summary>
    /// Example: in group "A", pack 0 level 8 gives 10, level 19 in any pack gives 20, level 42
    /// gives 30 and level 5 gives 0. In group "B", level 4 gives 10 only in pack 0. Any other
    /// DataSet value gives 0.
    /// </summary>
    int GetWinCoin(Dictionary<string, object> level)
    {
        int levelIdx = (int)level["levelIdx"];
        int packIdx = (int)level["packIdx"];

	 	// A/B TEST
	 	if (PlayerPrefs.GetString("DataSet", "A").Equals("A"))
        {
	 		if (packIdx == 0 && levelIdx == 8) return 10;
	 		if (System.Array.IndexOf(Coin20Level, levelIdx) != -1) return 20;
	 		if (System.Array.IndexOf(Coin30Level, levelIdx) != -1) return 30;
	 		else return 0;
	 	}

	 	else if (PlayerPrefs.GetString("DataSet", "A").Equals("B"))
	 	{
	 		
			if (System.Array.IndexOf(Coin10Level, levelIdx) != -1 && (int)level["packIdx"] == 0 ) return 10;
	 		if (System.Array.IndexOf(Coin20Level, levelIdx) != -1) return 20;
			if (System.Array.IndexOf(Coin30Level, levelIdx) != -1) return 30;
	 		else return 0;
	 	}


	 	return 0;
    }
}
