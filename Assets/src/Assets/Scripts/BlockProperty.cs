using UnityEngine;

public class BlockProperty : BMRecycler
{
    public int index;
    public string type;
    public int colorIdx;
    public int starColorIdx;
    public bool isClicked;

    void OnMouseEnter()
    {
        // BlockIdxOnMouse keeps the last index after exit; only MouseIsOnBlock turns false.
        PlayManager.MouseIsOnBlock = true;
        PlayManager.BlockIdxOnMouse = index;
    }

    void OnMouseExit()
    {
        PlayManager.MouseIsOnBlock = false;
    }
}
