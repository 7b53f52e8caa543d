using UnityEngine;

public class CurrencyCounterOverlayHandler : MonoBehaviour
{
    public static CurrencyCounterOverlayHandler Instance;

    [SerializeField] private Counter pointCounter;
    [SerializeField] private Counter coinCounter;

    void Awake()
    {
        // Unlike the editor singletons, this always overwrites Instance, so the last Awake wins.
        Instance = GetComponent<CurrencyCounterOverlayHandler>();
        pointCounter.Init();
        coinCounter.Init();
    }

    /// <summary>
    /// The static methods need Instance to be set. Counters are refreshed without animation when
    /// the overlay is shown or hidden.
    /// </summary>
    public static void SetActive(bool active)
    {
        Instance.gameObject.SetActive(active);
        UpdatePoint(false);
        UpdateCoin(false);
    }

    public static void UpdatePoint(bool animate)
    {
        Instance.pointCounter.Set(Player.Point, animate);
    }

    public static void UpdateCoin(bool animate)
    {
        Instance.coinCounter.Set(Player.Coin, animate);
    }

    void DisableBtn()
    {
        SetButtons(false);
    }

    void EnableBtn()
    {
        SetButtons(true);
    }

    void SetButtons(bool enable)
    {
        foreach (tk2dUIItem item in gameObject.GetComponentsInChildren<tk2dUIItem>(true))
        {
            item.enabled = enable;
        }
    }
}
