/*
 * Static read-only views over the current level's special blocks, read straight from
 * PlayManager.level on each access, so a level must be loaded first. Star block indices and star
 * colors are collected by the same loop order, which makes the two lists parallel: entry i of each
 * describes the same star block.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpecialBlockHandler : MonoBehaviour
{
    public static List<Dictionary<string, object>> specialBlocks
    {
        get
        {
            return (List<Dictionary<string, object>>)PlayManager.level["specialBlocks"];
        }
    }

    public static List<int> StarBlockIdxes
    {
        get
        {
            // Both star lists return null rather than an empty list when the level is not special.
            if (isSpecialLevel == false) return null;

            List<int> ret = new List<int>();
            for(int i = 0; i < specialBlocks.Count; i++)
            {
                Dictionary<string, object> block = specialBlocks[i]; 
                if(block["type"].ToString().Equals("star"))
                {
                    ret.Add((int)block["blockIdx"]);
                }
            }
            return ret;
        }
    }

    public static List<int> StarColorIdxes
    {
        get
        {
            if (isSpecialLevel == false) return null;

            List<int> ret = new List<int>();
            for (int i = 0; i < specialBlocks.Count; i++)
            {
                Dictionary<string, object> block = specialBlocks[i];
                if (block["type"].ToString().Equals("star"))
                {
                    ret.Add((int)block["colorIdx"]);
                }
            }
            return ret;
        }
    }

    public static bool isSpecialLevel
    {
        get
        {
            return (bool)PlayManager.level["isSpecialLevel"];
        }
    }
}
