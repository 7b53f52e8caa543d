/*
 * Routes taps on the main menu by the tapped object's name, playing the tap sound first and then
 * going to a scene, opening a popup or flipping the A/B data set. The data-set choice lives in
 * PlayerPrefs under "DataSet", defaults to "A", and is shown on a label.
 */
using UnityEngine;
using TMPro;


public class MainSceneInputHandler : MonoBehaviour
{
    // Singleton
    public static MainSceneInputHandler Instance;

    [SerializeField] TextMeshPro dataSetTxt;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = GetComponent<MainSceneInputHandler>();
        }
    }

    void OnClick(tk2dUIItem item)
    {
        BMSoundHelper.Play("16_button_tap_all");
        switch (item.gameObject.name)
        {
            case "play":
                MainSceneHandler.Instance.GoPlayScene();
                break;

            case "leveleditor":
                MainSceneHandler.Instance.GoLevelEditor();
                break;

            case "Settings":
                Scene.ShowPopup("SettingPopup", null, null);
                break;            

            case "Store":
                Scene.ShowPopup("StorePopup", null, null);

                break;
            case "Achieve":
                // The quest trigger fires only while the quest is still open. The quest scene
                // receives "MainScene" as its parameter.
                if (!CCQuest.IsClear("TapQuest"))
                {
                    CCQuest.SetTrigger("TapQuest");                    
                }
                Scene.ChangeTo("QuestScene", "MainScene");
                break;

            case "ABTest":
                ToggleABTest();
                break;

            default:
                break;
        }
    }

    void ToggleABTest()
    {
        var testset = PlayerPrefs.GetString("DataSet", "A");
        // Any stored value other than "A", not just "B", switches back to "A".
        if (testset.Equals("A"))
        {
            testset = "B";
        }
        else
        {
            testset = "A";
        }

        // The data container is switched before the choice is saved and the label is refreshed.
        DataContainer<Data.Root>.SetPostfix(testset);
        PlayerPrefs.SetString("DataSet", testset);
        PlayerPrefs.Save();
        UpdateDataSetText();
    }

    public void UpdateDataSetText()
    {
        dataSetTxt.text = PlayerPrefs.GetString("DataSet", "A");
    }
}
