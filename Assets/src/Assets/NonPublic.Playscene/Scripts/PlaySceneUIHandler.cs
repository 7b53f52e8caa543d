/*
 * Sets the play scene's header texts, the pack name and the level number, through a static
 * Instance that each Awake overwrites. Point and coin updates go to
 * CurrencyCounterOverlayHandler's update calls.
 */
using UnityEngine;

using TMPro;

public class PlaySceneUIHandler : MonoBehaviour {

    public static PlaySceneUIHandler Instance;

    [SerializeField] TextMesh packName;

    [SerializeField] TextMeshPro levelNumber;

    void Awake() {

        Instance = GetComponent<PlaySceneUIHandler>();

    }

    public void SetPackName(string name) {

        packName.text = name;

    }


    public void SetLevelNumber(int num) {

        levelNumber.text = num.ToString();

    }

    public void SetPoint(int num)
    {

        CurrencyCounterOverlayHandler.UpdatePoint(true);


    }

    public void SetCoin(int num)
    {

        CurrencyCounterOverlayHandler.UpdateCoin(true);


    }

}
