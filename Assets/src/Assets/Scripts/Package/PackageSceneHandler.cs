/*
 * Lists the packages as a vertical column with one extra button for the "Coming Soon" placeholder.
 * Buttons come from the pool on the first entry and are kept, because OnLeaveScene releases
 * nothing, so later entries re-initialise the same buttons. After layout the scroll area is sized,
 * reduced by any banner height, and scrolled to the package of the last played level. A click
 * opens the level scene only for opened packages unless cheats are on.
 */
using System.Collections.Generic;
using UnityEngine;
using Data;

public class PackageSceneHandler : MonoBehaviour, IGameScene
{
    [SerializeField] tk2dCamera cam;
    [SerializeField] tk2dUIScrollableArea scrollArea;

    [SerializeField] float btnX;
    [SerializeField] float btnStartY;
    [SerializeField] float btnGapY;

    private List<PackageButton> buttons = new List<PackageButton>();

    /// <summary>
    /// One scroll position per package index 0–8, which is why MoveToPackScroll sends indices above
    /// 8 to the bottom.
    /// </summary>
    private float[] scrollValue = { 0f, 0.13f, 0.26f, 0.39f, 0.52f, 0.64f, 0.77f, 0.9f, 1f };

    public void OnEnterScene(object param)
    {
        if (!BMSoundHelper.IsPlaying("1_main_bgm"))
        {
            BMSoundHelper.PlayBGM("1_main_bgm");
        }
        CurrencyCounterOverlayHandler.SetActive(true);
        int numOfButton = (DataContainer<Data.Root>.Data.packageTables.Length) + 1;
        
        // The content reserves two extra gaps beyond the buttons. With 8 packages, for example,
        // there are 9 buttons and yMax = btnGapY × 11 + btnStartY.
        float yMax = btnGapY * (numOfButton + 2) + btnStartY;
        bool isFirstTime = buttons.Count == 0;
        for (int i = 0; i < numOfButton; ++i)
        {
            PackageButton newButton;
            if (isFirstTime)
            {
                newButton = BMPool.GetItem<PackageButton>("PackageButton", scrollArea.contentContainer.transform);
                buttons.Add(newButton);
            }
            else
            {
                newButton = buttons[i];
            }
            newButton.Init(i, OnClickPackageButton);
            newButton.transform.localPosition = new Vector3(btnX, btnStartY - btnGapY * i, -2f);
        }
        scrollArea.VisibleAreaLength = cam.ScreenExtents.height + scrollArea.transform.localPosition.y;
        scrollArea.ContentLength = yMax;        

        if (BannerAnchor.BannerActive)
        {
            float bannerHeightPx = AdManager.GetBannerHeightInPixel();
            float heightTake = BMCommon.BMTool.ConvertPixelToWorldLength(cam.ScreenCamera, bannerHeightPx);
            scrollArea.VisibleAreaLength -= heightTake;
        }

        MoveToPackScroll();
    }

    private void MoveToPackScroll()
    {
        Vector2 onPlayedLv = PlayDataHandler.Instance.LoadLastPlayedLevel();
        if (onPlayedLv.x > 8) // New package in the future.
        {
            scrollArea.Value = 1f;
            return;
        }

        // When the last played level index is 44 and a later pack exists, the list scrolls to the
        // next pack. For example x=2, y=44 with 5 packs selects scrollValue[3], 0.39.
        if (onPlayedLv.y == 44 && onPlayedLv.x < PlayDataHandler.Instance.GetPackCount() - 1)
        {
            scrollArea.Value = scrollValue[(int)onPlayedLv.x + 1];
        }
        else
        {
            scrollArea.Value = scrollValue[(int)onPlayedLv.x];
        }
    }

    public void OnLeaveScene()
    {

    }

    public void DoDataExchange()
    {

    }

    void OnEscape()
    {
        Scene.ChangeTo("MainScene", null);
    }

    private void OnClickPackageButton(int idx)
    {
        // Locked packages ignore the tap silently, with no sound.
        if (Player.enableCheat || PlayDataHandler.Instance.IsPackOpened(idx))
        {
            BMSoundHelper.Play("16_button_tap_all");
            Scene.ChangeTo("LevelScene", idx);
        }
    }

    private void OnClickBackButton()
    {
        BMSoundHelper.Play("16_button_tap_all");
        Scene.ChangeTo("MainScene", null);
    }
}
