using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws the editor board as two 64-cell layers: plain floor cells, and colored occupied cells that
/// start hidden.
/// </summary>
public class EditorBoardDrawer : MonoBehaviour
{
    public static EditorBoardDrawer Instance;

    [SerializeField] Transform board;
    [SerializeField] GameObject occupied;

    Dictionary<string, object> level;

    void Awake()
    {
        if (Instance == null)
            Instance = GetComponent<EditorBoardDrawer>();
        for (int i = 0; i < 64; i++)
        {
            CreateCell(board, i);
            CreateCell(occupied.transform, i).SetActive(false);
        }
    }

    GameObject CreateCell(Transform parent, int idx)
    {
        var cell = new GameObject("cell");
        cell.AddComponent<tk2dSprite>();
        var blockProperty = cell.AddComponent<BlockProperty>();
        blockProperty.index = idx;
        blockProperty.type = "floor";
        cell.transform.SetParent(parent);
        cell.transform.localPosition = BoardDrawer.CalcPosition(idx);
        return cell;
    }

    public void DrawEditorBoard(Dictionary<string, object> level)
    {
        this.level = level;
        DrawOccupyBlocks((byte[][])level["solution"]);
        if (level.ContainsKey("special"))
            foreach (var star in (List<Dictionary<string, object>>)level["special"])
                DrawStarBlock((int)star["blockIdx"], (int)star["colorIdx"]);
    }

    /// <summary>
    /// solution holds one array of cell indices per color, and the first index in each is the start
    /// cell. The loop stops at the first null color entry.
    /// </summary>
    public void DrawOccupyBlocks(byte[][] solution)
    {
        HideOccupyBlocks();
        // colorSetIdx is stored boxed as a byte, and unboxing it as any other type throws.
        var colorSet = EditorDataHandler.Instance.GetColorSet((byte)level["colorSetIdx"]);
        for (int colorIdx = 0; colorIdx < solution.Length && solution[colorIdx] != null; colorIdx++)
        {
            for (int i = 0; i < solution[colorIdx].Length; i++)
            {
                // Each index must be below 64, the number of occupied cells made in Awake.
                var cell = occupied.transform.GetChild(solution[colorIdx][i]);
                cell.GetComponent<BlockProperty>().colorIdx = colorIdx;
                cell.GetComponent<BlockProperty>().type = i == 0 ? "start" : "floor";
                cell.GetComponent<tk2dSprite>().color = colorSet[colorIdx];
                cell.gameObject.SetActive(true);
            }
        }
        EditorUIHandler.Instance.ResetBlockNumber(level);
    }

    /// <summary>
    /// This must run after DrawOccupyBlocks, which resets each used cell's type to start or floor.
    /// </summary>
    public void DrawStarBlock(int idx, int colorIdx)
    {
        var blockProperty = occupied.transform.GetChild(idx).GetComponent<BlockProperty>();
        blockProperty.type = "star";
        blockProperty.starColorIdx = colorIdx;
    }

    public void ClearBoard()
    {
        HideOccupyBlocks();
        EditorUIHandler.Instance.ResetBlockNumber(level);
        EditorDrawLogic.Instance.Reset();
    }

    void HideOccupyBlocks()
    {
        for (int i = 0; i < occupied.transform.childCount; i++)
        {
            occupied.transform.GetChild(i).gameObject.SetActive(false);
        }
    }
}
