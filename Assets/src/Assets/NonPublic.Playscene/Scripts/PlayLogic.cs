/*
 * Validates and records the path the player drags across the board, a grid of block indices eight
 * columns wide. While logic is enabled, Update passes the hovered block to ClickBlock on each
 * frame the button is held. IsIdxValid decides whether the step is allowed, ModifyClickedList
 * extends or trims the path, the board drawer is redrawn, and CheckClear tests for a win or for a
 * full board that is not one. PlayManager.level["solution"] is a byte[][] of segments, each
 * opening with a start block, and every path must begin at the first segment's start block.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using DG.Tweening;
using System.Linq;
using System;
public class PlayLogic : MonoBehaviour
{

    public static PlayLogic Instance;

    /// <summary>
    /// Update ignores input until StartLogic sets this; CheckClear turns it off when the level is
    /// cleared.
    /// </summary>
    bool enableLogic;

    public bool isClickingBlock;

    /// <summary>
    /// The last accepted index, or -1 before the first block of a path.
    /// </summary>
    int prevIdx = -1;

    List<int> clickedIdxes = new List<int>();

    /*
     * 마우스 버튼 업 다운 상태를 체크해서 첫 블럭을 클릭하기전까진 클리어 로직 타지 않도록
     * 일단 한 블럭을 클릭하면 연출도 다 끄고 마우스 버튼을 떼도 지나간 경로로 클리어 가능
     * */
    bool mouseButtonUp = true;

    [SerializeField] Transform blocks;

    [SerializeField] GameObject reset;

    Coroutine zooming;

    /// <summary>
    /// The sum of all segment lengths: segments {0,1,2} and {10,11} give 5.
    /// </summary>
    int SolutionLength
    {

        get
        {

            byte[][] whole = (byte[][])PlayManager.level["solution"];

            int count = 0;

            for (int i = 0; i < whole.Length; i++)
            {

                count += whole[i].Length;

            }

            return count;


        }

    }

    /// <summary>
    /// The first entry of each segment, {0,10} for the example above, so every segment needs at
    /// least one entry.
    /// </summary>
    int[] StartBlockIdxes
    {

        get
        {

            List<int> idxes = new List<int>();

            byte[][] whole = (byte[][])PlayManager.level["solution"];

            for (int i = 0; i < whole.Length; i++)
            {

                idxes.Add(whole[i][0]);

            }

            return idxes.ToArray();

        }

    }


    bool IsStartBlock(int idx)
    {

        return Array.IndexOf(StartBlockIdxes,idx) >-1;

    }


    void Awake()
    {

        if (Instance == null)
        {

            Instance = GetComponent<PlayLogic>();

        }

    }

    void Start()
    {

    }

    public void Reset()
    {


        // Returns the path to its empty state; mouseButtonUp and playedOnDrag keep their values.
        prevIdx = -1;

        clickedIdxes = new List<int>();

        isClickingBlock = false;

        PlayEffectHandler.Instance.StartWaving();

    }

    public void StartLogic()
    {

        enableLogic = true;

    }

    public void StopLogic()
    {

        enableLogic = false;

    }


    void Update()
    {

        if (enableLogic)
        {

            if (PlayManager.MouseIsOnBlock)
            {

                if (Input.GetMouseButton(0))
                {

                    // ClickBlock runs before mouseButtonUp is cleared. On the first frame of a
                    // press it still sees the button as up, and on later frames of the same drag
                    // it sees it as down.
                    ClickBlock(PlayManager.BlockIdxOnMouse);


                    if (!isClickingBlock)
                        isClickingBlock = true;

                    mouseButtonUp = false;



                }
            }

        }

        if (!mouseButtonUp)
        {
            if (!Input.GetMouseButton(0))
            {

                // Releasing the button re-arms the fail sound for the next drag.
                mouseButtonUp = true;

                playedOnDrag = false;

            }

        }

    }

    private void ClickBlock(int blockIdx)
    {

        if (!IsIdxValid(blockIdx)) return;

        // prevIdx and the path are updated before the drawer and the clear check read them.
        prevIdx = blockIdx;

        ModifyClickedList(blockIdx);

        SendListToDrawer();

        CheckClear();

        // The ring hint hides as soon as the path has two blocks and shows again when it falls
        // back to one or none.
        if (clickedIdxes.Count > 1)
        {

            PlayEffectHandler.Instance.StopWaving();

        }
        else {

            PlayEffectHandler.Instance.StartWaving();

        }

    }

    bool playedOnDrag = false;

    bool IsIdxValid(int idx)
    {

        // Staying on the same block does nothing, so the frames of a held press do not repeat the
        // step.
        if (prevIdx == idx)
        {

            return false;

        }
        // IsFirstBlock also shows the start hint when another start block is pressed before the
        // path has two blocks.
        if (IsFirstBlock(idx))
        {

            return true;

        }

        if (IsNearBy(idx))
        {
            // Stepping from one start block straight onto another, other than the first one, is
            // refused with a bump and the fail sound.
            if (IsStartAfterStart(idx) && idx != StartBlockIdxes[0])
            {

                if (GetBlock(idx) != null)
                {

                    Scene.FindInChildren(GetBlock(idx), "bump").GetComponent<Animator>().SetTrigger("bump");

                }

                if (!playedOnDrag)
                {

                    BMSoundHelper.Play("9_mission_fail");

                    playedOnDrag = true;

                }

                return false;
            }
            if (clickedIdxes.Count > 1)
            {

                // Moving onto the second-to-last block is a step back and is always allowed.
                if (idx == clickedIdxes[clickedIdxes.Count - 2])
                {

                    return true;

                }

            }
            // Any other block already in the path counts only on the frame of a fresh press, and
            // ModifyClickedList then trims the path at it.
            if (clickedIdxes.Contains(idx))
            {

                return mouseButtonUp;

            }



        }
        else
        {


            // For a block not next to the previous one, only a fresh press on a block in the path
            // is accepted. So the checks below see only new neighboring blocks.
            if (clickedIdxes.Contains(idx))
            {


                return mouseButtonUp;

            }
            if (!clickedIdxes.Contains(idx))
            {

                return false;

            }



        }

        // A star can be entered only from a block whose color matches the star's.
        if (!IsValidForSpecialBlock(idx))
        {

            if (GetBlock(idx) != null) {

                Scene.FindInChildren(GetBlock(idx), "bump").GetComponent<Animator>().SetTrigger("bump");

            }

            PlayEffectHandler.Instance.ShowMessage();

            if (!playedOnDrag) {

                BMSoundHelper.Play("9_mission_fail");

                playedOnDrag = true;

            }

            return false;
        }

        // Entering a start block once every floor is filled is refused, and the player is pointed
        // to the reset button.
        if (IsStartBlockWithAllFloorFilled(idx))
        {

            if (GetBlock(idx) != null)
            {

                Scene.FindInChildren(GetBlock(idx), "bump").GetComponent<Animator>().SetTrigger("bump");

            }

            PlayEffectHandler.Instance.ShowMessage2();

            StartZoomingReset();

            if (!playedOnDrag)
            {

                BMSoundHelper.Play("9_mission_fail");

                playedOnDrag = true;

            }

            return false;

        }



        return true;


    }

    GameObject GetBlock(int idx) {

        for (int i = 0; i < blocks.childCount; i++) {

            var block = blocks.GetChild(i).gameObject;

            if (block.GetComponent<BlockProperty>().index == idx) {

                return block;

            }

        }

        return null;

    }

    bool IsFirstBlock(int idx)
    {

        if (IsStartButNotFirst(idx) && mouseButtonUp)
        {

            PlayEffectHandler.Instance.ShowMessage3();

        }


        // True only for the very first block of a path, and only when it is the first segment's
        // start.
        return prevIdx == -1 && idx == StartBlockIdxes[0];

    }

    bool IsStartButNotFirst(int idx)
    {

        return clickedIdxes.Count < 2 && idx != StartBlockIdxes[0]  && IsStartBlock(idx);

    }

    bool IsNearBy(int idx)
    {

        if (clickedIdxes.Count == 0) return false;

        int diff = idx - prevIdx;

        // && binds tighter than ||, so left and right neighbors must share a row of 8, while ±8 is
        // the block above or below. From 7, index 8 is refused but 15 is accepted.
        return (diff == 1 || diff == -1) && idx / 8 == prevIdx / 8 || diff == 8 || diff == -8;

    }

    bool IsStartAfterStart(int thisIdx)
    {


        if (clickedIdxes.Count < 1) return false;

        // This local prevIdx is the path's last entry, which can differ from the field after the
        // path was trimmed.
        int prevIdx = clickedIdxes[clickedIdxes.Count - 1];

        return IsStartBlock(thisIdx) && IsStartBlock(prevIdx);

    }

    bool IsValidForSpecialBlock(int idx)
    {

        List<int> starBlockIdxes = SpecialBlockHandler.StarBlockIdxes;

        if (starBlockIdxes == null)
        {

            return true;

        }

        for (int i = 0; i < starBlockIdxes.Count; i++)
        {

            if (starBlockIdxes[i] == idx)
            {


                // StarColorIdxes is read at the same position as StarBlockIdxes, so the two lists
                // must stay aligned.
                return CanStepOnStar(idx, SpecialBlockHandler.StarColorIdxes[i]);

            }

        }

        return true;
    }

    bool CanStepOnStar(int idx, int starColorIdx)
    {

        int prevIdx = clickedIdxes[clickedIdxes.Count - 1];

        return GetBlockColorIdx(prevIdx) == starColorIdx;

    }

    int GetBlockColorIdx(int idx)
    {

        // The color comes from the first entry in PlayManager.userTrackLog with that index, or -1
        // when there is none.
        List<BlockProperty> log = PlayManager.userTrackLog;

        for (int i = 0; i < log.Count; i++) { 

            if(log[i].index == idx)
            {

                return log[i].colorIdx;

            }

        }

        return -1;

    }

    void ModifyClickedList(int idx)
    {

        if (clickedIdxes.Contains(idx))
        {
            // Choosing the last block removes it; choosing an earlier one keeps it and drops
            // everything after it, so 4 turns [3,4,5,6] into [3,4].
            if (clickedIdxes.IndexOf(idx) == clickedIdxes.Count - 1)
            {

                clickedIdxes.Remove(idx);

            }
            else
            {

                int startIdx = clickedIdxes.IndexOf(idx) + 1;

                clickedIdxes.RemoveRange(startIdx, clickedIdxes.Count - startIdx);

            }




        }
        else
        {

            clickedIdxes.Add(idx);

        }

    }

    void SendListToDrawer()
    {

        PlayManager.boardDrawer.HandleHoverBlock(clickedIdxes);

    }



    void CheckClear()
    {

        // Levels opened from the editor are never cleared or flagged as filled here.
        if (PuzzlePlaySceneHandler.Instance.SendedFromEditor)
        {

            return;
        }

        if (IsClearCondition())
        {

            StopLogic();

            PlayManager.ClearLevel();

        }
        else if (IsAllFloorFilled()) {

            PlayEffectHandler.Instance.ShowMessage2();

            StartZoomingReset();

        }

    }

    void StartZoomingReset() {

        if (zooming != null)
        {

            StopCoroutine(zooming);

        }

        zooming = StartCoroutine(CoStartZoomingReset());

    }

    IEnumerator CoStartZoomingReset() {

        yield return new WaitForSeconds(0.5f);

        // After a 0.5 s pause, the reset button pulses three times from 1 to 1.2 and back, with
        // 0.3 s after each half, about 2.3 s in all.
        for (int i = 0; i < 3; i++) {

            Effect.Instance.ZoomInObject(reset, 1f, 1.2f, 0.1f);

            yield return new WaitForSeconds(0.3f);

            Effect.Instance.ZoomInObject(reset, 1.2f, 1f, 0.1f);

            yield return new WaitForSeconds(0.3f);

        }

    }

    public bool EndWithStartBlock()
    {

        // True when the path is one shorter than the solution and the last remaining index, in
        // solution order, is a start block.
        return clickedIdxes.Count == SolutionLength - 1 && IsStartBlock(RemainedIdxes.LastOrDefault(x => { return true; }));

    }

    public bool IsAllFloorFilled() {

        List<GameObject> Blocks = BoardDrawer.Instance.blocks;

        // Only "floor" and "star" blocks must be clicked; with none on the board, the result is
        // true.
        List<GameObject> floors = Blocks.FindAll(x => { return x.GetComponent<BlockProperty>().type.Equals("floor") || x.GetComponent<BlockProperty>().type.Equals("star"); });

        return floors.All(x => { return x.GetComponent<BlockProperty>().isClicked; });

    }

    public bool IsStartBlockWithAllFloorFilled(int idx) {

        return IsStartBlock(idx) && IsAllFloorFilled();

    }


    List<byte> RemainedIdxes
    {

        get
        {

            var whole = ((byte[][])PlayManager.level["solution"]).SelectMany(T => T).ToList();

            // The flattened solution minus every index in the path, kept in solution order.
            return whole.Where(x => { return !clickedIdxes.Contains(x); }).ToList();

        }

    }

    public bool IsClearCondition()
    {



        // A path wins when it is not empty, does not end on a start block, and its length equals
        // the total solution length. Which blocks it holds is not compared here.
        if (clickedIdxes.Count < 1) return false;

        if (IsStartBlock(clickedIdxes[clickedIdxes.Count - 1])) return false;

        if (clickedIdxes.Count != SolutionLength) return false;


        return true;

    }

    public bool IsConditionToZoomTipBtn()
    { //즉 스테이지 1의 0

        // AccessOpt.OnlyOnce for "zoomTip" is evaluated only when the pack index is 0.
        return (int)PlayManager.level["packIdx"] == 0 && AccessOpt.OnlyOnce("zoomTip");

    }



}
