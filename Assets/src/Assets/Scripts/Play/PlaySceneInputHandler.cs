/*
 * Routes taps on the play scene's tk2d buttons, by GameObject name, to the hint, reset and pause
 * actions. PlayManager switches them all off with DisableButton on a clear and back on with
 * EnableButton when a level is played or replayed.
 */
using UnityEngine;

public class PlaySceneInputHandler : MonoBehaviour
{
    public static PlaySceneInputHandler Instance;
    bool enableButton = true;

    public void DisableButton()
    {
        enableButton = false;
    }

    public void EnableButton()
    {
        enableButton = true;
    }

    void Awake()
    {
        if(Instance == null)
        {
            Instance = GetComponent<PlaySceneInputHandler>();
        }
    }

    void OnClick(tk2dUIItem item)
    {
        if (enableButton == false) return;
        BMSoundHelper.Play("16_button_tap_all", false, 1f);
        switch (item.gameObject.name)
        {
            case "hintBtn":
                PlayManager.OnClickHint();
                break;
            case "resetBtn":
                PlayManager.Replay();
                break;
            case "pauseBtn":
                // Pause is ignored while the quest overlay is showing.
                if (QuestOverlay.isShowing) return;
                PuzzlePlaySceneHandler.Instance.Pause();
                break;
        }
    }
}
