/*
 * Runs four scripted tutorial sequences as coroutines on the play scene. Each sequence fades in a
 * guide and plays a finger animation, then waits until PlayManager.userTrackLog has an entry. It
 * then removes the shown solution and waits until PlayLogic reports the clear condition. Finally
 * it fades the guide out and saves a tutoNplayed flag in PlayerPrefs. Sequences 1 and 3 first
 * freeze play and buttons while zoomingAnim highlights blocks, and resume only after that
 * component calls EndZooming. CCQuest reads tuto2played and tuto3played for its tutorial quest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialMain : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; zoomingAnim reaches EndZooming through it.
    /// </summary>
    public static TutorialMain Instance;
    [SerializeField]
    private GameObject tuto0Guide, hintBridge, tuto2Guide, finger, tuto1Guide;
    [SerializeField]
    private Transform boardTrn;
    /// <summary>
    /// Reset to false before each zoom and set by EndZooming; the coroutines poll it every frame.
    /// </summary>
    private bool endZooming;
    [SerializeField]
    private GameObject hintBridge2;

    private void Awake()
    {
        Instance = GetComponent<TutorialMain>();
    }
    /// <summary>
    /// Filled by CoPlayTuto3 with board children whose BlockProperty type is "start".
    /// </summary>
    List<Transform> startblocks = new List<Transform>();
    public void PlayTuto1()
    {
        StartCoroutine(CoPlayTuto1());
    }

    private bool isKoreaAndDidntAgree()
    {
        return Application.systemLanguage == SystemLanguage.Korean && !BMConsent.IsTermsAgreed;
    }

    private bool isEUAndDidntAgree()
    {
        return PriveLio.Platform.IsEU() && !PriveLio.Platform.IsGDPRAgreed;
    }

    private IEnumerator CoPlayTuto1()
    {
        // Polls once per second until both consent conditions are false, so nothing below runs
        // while a consent prompt is still pending.
        while (isKoreaAndDidntAgree() || isEUAndDidntAgree()) { yield return new WaitForSeconds(1f); }
        endZooming = false;

        Effect.Instance.GainColor("tuto0guide", tuto0Guide, Color.white, 0.1f);
        tuto0Guide.transform.GetChild(0).GetComponent<TMPro.TextMeshPro>().color = Color.white;
        // Play logic, scene buttons and currency buttons stay off for the whole zoom, and all
        // three are turned back on after it.
        PlayLogic.Instance.enabled = false;
        PlaySceneInputHandler.Instance.DisableButton();
        Scene.SendMessage<CurrencyCounterOverlayHandler>("DisableBtn", null);
        // The board's first grandchild carries the zoom. StartAnim(3) ends after three addCount
        // calls and then calls EndZooming, which ends the wait below.
        boardTrn.GetChild(0).GetChild(0).GetComponent<zoomingAnim>().StartAnim(3);
        while (!endZooming)
        {
            yield return new WaitForEndOfFrame();
        }
        tuto0Guide.transform.GetChild(0).GetComponent<TMPro.TextMeshPro>().color = new Color(1, 1, 1, 0);
        PlayLogic.Instance.enabled = true;
        PlaySceneInputHandler.Instance.EnableButton();
        Scene.SendMessage<CurrencyCounterOverlayHandler>("EnableBtn", null);
        tuto0Guide.transform.GetChild(1).GetComponent<TMPro.TextMeshPro>().color = Color.white;
        Animator fingerAnim = finger.GetComponent<Animator>();
        fingerAnim.SetTrigger("start0");     
        // Waits until the track log holds at least one entry.
        while (PlayManager.userTrackLog.Count < 1)
        {
            yield return new WaitForEndOfFrame();
        }
        // Rebind resets the finger Animator to its initial state before the finger is faded out.
        fingerAnim.Rebind();
        PlayManager.RemoveSolution();
        Effect.Instance.ChangeColor("finger", finger, new Color(1, 1, 1, 0), 0.1f);
        while (!PlayLogic.Instance.IsClearCondition())
        {
            yield return new WaitForEndOfFrame();
        }
        Effect.Instance.ChangeColor("tuto0guide", tuto0Guide, new Color(1, 1, 1, 0), 0.1f);
        tuto0Guide.transform.GetChild(1).GetComponent<TMPro.TextMeshPro>().color = new Color(1, 1, 1, 0);
        // Saved only after the clear condition is met, so leaving the tutorial earlier leaves the
        // flag unset.
        PlayerPrefs.SetInt("tuto1played", 1);
        PlayerPrefs.Save();
    }

    public void PlayTuto2()
    {
        StartCoroutine(CoPlayTuto2());
    }
    private IEnumerator CoPlayTuto2()
    {
        // One-second delay before the guide appears. There is no zoom here and PlayLogic stays
        // enabled, but scene buttons stay off until the first track entry.
        yield return new WaitForSeconds(1f);
        PlaySceneInputHandler.Instance.DisableButton();
        Effect.Instance.ChangeColorForSliced("tuto2Guide", tuto2Guide, Color.white, 0.1f);
        tuto2Guide.transform.GetChild(0).GetComponent<TMPro.TextMeshPro>().color = Color.white;
        tuto2Guide.transform.GetChild(1).GetComponent<TMPro.TextMeshPro>().color = Color.white;
        Effect.Instance.GainColor("tuto2guideimg", tuto2Guide.transform.GetChild(2).gameObject, Color.white, 0.1f);
        Animator fingerAnim = finger.GetComponent<Animator>();
        fingerAnim.SetTrigger("start2");
        while (PlayManager.userTrackLog.Count < 1)
        {
            yield return new WaitForEndOfFrame();
        }
        fingerAnim.Rebind();
        PlayManager.RemoveSolution();
        PlaySceneInputHandler.Instance.EnableButton();
        Effect.Instance.ChangeColor("finger", finger, new Color(1, 1, 1, 0), 0.1f);
        while (!PlayLogic.Instance.IsClearCondition())
        {
            yield return new WaitForEndOfFrame();
        }
        // The second bridge hint is hidden only after the board meets its clear condition.
        hintBridge2.SetActive(false);
        Effect.Instance.ChangeColorForSliced("tuto2Guide", tuto2Guide, new Color(1, 1, 1, 0), 0.1f);
        tuto2Guide.transform.GetChild(0).GetComponent<TMPro.TextMeshPro>().color = new Color(1, 1, 1, 0);
        tuto2Guide.transform.GetChild(1).GetComponent<TMPro.TextMeshPro>().color = new Color(1, 1, 1, 0);
        Effect.Instance.GainColor("tuto2guideimg", tuto2Guide.transform.GetChild(2).gameObject, new Color(1, 1, 1, 0), 0.1f);

        // Read by CCQuest: with data set A this flag raises the ClearTuto quest.
        PlayerPrefs.SetInt("tuto2played", 1);
        PlayerPrefs.Save();
    }


    
    public void PlayTuto3()
    {
        StartCoroutine(CoPlayTuto3());
    }
    private IEnumerator CoPlayTuto3()
    {
        yield return new WaitForSeconds(1f);
        endZooming = false;
        Effect.Instance.GainColor("tuto1guide", tuto1Guide, Color.white, 0.1f);
        tuto1Guide.transform.GetChild(1).GetComponent<TMPro.TextMeshPro>().color = Color.white;
        PlayLogic.Instance.enabled = false;
        PlaySceneInputHandler.Instance.DisableButton();
        Scene.SendMessage<CurrencyCounterOverlayHandler>("DisableBtn", null);

        // Collects every board child whose BlockProperty type is "start". Each child must carry a
        // BlockProperty, and the two zoom calls below need at least two such blocks.
        for (int i = 0; i < boardTrn.childCount; i++)
        {
            if (boardTrn.GetChild(i).GetComponent<BlockProperty>().type.Equals("start"))
                startblocks.Add(boardTrn.GetChild(i));
        }
        startblocks[0].GetChild(0).GetComponent<zoomingAnim>().StartAnim(3);
        startblocks[1].GetChild(0).GetComponent<zoomingAnim>().StartAnim(3);
        // Both zooms share the single endZooming flag, so the wait ends as soon as the first of
        // the two finishes.
        while (!endZooming)
        {
            yield return new WaitForEndOfFrame();
        }
        tuto1Guide.transform.GetChild(1).GetComponent<TMPro.TextMeshPro>().color = new Color(1, 1, 1, 0);
        PlayLogic.Instance.enabled = true;
        PlaySceneInputHandler.Instance.EnableButton();
        Scene.SendMessage<CurrencyCounterOverlayHandler>("EnableBtn", null);
        // Short pause between hiding the first text and showing the second.
        yield return new WaitForSeconds(0.3f);
        tuto1Guide.transform.GetChild(0).GetComponent<TMPro.TextMeshPro>().color = Color.white;
        Animator fingerAnim = finger.GetComponent<Animator>();
        fingerAnim.SetTrigger("start");
        while (PlayManager.userTrackLog.Count < 1)
        {
            yield return new WaitForEndOfFrame();
        }
        fingerAnim.Rebind();
        // Hides the bridge hint as soon as the track log gets its first entry.
        hintBridge.SetActive(false);
        PlayManager.RemoveSolution();
        Effect.Instance.ChangeColor("finger", finger, new Color(1, 1, 1, 0), 0.1f);
 
        while (!PlayLogic.Instance.IsClearCondition())
        {
            yield return new WaitForEndOfFrame();
        }
        Effect.Instance.ChangeColor("tuto1guide", tuto1Guide, new Color(1, 1, 1, 0), 0.1f);
        tuto1Guide.transform.GetChild(0).GetComponent<TMPro.TextMeshPro>().color = new Color(1, 1, 1, 0);
        // With data set B, CCQuest uses this flag for the ClearTuto quest.
        PlayerPrefs.SetInt("tuto3played", 1);
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Called by zoomingAnim when its count target is reached; releases whichever coroutine is
    /// waiting in a zoom loop.
    /// </summary>
    public void EndZooming()
    {
        endZooming = true;
    }

    public void PlayTuto4()
    {
        StartCoroutine(CoPlayTuto4());
    }
    /// <summary>
    /// Follows the steps of CoPlayTuto2 but fires the start0 finger trigger, and scene buttons are
    /// never disabled.
    /// </summary>
    private IEnumerator CoPlayTuto4()
    {
        yield return new WaitForSeconds(1f);
        Effect.Instance.ChangeColorForSliced("tuto2Guide", tuto2Guide, Color.white, 0.1f);
        tuto2Guide.transform.GetChild(0).GetComponent<TMPro.TextMeshPro>().color = Color.white;
        tuto2Guide.transform.GetChild(1).GetComponent<TMPro.TextMeshPro>().color = Color.white;
        Effect.Instance.GainColor("tuto2guideimg", tuto2Guide.transform.GetChild(2).gameObject, Color.white, 0.1f);
        Animator fingerAnim = finger.GetComponent<Animator>();
        fingerAnim.SetTrigger("start0");
        while (PlayManager.userTrackLog.Count < 1)
        {
            yield return new WaitForEndOfFrame();
        }
        fingerAnim.Rebind();
        PlayManager.RemoveSolution();
        Effect.Instance.ChangeColor("finger", finger, new Color(1, 1, 1, 0), 0.1f);
        while (!PlayLogic.Instance.IsClearCondition())
        {
            yield return new WaitForEndOfFrame();
        }
        Effect.Instance.ChangeColorForSliced("tuto2Guide", tuto2Guide, new Color(1, 1, 1, 0), 0.1f);
        tuto2Guide.transform.GetChild(0).GetComponent<TMPro.TextMeshPro>().color = new Color(1, 1, 1, 0);
        tuto2Guide.transform.GetChild(1).GetComponent<TMPro.TextMeshPro>().color = new Color(1, 1, 1, 0);
        Effect.Instance.GainColor("tuto2guideimg", tuto2Guide.transform.GetChild(2).gameObject, new Color(1, 1, 1, 0), 0.1f);

        PlayerPrefs.SetInt("tuto4played", 1);
        PlayerPrefs.Save();
    }
}
