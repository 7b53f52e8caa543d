using System.Collections;
using UnityEngine;

public class QuestOverlay : MonoBehaviour, IGameScene
{
    /// <summary>
    /// CCQuest reads this flag to hold back further clears. It stays true for the 2 s before the
    /// overlay hides itself.
    /// </summary>
    public static bool isShowing = false;
    [SerializeField]
    private TMPro.TextMeshPro questName;

    public void OnEnterScene(object brief)
    {
        questName.text = CCQuest.Get((string)brief).name;
        isShowing = true;
        StartCoroutine(CoHide());
    }

    private IEnumerator CoHide()
    {
        yield return new WaitForSeconds(2f);
        isShowing = false;
        gameObject.SetActive(false);
    }

    public void OnLeaveScene()
    {
    }

    public void DoDataExchange()
    {
    }
}
