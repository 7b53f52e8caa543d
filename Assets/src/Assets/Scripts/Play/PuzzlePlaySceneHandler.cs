/*
 * Runs the play scene's lifecycle: on entry it wires the scene components into PlayManager and
 * picks the level and its pack background, and on exit it clears those references. An editor
 * dictionary is played as is, a Vector2 carries pack and level indices, and anything else falls
 * back to the last played level. On a clear it plays the connect animation, queues the clear popup
 * and routes the player's choice. Moving on may first show a rate popup, then slides the board
 * out, loads the next level and brings the board back.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class PuzzlePlaySceneHandler : MonoBehaviour, IGameScene, IHandlerBase
{
    public static PuzzlePlaySceneHandler Instance;
    public bool SendedFromEditor = false;

    int prevPackIdx;
    [SerializeField] Transform BackGroundParent;
    [SerializeField] GameObject[] backgrounds;
    [SerializeField] BannerAnchor bannerAnchor;

    [SerializeField] GameObject starhere;

    [SerializeField] GameObject tuto0Guide;
    [SerializeField] GameObject tuto1Guide;
    [SerializeField] GameObject tuto2Guide;
    [SerializeField] GameObject finger;
    [SerializeField] GameObject hintBridge;
    [SerializeField] GameObject hintBridge2;
    [SerializeField] GameObject connectAnim;

    Coroutine goNextLevel;
    [SerializeField] Transform boardTrn;

    bool actForOnes;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = GetComponent<PuzzlePlaySceneHandler>();
        }
    }

    public void OnEnterScene(object level)
    {
        // ResetUI runs before anything is shown. AssignInstances must come before PlayLevel or
        // PlayReceivedLevel, which use those references.
        ResetUI();
        AssignInstances();
        CCQuest.Instance.StartChecking();
        CurrencyCounterOverlayHandler.SetActive(true);
        SendedFromEditor = false;
        if (level is IDictionary<string, object>)
        {
            // case for test code from Editor.
            GetBackground(0);
            // Editor levels always use the pack 0 background and skip the saved-level load and
            // tutorial check done by PlayLevel.
            PlayManager.PlayReceivedLevel((Dictionary<string, object>)level);
            SendedFromEditor = true;
        }
        else if (level.GetType() == typeof(Vector2))
        {
            Vector2 packLevelIdx = (Vector2)level;
            int packIdx = (int)packLevelIdx.x;
            int levelIdx = (int)packLevelIdx.y;
            GetBackground(packIdx);
            PlayManager.PlayLevel(packIdx, levelIdx);
        }
        else
        {
            // normal case for script
            Vector2 lastPlayedPackLevelIdx = PlayDataHandler.Instance.LoadLastPlayedLevel();
            int packIdx = (int)lastPlayedPackLevelIdx.x;
            int levelIdx = (int)lastPlayedPackLevelIdx.y;
            GetBackground(packIdx);
            PlayManager.PlayLevel(packIdx, levelIdx);
        }

        PlaySceneUIHandler.Instance.SetPoint(Player.Point);
        PlaySceneUIHandler.Instance.SetCoin(Player.Coin);

        // Marks today as visited under a "yyyy/MM/dd_visited" key, written only on the day's first
        // entry.
        if (PlayerPrefs.GetInt(string.Format("{0}_visited", 
            DateTime.Now.ToString("yyyy/MM/dd")), -1) == -1)
        {
            PlayerPrefs.SetInt(string.Format("{0}_visited", DateTime.Now.ToString("yyyy/MM/dd")), 1);
        }
    }

    private void GetBackground(int packIdx)
    {
        // Keeps the current background when the pack is unchanged. prevPackIdx starts at 0, so the
        // childCount check is what makes the first entry build one. backgrounds needs an entry for
        // every pack index.
        if (packIdx == prevPackIdx && BackGroundParent.childCount > 0) return;

        if (BackGroundParent.childCount > 0)
        {
            // Each call adds a single background, and only the first child is destroyed before the
            // new one is added.
            Destroy(BackGroundParent.GetChild(0).gameObject);
        }
        GameObject newBG = Instantiate(backgrounds[packIdx]);
        newBG.transform.parent = BackGroundParent;
        newBG.transform.localPosition = new Vector3(0, -0.5f, 0);
        prevPackIdx = packIdx;
    }

    public void OnDidEnterScene()
    {
        bannerAnchor.UpdatePosition();
    }

    void AssignInstances()
    {
        PlayManager.boardDrawer = BoardDrawer.Instance;
        PlayManager.logic = PlayLogic.Instance;
        PlayManager.dataHandler = PlayDataHandler.Instance;
        PlayManager.inputHandler = PlaySceneInputHandler.Instance;
        PlayManager.playScene = Instance;
        PlayManager.service = PlayManagerService.Instance;
        PlayManager.uiHandler = PlaySceneUIHandler.Instance;
    }

    public void OnLeaveScene()
    {
        ClearInstances();
        ResetUI();
    }

    /// <summary>
    /// Hides the tutorial guides and the finger by setting their colors to transparent white rather
    /// than deactivating them; the hint bridges are deactivated. Children are read by position:
    /// text at children 0 and 1 of each guide, plus a tk2dSprite at child 2 of tuto2Guide.
    /// </summary>
    void ResetUI() {
        // starhere needs descendants named "bg" and "txt", which are found even when inactive.
        FindInAllChildren(starhere, "bg").GetComponent<tk2dSprite>().color = new Color(1, 1, 1, 0);
        FindInAllChildren(starhere, "txt").SetActive(false);

        tuto0Guide.GetComponent<tk2dSprite>().color = new Color(1, 1, 1, 0);
        tuto0Guide.transform.GetChild(0).GetComponent<TMPro.TextMeshPro>().color = new Color(1, 1, 1, 0);
        tuto0Guide.transform.GetChild(1).GetComponent<TMPro.TextMeshPro>().color = new Color(1, 1, 1, 0);
        hintBridge.SetActive(false);

		tuto1Guide.GetComponent<tk2dSprite>().color = new Color(1, 1, 1, 0);
		tuto1Guide.transform.GetChild(0).GetComponent<TMPro.TextMeshPro>().color = new Color(1, 1, 1, 0);
		tuto1Guide.transform.GetChild(1).GetComponent<TMPro.TextMeshPro>().color = new Color(1, 1, 1, 0);
		hintBridge.SetActive(false);
        hintBridge2.SetActive(false);

		tuto2Guide.GetComponent<tk2dSlicedSprite>().color = new Color(1, 1, 1, 0);
		tuto2Guide.transform.GetChild(0).GetComponent<TMPro.TextMeshPro>().color = new Color(1, 1, 1, 0);
		tuto2Guide.transform.GetChild(1).GetComponent<TMPro.TextMeshPro>().color = new Color(1, 1, 1, 0);
		tuto2Guide.transform.GetChild(2).GetComponent<tk2dSprite>().color = new Color(1, 1, 1, 0);
        finger.GetComponent<tk2dSprite>().color = new Color(1, 1, 1, 0);
    }

    void ClearInstances()
    {
        PlayManager.boardDrawer = null;
        PlayManager.logic = null;
        PlayManager.dataHandler = null;
        PlayManager.inputHandler = null;
        PlayManager.service = null;
        PlayManager.uiHandler = null;
    }

    public void DoDataExchange()
    {
    }

    public void ClearLevel(Dictionary<string, object> clearInfo)
    {
        ResetUI();
        // ResetUI clears any tutorial overlays before the clear animation starts.
        StartCoroutine(CoShowClearPopup(clearInfo));
    }

    IEnumerator CoShowClearPopup(Dictionary<string, object> clearInfo)
    {
        yield return new WaitForSeconds(0.3f);
        BMSoundHelper.Play("18_connected_textpop", false, 0.3f);
        connectAnim.SetActive(true);

        yield return new WaitForSeconds(1.2f);

		// The callback gets the chosen button as a string. "replay" returns early: it hides
		// connectAnim itself and does not send the stage-end event below.
		Scene.QueuePopup("ClearPopup", clearInfo, input => {
            switch (input as string)
            {
                case "next":
                   	GoNextLevel();
                    break;
                case "level":
                    Scene.ChangeTo("LevelScene", PlayManager.level["packIdx"]);
                    break;
                case "replay":
                    PlayManager.Replay();
                    connectAnim.SetActive(false);
                    return;
                case "special":
                    // The special and package choices open a second popup and change scene only
                    // when that popup returns.
                    Scene.ShowPopup("SpLevelUnlockPopup", null, result => {
                        Scene.ChangeTo("LevelScene", PlayManager.level["packIdx"]);
                    });
                    break;
                case "package":
                    Scene.ShowPopup("PackageClearPopup", PlayManager.level["packIdx"], result => {
                        Scene.ChangeTo("PackageScene", null);
                    });
                    break;
                default:
                    break;
            }
			connectAnim.SetActive(false);
			DWATTHelper.endStageEvent(true, 1);
        });
        yield return null;
    }

    void GoNextLevel() {
        // The rate popup shows at level index 19, the 20th level, if the player has not rated and
        // has not seen it today. The exposure is stored as soon as the popup opens, and the move
        // to the next level waits for the popup to close.
        if (IsConditionToShowRatePopup())
        {
            Scene.ShowPopup("RatePopup", null, result =>
            {
                // Any running transition is stopped first, so two board slides do not overlap.
                if (goNextLevel != null) StopCoroutine(goNextLevel);
                goNextLevel = StartCoroutine(CoGoNextLevel());
            });
            PlayerPrefs.SetInt(string.Format("{0}_rateExposed", DateTime.Now.Date.ToString("yyyy/MM/dd")), 1);
            PlayerPrefs.Save();
        }
        else
        {
            if (goNextLevel != null) StopCoroutine(goNextLevel);
            goNextLevel = StartCoroutine(CoGoNextLevel());
        }
    }

    bool ExposedToday
    {
        get
        {
            return PlayerPrefs.GetInt(string.Format("{0}_rateExposed",
            DateTime.Now.Date.ToString("yyyy/MM/dd")), -1) == 1;
        }
    }

    bool IsConditionToShowRatePopup()
    {
        return PlayDataHandler.Instance.Rated() == false &&
            ExposedToday == false && 
            (int)PlayManager.level["levelIdx"] == 19;
    }

    IEnumerator CoGoNextLevel()
    {

        // Level index 44 is treated as the end of a pack, so pressing next there goes to the
        // package scene instead.
        if((int)PlayManager.level["levelIdx"] == 44)
        {
            Scene.ChangeTo("PackageScene", null);
            yield break;
        }
        PlayEffectHandler.Instance.ExitBoard();
        // Waits frame by frame until ExitBoard has moved the board past x = -15. If the board
        // never gets there, the coroutine keeps waiting.
        while (boardTrn.localPosition.x > -15f)
        {
            yield return new WaitForEndOfFrame();
        }
        // The next level is loaded only after the board has left, then EnterBoard and ReadyBoard
        // bring it back.
        ResetUI();
        PlayManager.PlayNextLevel();
        PlayEffectHandler.Instance.EnterBoard();
        PlayEffectHandler.Instance.ReadyBoard();
    }

    public void Pause()
    {
        Scene.ShowPopup("PausePopup", null, result =>
        {
            string input = result as string;
            // Quitting reports the stage as failed before leaving for the current pack's level
            // scene. Resume needs no action.
            if (input == "quit")
            {
				DWATTHelper.endStageEvent(false, 0);
                Scene.ChangeTo("LevelScene", PlayManager.level["packIdx"]);
            }
            else if (input == "resume")
            {
                // 뭐 딱히 할 거 없슴루~
            }
        });
    }

    void OnEscape()
    {
        Pause();
    }

    /// <summary>
    /// Searches go itself and all its descendants, inactive ones included, and returns the first
    /// object with exactly that name, or null.
    /// </summary>
    GameObject FindInAllChildren(GameObject go, string name)
    {
        Transform[] ts = go.GetComponentsInChildren<Transform>(true);
        foreach (Transform t in ts)
        {
            if (t.gameObject.name == name)
            {
                return t.gameObject;
            }
        }
        return null;
    }

    public void UpdateViewPosition()
    {
        bannerAnchor.UpdatePosition();
    }
}
