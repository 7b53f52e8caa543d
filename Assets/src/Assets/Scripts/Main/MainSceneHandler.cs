/*
 * Runs the main menu scene. On entry it starts quest checking, hides the editor object, starts the
 * menu music if it is not already playing, plays the logo animation, shows the currency overlay,
 * refreshes the data-set label and records a per-day visit key in PlayerPrefs. It also shows the
 * quest notice when a quest was newly cleared. The logo tween is built once, kept alive and
 * restarted on each entry, then completed on leave. The Go methods move to other scenes with the
 * parameters those scenes expect, and the escape key opens an exit confirmation popup.
 */
using UnityEngine;
using DG.Tweening;


public class MainSceneHandler : MonoBehaviour, IGameScene {
    // Singleton
    public static MainSceneHandler Instance;

    [SerializeField] private Transform logoMask;
    [SerializeField] private tk2dSprite textConnect;

    [SerializeField] private GameObject levelEditor;
    /// <summary>
    /// Created on the first SetLogoAnimation and reused on later entries because auto-kill is off.
    /// </summary>
    private Sequence seq;

    [SerializeField] BannerAnchor bannerAnchor;
    [SerializeField] GameObject ABTest;

    [SerializeField] GameObject questNotice;

    string[] exitPopupContents = new string[4] { "Are you Sure?", "Wait, Don't leave!", "Stay", "Quit" };

    void Awake()
    {
        if (Instance == null)
        {
            Instance = GetComponent<MainSceneHandler>();
        }
    }
    
    public void DoDataExchange()
    {

    }

    public void OnDidEnterScene()
    {
        bannerAnchor.UpdatePosition();
    }

    void OnEscape()
    {
        Scene.ShowPopup("NoticePopup", exitPopupContents, (object result) =>
        {
            string resultString = result as string;
            // Only a "no" result quits the application. Every other result leaves the popup closed
            // with no action.
            switch (resultString)
            {
                case "x":
                    break;
                case "yes":
                    break;
                case "no":
                    Application.Quit();
                    break;
                default:
                    break;
            }
        });
    }

    public void OnEnterScene(object param)
    {
        CCQuest.Instance.StartChecking();
        levelEditor.SetActive(false);
        if (!BMSoundHelper.IsPlaying("1_main_bgm"))
        {
            BMSoundHelper.PlayBGM("1_main_bgm");
        }
        SetLogoAnimation();
        SetInfo();

        ABTest.SetActive(false);
        MainSceneInputHandler.Instance.UpdateDataSetText();

        // The key is the local date formatted yyyy/MM/dd plus "_visited". It is written as 1 only
        // when absent, detected by the -1 default.
        if (PlayerPrefs.GetInt(System.DateTime.Now.ToString("yyyy/MM/dd") + "_visited", -1) == -1)
        {
            PlayerPrefs.SetInt(System.DateTime.Now.ToString("yyyy/MM/dd") + "_visited", 1);
        }

        questNotice.SetActive(CCQuest.NewClearedHere);
    }

    public void OnLeaveScene()
    {
        if(seq != null)
        {
            // Completing jumps the logo animation to its end state instead of leaving it
            // mid-tween.
            seq.Complete();
        }
    }

    /// <summary>
    /// Passes the last played level as a (pack, level) vector, the same form LevelSceneHandler
    /// sends.
    /// </summary>
    public void GoPlayScene() { Scene.ChangeTo("PuzzlePlayScene", PlayDataHandler.Instance.LoadLastPlayedLevel()); }

    public void GoLevelScene()
    {
        int numOfPackages = DataContainer<Data.Root>.Data.packageTables.Length;
        int packIdx = 0;
        // Opens the first package that is not fully cleared, or package 0 when all of them are
        // cleared.
        for(int i = 0; i < numOfPackages; i++)
        {
            if(!DataContainer<Data.Root>.Data.packageTables[i].IsClear)
            {
                packIdx = i;
                break;
            }
        }
        Scene.ChangeTo("LevelScene", packIdx);
    }

    public void GoPackageScene() { Scene.ChangeTo("PackageScene", null); }
    public void GoLevelEditor() { Scene.ChangeTo("LevelEditorScene", null); }

    public void ShowSettingPopup()
    {
        Scene.QueuePopup("SettingPopup", null, (object input) =>
        {
            string inputString = input as string;
            switch (inputString)
            {
                case "togglesfx":
                    break;
                case "togglebgm":
                    break;
                case "contact":
                    break;
                case "store":
                    break;
                case "rate":
                    break;
                default:
                    break;
            }
        });
    }

    private void SetLogoAnimation()
    {
        // The text starts transparent so it fades in only after the mask has moved to x=7.1 over
        // one second.
        textConnect.color = new Color(1, 1, 1, 0);
        if (seq == null)
        {
            seq = DOTween.Sequence();
            seq.SetAutoKill(false);
            seq.Append(logoMask.DOLocalMoveX(7.1f, 1f));
            seq.Append(DOTween.To(() => textConnect.color, x => textConnect.color = x, Color.white, 1f));
            seq.Play();
        }
        else
        {
            // Restart(true) replays the kept sequence from the start, including any delay.
            seq.Restart(true);
        }

    }

    private void SetInfo()
    {
        CurrencyCounterOverlayHandler.SetActive(true);
    }
}
