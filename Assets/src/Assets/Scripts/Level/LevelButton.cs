/*
 * A pooled level-select button shows a level's 1-based number, a coin icon and a status colour. On
 * click it passes its level index to the callback it was given, except that levels not yet
 * reachable are ignored unless cheats are on.
 */
using UnityEngine;
using TMPro;

public class LevelButton : BMRecycler
{
    /// <summary>
    /// The order matters because Init indexes bgColor by the enum value: 0 cleared, 1 current, 2
    /// locked.
    /// </summary>
    public enum STATUS
    {
        CLEARED,
        CURRENT_PLAY,
        WILL_PLAY
    }

    [SerializeField] TextMeshPro levelIdxLabel;
    [SerializeField] tk2dSprite coinIcon;
    [SerializeField] tk2dSprite backgroundImage;
    [SerializeField] Color[] bgColor;

    private int levelIdx;
    private STATUS status;

    private System.Action<int> OnClickEvent;

    public void Init(int levelIndex, STATUS _status, System.Action<int> onClickCallback)
    {
        status = _status;


        if (Calculation.IsCoinLevel(levelIndex) && status != STATUS.CLEARED)
        {
            coinIcon.gameObject.SetActive(true);
        }
        else
        {
            coinIcon.gameObject.SetActive(false);
        }

        // An uncleared first level always gets the current-play colour, whatever status was
        // passed.
        if (levelIndex == 0 && status != STATUS.CLEARED)
        {
            backgroundImage.color = bgColor[1];
        }
        else
        {
            backgroundImage.color = bgColor[(int)status];
        }

        levelIdx = levelIndex;
        levelIdxLabel.text = (levelIdx + 1).ToString();
        OnClickEvent = onClickCallback;
    }

    private void OnClickLevelButton()
    {
        // The tap sound plays even when the click is then ignored.
        BMSoundHelper.Play("16_button_tap_all", false);
        if (status == STATUS.WILL_PLAY && !Player.enableCheat)
        {
            return;
        }

        if(OnClickEvent != null)
        {
            OnClickEvent(levelIdx);
        }
    }
}
