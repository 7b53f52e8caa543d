/*
 * Builds the level-select grid for one package. OnEnterScene takes the package index as a boxed
 * int, takes buttons from the pool, gives each a status based on its own and the previous level's
 * clear record, and lays them out five per row. It then sizes the scroll area, shrinks it by the
 * banner height when a banner is shown, and scrolls towards the last played level. OnLeaveScene
 * returns every button to the pool, so each entry rebuilds the grid from scratch. Clicking a level
 * opens the play scene with a (pack, level) vector.
 */
using System.Collections.Generic;
using UnityEngine;
using Data;

public class LevelSceneHandler : MonoBehaviour, IGameScene
{
    [SerializeField] tk2dCamera cam;
    [SerializeField] tk2dTextMesh packageName;
    [SerializeField] tk2dUIScrollableArea scrollArea;

    [SerializeField] float btnStartX;
    [SerializeField] float btnStartY;
    [SerializeField] float btnGapX;
    [SerializeField] float btnGapY;
    [SerializeField] float spLvGapY;

    private int packIndex;
    private List<LevelButton> buttons = new List<LevelButton>();
    /// <summary>
    /// Scroll positions chosen by MoveToLevelScroll: top, two intermediate points, bottom.
    /// </summary>
    private float[] levelScrollValue = { 0f, 0.4f, 0.7f, 1f };

    public void OnEnterScene(object packIdx)
    {
        CurrencyCounterOverlayHandler.SetActive(true);
        packIndex = (int)packIdx;
        
        var package = DataContainer<Root>.Data.packageTables[packIndex];
        packageName.text = package.name;

        // The clear record of the 40th level decides whether the extra levels beyond index 39 are
        // shown, so the package needs at least 40 levels.
        bool hasSpLv = package.levels[39].record.isClear;
        int levelNum = package.levels.Length;

        float yMax = 0f;
        // The content height is fixed: it is taller only when the extra levels are shown.
        if (hasSpLv)
        {
            yMax = 29.8f;
        }
        else
        {
            yMax = 27.8f;
        }

        bool isNextLvCleared = false;
        bool isPreLvCleared = true;
        for (int i = 0; i < levelNum; ++i)
        {
            // Five columns: level 12, for example, goes to column 2 of row 2.
            int indX = i % 5;
            int indY = i / 5;
            if (!hasSpLv && i == 40)
            {
                break;
            }
            LevelButton newButton = BMPool.GetItem<LevelButton>("LevelButton", scrollArea.contentContainer.transform);
            buttons.Add(newButton);

            // Status rule: a cleared level is CLEARED, an uncleared level whose predecessor is
            // cleared is CURRENT_PLAY, and any other level is WILL_PLAY. Level 0 counts as having
            // a cleared predecessor. For example, records clear, clear, no, no give CLEARED,
            // CLEARED, CURRENT_PLAY, WILL_PLAY.
            isNextLvCleared = package.levels[i].record.isClear;
            LevelButton.STATUS status = LevelButton.STATUS.CLEARED;
            if(isNextLvCleared)
            {
                status = LevelButton.STATUS.CLEARED;
            }
            else
            {
                if(!isPreLvCleared)
                {
                    status = LevelButton.STATUS.WILL_PLAY;
                }
                else
                {
                     if(isNextLvCleared)
                    {
                        status = LevelButton.STATUS.CLEARED;
                    }
                    else
                    {
                        status = LevelButton.STATUS.CURRENT_PLAY;
                    }
                }
            }
            
            
            newButton.Init(i, status, OnClickLevelButton);
            isPreLvCleared = isNextLvCleared;

            // The last five levels are positioned only when the extra levels are shown, and then
            // sit an extra spLvGapY lower.
            if(i < levelNum - 5)
            {
                newButton.transform.localPosition = new Vector3(btnStartX + btnGapX * indX, btnStartY - btnGapY * indY, -3f);
            }
            else if(hasSpLv)
            {
                newButton.transform.localPosition = new Vector3(btnStartX + btnGapX * indX, btnStartY - btnGapY * indY - spLvGapY, -3f);
            }
            
        }
        // The visible length adds the scroll area's own y offset to the camera height.
        scrollArea.VisibleAreaLength = cam.ScreenExtents.height + scrollArea.transform.localPosition.y;
        scrollArea.ContentLength = yMax;

        if (BannerAnchor.BannerActive)
        {
            float bannerHeightPx = AdManager.GetBannerHeightInPixel();
            float heightTake = BMCommon.BMTool.ConvertPixelToWorldLength(cam.ScreenCamera, bannerHeightPx);
            scrollArea.VisibleAreaLength -= heightTake;
        }

        if (!BMSoundHelper.IsPlaying("1_main_bgm"))
        {
            BMSoundHelper.PlayBGM("1_main_bgm");
        }

        MoveToLevelScroll((int)packIdx);
    }

    private void MoveToLevelScroll(int packIdx)
    {
        Vector2 onPlayedLv = PlayDataHandler.Instance.LoadLastPlayedLevel();
        // The vector holds x as the pack and y as the level. Another pack or a level below 5
        // scrolls to the top. Otherwise the scroll moves in bands of five, for example level 12
        // gives 0.7, and level 15 or later gives the bottom.
        if(packIdx != (int)onPlayedLv.x || onPlayedLv.y < 5f)
        {
            scrollArea.Value = levelScrollValue[0];
        }
        else if(onPlayedLv.y < 10)
        {
            scrollArea.Value = levelScrollValue[1];
        }
        else if(onPlayedLv.y < 15)
        {
            scrollArea.Value = levelScrollValue[2];
        }
        else
        {
            scrollArea.Value = levelScrollValue[3];
        }
    }

    public void OnLeaveScene()
    {
        int count = buttons.Count;
        for (int i = 0; i < count; ++i)
        {
            // Returning the buttons to the pool and clearing the list lets the next OnEnterScene
            // start from an empty list.
            BMPool.Abandon(buttons[i].gameObject);
        }
        buttons.Clear();
    }

    public void DoDataExchange()
    {
    }

    void OnEscape()
    {
        OnClickBackButton();
    }

    private void SetLevels()
    {

    }

    private void OnClickLevelButton(int idx)
    {
        Scene.ChangeTo("PuzzlePlayScene", new Vector2(packIndex, idx));
    }

    private void OnClickBackButton()
    {
        BMSoundHelper.Play("16_button_tap_all");
        Scene.ChangeTo("PackageScene", null);
    }
}
