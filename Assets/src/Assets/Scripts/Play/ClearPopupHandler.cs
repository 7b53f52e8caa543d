using System.Collections.Generic;
using UnityEngine;

public class ClearPopupHandler : MonoBehaviour, IGameScene
{
    public void OnEnterScene(object param)
    {
        // param must be a dictionary holding int values under "point" and "coin". The casts throw
        // otherwise.
        var clearInfo = (Dictionary<string, object>)param;
        PlayManager.GetPoint((int)clearInfo["point"]);
        PlayManager.GetCoin((int)clearInfo["coin"]);
    }

    public void OnLeaveScene()
    {
    }

    public void DoDataExchange()
    {
    }
}
