// Stand-ins for 2D Toolkit (tk2d) and TextMeshPro: plain components that hold what the scripts set.
// A click on a tk2dUIItem raises OnDown, OnUp, then sends its method with the item to its target.
using System;
using UnityEngine;

public class tk2dBaseSprite : Component
{
    public Color color { get; set; } = Color.white;
    public string spriteName { get; set; }
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
}

public class tk2dTextMesh : Component
{
    public string text { get; set; }
}

public class tk2dCamera : MonoBehaviour
{
    public float screenHeight = 12.8f;
    public Rect ScreenExtents { get { return new Rect { height = screenHeight }; } }
    public Camera ScreenCamera { get { return GetComponent<Camera>(); } }
}

public class tk2dUIScrollableArea : MonoBehaviour
{
    public GameObject contentContainer;
    public float ContentLength { get; set; }
    public float Value { get; set; }
    public float VisibleAreaLength { get; set; }
}

public class tk2dUIItem : MonoBehaviour
{
    public GameObject sendMessageTarget;
    public string SendMessageOnClickMethodName = "OnClick";
    public event Action OnDown;
    public event Action OnUp;

    public void Click()
    {
        if (OnDown != null)
        {
            OnDown();
        }
        if (OnUp != null)
        {
            OnUp();
        }
        sendMessageTarget.SendMessage(SendMessageOnClickMethodName, this);
    }
}

public class tk2dUIBaseItemControl : MonoBehaviour
{
    public tk2dUIItem uiItem;
}

namespace TMPro
{
    public class TextMeshPro : Component
    {
        public string text { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
