/*
 * Drives the tutorial finger and hint visuals. It fades this object's own sprite in or out through
 * Effect over 0.1 seconds, shows or clears solution paths through PlayManager, and toggles two
 * hint bridge objects.
 */
using UnityEngine;

public class FingerAnim : MonoBehaviour
{
    [SerializeField] GameObject hintBridge;
    [SerializeField] GameObject hintBridge2;

    void ShowFinger()
    {
        Effect.Instance.GainColor("finger", gameObject, Color.white, 0.1f);
    }

    void HideFinger()
    {
        Effect.Instance.ChangeColor("finger", gameObject, new Color(1, 1, 1, 0), 0.1f);
    }

    void ShowSolution()
    {
        PlayManager.ShowSolution(0);
    }

    void ShowSolution2()
    {
        PlayManager.ShowSolution(1);
    }

    void HideSolution()
    {
        PlayManager.RemoveSolution();
    }

    void ShowBridge1()
    {
        // Only the first bridge gets its hint color, index 0, before it appears.
        BoardDrawer.Instance.SetHintObjColor(hintBridge.transform, 0);
        hintBridge.SetActive(true);
    }

    void ShowBridge2()
    {
        hintBridge2.SetActive(true);
    }

    void HideBridge()
    {
        hintBridge.SetActive(false);
        hintBridge2.SetActive(false);
    }
}
