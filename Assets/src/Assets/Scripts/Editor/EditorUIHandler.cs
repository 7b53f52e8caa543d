/*
 * Drives the level editor's display: it shows the current pack name and 1-based level number,
 * tints the palette swatches from the level's colour set, moves the selection boxes over the
 * chosen colour or special block, and counts the placed blocks per colour. The level dictionary
 * must hold "packIdx" and "levelIdx" boxed as int and "colorSetIdx" boxed as byte, because the
 * casts unbox those exact types. ShowMessage slides a text banner in from the right, holds it,
 * slides it out to the left and then hides it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;

public class EditorUIHandler : MonoBehaviour {

    // Singleton
    public static EditorUIHandler Instance;

    [SerializeField] TextMesh packName;
    [SerializeField] TextMesh levelIdx;
    [SerializeField] TextMesh[] blockNumber;

    [SerializeField] GameObject message;
    [SerializeField] tk2dSprite[] colors;

    [SerializeField] Transform colorSelectBox;

    [SerializeField] Transform[] specialBlocks;
    [SerializeField] GameObject specialSelectBox;

    [SerializeField] GameObject SaveColorSetBtn;

    [SerializeField] GameObject occupied;

    Sequence seq;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = GetComponent<EditorUIHandler>();
        }
    }

    public void ApplyLevelToUi(Dictionary<string, object> level)
    {
        packName.text = EditorDataHandler.Instance.GetPackNameFromPacIdx((int)level["packIdx"]);
        levelIdx.text = ((int)level["levelIdx"] + 1).ToString();
        ApplyColorSet(level);
    }

    /// <summary>
    /// Requires colors to have at least as many sprites as the colour set has entries, since it
    /// indexes colors by the colour set's length.
    /// </summary>
    void ApplyColorSet(Dictionary<string, object> level)
    {
        Color32[] newColorSet = EditorDataHandler.Instance.GetColorSet((byte)level["colorSetIdx"]);
        for (int i = 0; i < newColorSet.Length; i++)
        {
            colors[i].color = newColorSet[i];
        }
    }

    public void SelectColor(int idx)
    {
        // Indices past the palette are ignored. Negative indices are not checked here.
        if (idx >= colors.Length)
        {
            return;
        }

        var pos = colors[idx].gameObject.transform.localPosition;
        colorSelectBox.localPosition = pos;
    }

    public void SelectStar(bool select)
    {
        // The star is always treated as specialBlocks[0], and select both positions and shows or
        // hides the box.
        var pos = specialBlocks[0].localPosition;
        specialSelectBox.transform.localPosition = pos;
        specialSelectBox.SetActive(select);
    }

    public void ShowSaveColorSetBtn()
    {
        SaveColorSetBtn.SetActive(true);
    }

    public void HideSaveColorSetBtn()
    {
        SaveColorSetBtn.SetActive(false);
    }

    public void ResetBlockNumber(Dictionary<string, object> level)
    {
        Color32[] tempColorSet = EditorDataHandler.Instance.GetColorSet((byte)level["colorSetIdx"]);
        int[] NumberOfColorBlocks = GetNumberOfColorBlocks();

        // blockNumber is laid out as slot 0 for the total, 1–6 for the per-colour counts and 7–12
        // for the swatches tinted with the colour set. It therefore needs 13 entries and the
        // colour set needs at least 6 colours.
        for (int i = 0; i < 6; i++)
        {
            // A zero count shows as blank. For example counts {2,0,1,0,0,0} fill slot 1 with "2"
            // and slot 2 with "" and give a total of "3".
            blockNumber[i + 1].text = NumberOfColorBlocks[i] > 0 ? NumberOfColorBlocks[i].ToString() : "";
            blockNumber[i + 7].color = tempColorSet[i];
        }
        blockNumber[0].text = NumberOfColorBlocks.Sum().ToString();
    }

    int[] GetNumberOfColorBlocks()
    {
        int[] numOfBlocks = new int[6] { 0, 0, 0, 0, 0, 0 };

        // Only active children of occupied that carry a BlockProperty are counted. Each colorIdx
        // must fall in 0–5 or the array index throws.
        for (int i = 0; i < occupied.transform.childCount; i++)
        {
            var BlockCompo = occupied.transform.GetChild(i).GetComponent<BlockProperty>();
            if (BlockCompo == null)
            {
                continue;
            }

            if(occupied.transform.GetChild(i).gameObject.activeSelf == false)
            {
                continue;
            }
            numOfBlocks[BlockCompo.colorIdx]++;
        }

        return numOfBlocks;
    }

    public void ShowMessage(string content)
    {
        message.GetComponent<tk2dTextMesh>().text = content;
        message.transform.localPosition = new Vector3(20f, 2f, -50f);
        message.SetActive(true);
        seq = new Sequence();
        // Timeline: the banner slides from x=20 to 0 between 0.25s and 0.5s. The appended 1s
        // interval holds it until 1.5s, then it slides to x=-20 by 1.75s, and the callback
        // appended at the end hides it.
        seq.Insert(0.25f, HOTween.To(message.transform, 0.25f, "localPosition", new Vector3(0f, 2f, -50f)));
        seq.AppendInterval(1f);
        seq.Insert(1.5f, HOTween.To(message.transform, 0.25f, "localPosition", new Vector3(-20f, 2f, -50f)));
        seq.AppendCallback(()=> { message.SetActive(false); });
        seq.Play();
        seq = null;
    }
}
