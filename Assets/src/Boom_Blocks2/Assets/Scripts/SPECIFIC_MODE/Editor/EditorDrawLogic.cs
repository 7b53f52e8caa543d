/*
 * Turns mouse drags over the 8-column board into a level solution. The solution is an array of
 * pieces, one per color index, each holding the ordered block indexes drawn for that color, with
 * star markers kept on drawn blocks. In each frame the left button is held over a block,
 * ClickBlock checks the block against the drawing rules, rewrites the selected color's piece,
 * clears the colors after it and sends the solution to EditorBoardDrawer. EditorControlCenter sets
 * the selected color, star mode and selectOtherColor, calls Reset before each load, and reads
 * Solution and starBlocks when saving.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EditorDrawLogic : MonoBehaviour
{
    public static EditorDrawLogic Instance;
    /// <summary>
    /// Index of the piece being drawn; drawing index i requires piece i-1 to exist.
    /// </summary>
    public int selectedColorIdx;
    public bool selectOtherColor;
    public bool isStarSelected;

    byte[][] solution;
    /// <summary>
    /// Last block accepted; -1 after Reset.
    /// </summary>
    int prevIdx = -1;
    /// <summary>
    /// Blocks of the stroke in progress, copied into Solution after each accepted click.
    /// </summary>
    List<byte> solutionPiece = new List<byte>();
    /// <summary>
    /// Entries with blockIdx, colorIdx and type; saved with the level when non-empty.
    /// </summary>
    public List<Dictionary<string, object>> starBlocks = new List<Dictionary<string, object>>();

    public bool IsSpecialLevel()
    {
        return starBlocks != null && starBlocks.Count > 0;
    }

    public byte[][] Solution
    {
        get
        {
            if(solution == null)
            {
                // The array is taken as stored rather than copied, so drawing also changes a held
                // level's entry.
                solution = (byte[][])EditorDataHandler.Instance.GetCurrentLevel(LOAD_TYPE.EDITING_FIRST)["solution"];
            }
            return solution;
        }
        set { solution = value; }
    }

    void Awake()
    {
        if (Instance == null)
            Instance = GetComponent<EditorDrawLogic>();
    }

    public void Reset()
    {
        prevIdx = -1;
        Solution = new byte[6][];
        starBlocks = new List<Dictionary<string, object>>();
    }

    void Update()
    {
        // Because this runs every held frame, a drag visits each block it passes, and prevIdx
        // skips repeats of the same block.
        if (PlayManager.MouseIsOnBlock && Input.GetMouseButton(0))
        {
            ClickBlock(PlayManager.BlockIdxOnMouse);
        }
    }

    void ClickBlock(int blockIdx)
    {
        if (isStarSelected)
        {
            ClickStar(blockIdx);
            return;
        }

        if (!IsIdxValid(blockIdx))
            return;
        ModifySolution(blockIdx);
        SendSolutionToDrawer();
        prevIdx = blockIdx;
    }

    bool IsIdxValid(int idx)
    {
        // Example for color 1 when piece 0 ends at 12: empty blocks 13 and 20 are valid; empty
        // block 30 is valid only if the last click was 22, 29, 31 or 38.
        if (prevIdx == idx)
            return false;
        if (selectedColorIdx == 0) // 시작 예정이면 valid
            return true;
        if (Solution[selectedColorIdx - 1] == null) // 이전 컬러가 없는데 시작 예정이면 invalid
            return false;
        if (IsOccupied(idx)) // 이미 점유되어 있음
        {
            if (IsNearByLastColorEnds(idx) && IsSelectedColor(idx)) // 근처에서 시작하며 현재 컬러와 같은 컬러일 때 valid
                return true;
        }
        else
        {
            if (IsNearBy(idx, prevIdx)) // 빈 칸의 블록일 때, 이전 블록과 인접하면 valid
                return true;
            if (IsNearByLastColorEnds(idx)) // 근처에서 시작하는 것이면 valid
                return true;
        }
        return false;
    }

    void ShowSolution()
    {
        var s = "";
        for (int i = 0; i < Solution.Length; i++)
        {
            s += "i=" + i;
            if (Solution[i] == null)
                break;
            for (int j = 0; j < Solution[i].Length; j++)
            {
                s += " " + Solution[i][j];
            }
            s += "\n";
        }
        Debug.Log(s);
    }

    bool IsOccupied(int idx)
    {
        // Nothing counts as drawn while the first piece is empty.
        if (Solution[0] == null)
            return false;
        for (int i = 0; i < Solution.Length; i++)
        {
            if (Solution[i] != null && Solution[i].Length > 0)
            {
                for (int j = 0; j < Solution[i].Length; j++)
                {
                    if (Solution[i][j] == idx)
                        return true;
                }
            }
        }
        return false;
    }

    bool IsNearByLastColorEnds(int idx)
    {
        if (selectedColorIdx == 0)
            return true; // selectedColorIdx가 0이라면, 판정할 이전 컬러가 없으니, Nearby로 판정함
        var prevColor = Solution[selectedColorIdx - 1];
        // The previous color's last block; this local hides the prevIdx field.
        var prevIdx = prevColor[prevColor.Length - 1];
        return IsNearBy(idx, prevIdx); // 상하좌우에 있을 경우 true
    }

    bool IsNearBy(int index, int prevIndex)
    {
        int d = (index - prevIndex);
        // && binds before ||, so rows are compared only for left and right steps: 7 and 8 differ
        // by 1 but lie in rows 0 and 1, so they are not adjacent, while 3 and 11 are.
        return (d == 1 || d == -1) && index / 8 == prevIndex / 8 || d == 8 || d == -8;
    }

    bool IsSelectedColor(int idx)
    {
        if (selectedColorIdx >= Solution.Length || Solution[selectedColorIdx] == null)
            return false;
        return Array.IndexOf(Solution[selectedColorIdx], (byte)idx) > -1;
    }

    bool IsUsingColor()
    {
        if (selectedColorIdx == 0)
            return true;
        return Solution[selectedColorIdx - 1] != null && Solution[selectedColorIdx - 1].Length > 0; // 현재 선택한 컬러의 이전 컬러를 다 그려야 현재 컬러를 그릴 수 있음.
    }

    void ModifySolution(int idx)
    {
        // Later pieces are cleared because each one is placed against the piece before it;
        // redrawing color 2 sets slots 3 to 5 to null.
        RemoveFollowingColors();
        OverwriteSolutionPiece(idx);
    }

    void RemoveFollowingColors()
    {
        if (selectedColorIdx == 5)
            return; // 마지막 컬러(selectedColorIdx == 5)이면 후행 피스가 없음.
        for (int i = selectedColorIdx + 1; i < 6; i++)
        {
            if (i >= Solution.Length)
                break;
            Solution[i] = null;
        }
    }

    void OverwriteSolutionPiece(int idx) // 해당 색에 새 조각을 덮어씌우고 솔루션 업데이트
    {
        // Example for color 0: clicks on 10, 11 and 19 build [10, 11, 19]; clicking 10 again finds
        // it occupied and restarts the piece as [10].
        if (IsOccupied(idx) || !IsNearBy(idx, prevIdx)) // occupied거나 NearBy가 아니면 
            solutionPiece = new List<byte>();
        if (selectOtherColor)
            solutionPiece = new List<byte>();
        solutionPiece.Add((byte)idx);
        // An appended piece lands at selectedColorIdx only when that index equals the current
        // length.
        if (selectedColorIdx >= Solution.Length) // 마지막 컬러 이후
        {
            LengthenSolutionAndAdd(new List<byte>(solutionPiece).ToArray()); // Solution 갱신
        }
        else
        {
            Solution[selectedColorIdx] = new List<byte>(solutionPiece).ToArray(); // Solution 갱신
        }
        selectOtherColor = false;
    }

    void LengthenSolutionAndAdd(byte[] piece)
    {
        var sol = new List<byte[]>(Solution);
        sol.Add(piece);
        Solution = sol.ToArray();
    }

    void SendSolutionToDrawer()
    {
        EditorBoardDrawer.Instance.DrawOccupyBlocks(Solution);
    }

    void ClickStar(int idx)
    {
        // Only consecutive repeats are skipped; starBlocks is not checked for an existing entry.
        if (prevIdx == idx)
            return;
        if (!IsOccupied(idx)) // 점유되어 있지 않은 블록이므로 star 자리가 될 수 없음
            return;
        if (!IsValidColor(idx)) // 스타는 그 컬러 조각에만 그릴 수 있음
            return;
        AddStarBlocks(idx);
        EditorBoardDrawer.Instance.DrawStarBlock(idx, selectedColorIdx);
        prevIdx = idx;
    }

    bool IsValidColor(int idx)
    {
        if (IsStartBlock(idx))
            return false; // 시작피스는 별이 될 수 없음
        return GetClickedColorIdx(idx) == selectedColorIdx;
    }

    bool IsStartBlock(int idx)
    {
        if (Solution[0] == null)
            return false;
        for (int i = 0; i < Solution.Length; i++)
        {
            if (Solution[i] == null)
                break;
            if (Solution[i][0] == idx) // 시작 블록임
                return true;
        }
        return false;
    }

    int GetClickedColorIdx(int idx)
    {
        // Returns 0 both for piece 0 and for undrawn blocks; ClickStar checks IsOccupied first.
        if (Solution[0] == null)
            return 0;
        for (int i = 0; i < Solution.Length; i++)
        {
            if (Solution[i] != null && Solution[i].Length > 0)
            {
                for (int j = 0; j < Solution[i].Length; j++)
                {
                    if (Solution[i][j] == idx)
                        return i;
                }
            }
        }
        return 0;
    }

    void AddStarBlocks(int idx)
    {
        // Keys match those LoadPackage builds, so drawn and loaded stars are stored alike.
        var starBlock = new Dictionary<string, object>();
        starBlock.Add("blockIdx", idx);
        starBlock.Add("colorIdx", selectedColorIdx);
        starBlock.Add("type", "star");
        starBlocks.Add(starBlock);
    }
}
