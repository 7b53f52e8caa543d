// Stand-ins for the maker's framework and services: the object pool, the scene and popup manager,
// the sound device, analytics, ads, consent, and the small helpers the scripts call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum RECYCLE_STATE
{
    PREPARED,
    IN_USE
}

public class BMRecycler : MonoBehaviour
{
    public RECYCLE_STATE State { get; set; }
}

// Prefabs registered by name; copies handed out in creation order, freed copies moved back on the next GetItem.
public static class BMPool
{
    static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    static readonly Dictionary<string, List<GameObject>> items = new Dictionary<string, List<GameObject>>();
    static readonly HashSet<GameObject> free = new HashSet<GameObject>();
    static readonly List<GameObject> abandoned = new List<GameObject>();
    static GameObject root;

    public static void Reset()
    {
        prefabs.Clear();
        items.Clear();
        free.Clear();
        abandoned.Clear();
        root = new GameObject("BMPool");
        root.SetActive(false);
    }

    public static void Register(string name, GameObject prefab)
    {
        prefabs[name] = prefab;
        items[name] = new List<GameObject>();
    }

    static GameObject Create(string name)
    {
        GameObject item = Engine.Clone(prefabs[name], root.transform);
        item.name = name;
        items[name].Add(item);
        free.Add(item);
        return item;
    }

    public static void WarmUpItem(string name, int count)
    {
        while (items[name].Count < count)
        {
            Create(name);
        }
    }

    public static GameObject GetItem(string name, Transform parent)
    {
        foreach (GameObject go in abandoned)
        {
            go.transform.SetParent(root.transform);
            free.Add(go);
        }
        abandoned.Clear();
        GameObject item = items[name].FirstOrDefault(x => free.Contains(x)) ?? Create(name);
        free.Remove(item);
        item.transform.SetParent(parent);
        item.SetActive(true);
        BMRecycler recycler = item.GetComponent<BMRecycler>();
        if (recycler != null)
        {
            recycler.State = RECYCLE_STATE.IN_USE;
        }
        return item;
    }

    public static T GetItem<T>(string name, Transform parent)
    {
        return GetItem(name, parent).GetComponent<T>();
    }

    public static void Abandon(GameObject go)
    {
        go.SetActive(false);
        abandoned.Add(go);
    }
}

public interface IGameScene
{
    void OnEnterScene(object param);
    void OnLeaveScene();
    void DoDataExchange();
}

public interface IHandlerBase
{
}

// Scenes, popups and overlays registered by name with their root object.
public static class Scene
{
    class Popup
    {
        public string name;
        public object param;
        public Action<object> callback;
    }

    static readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
    static readonly List<Popup> open = new List<Popup>();
    static readonly List<Popup> queued = new List<Popup>();
    public static string Current;
    public static string Overlay;
    public static object OverlayParam;

    public static string PopupName { get { return open.Count > 0 ? open[open.Count - 1].name : null; } }
    public static object PopupParam { get { return open.Count > 0 ? open[open.Count - 1].param : null; } }

    public static void Reset()
    {
        objects.Clear();
        open.Clear();
        queued.Clear();
        Current = Overlay = null;
        OverlayParam = null;
    }

    public static void Register(string name, GameObject root)
    {
        objects[name] = root;
    }

    public static GameObject Get(string name)
    {
        GameObject go;
        return name != null && objects.TryGetValue(name, out go) ? go : null;
    }

    static IGameScene Handler(string name)
    {
        GameObject go = Get(name);
        return go == null ? null : go.GetComponent<IGameScene>();
    }

    public static void ChangeTo(string name, object param)
    {
        if (Current != null)
        {
            Handler(Current).OnLeaveScene();
            Get(Current).SetActive(false);
        }
        Current = name;
        Get(name).SetActive(true);
        Handler(name).OnEnterScene(param);
        Get(name).SendMessage("OnDidEnterScene");
    }

    public static void ShowPopup(string name, object param, Action<object> callback)
    {
        Popup popup = new Popup { name = name, param = param, callback = callback };
        open.Add(popup);
        if (Get(name) != null)
        {
            Get(name).SetActive(true);
            Handler(name).OnEnterScene(param);
        }
    }

    public static void QueuePopup(string name, object param, Action<object> callback)
    {
        if (open.Count == 0)
        {
            ShowPopup(name, param, callback);
        }
        else
        {
            queued.Add(new Popup { name = name, param = param, callback = callback });
        }
    }

    // Closes the open popup with the result the player chose.
    public static void ClosePopup(object result)
    {
        Popup popup = open[open.Count - 1];
        open.Remove(popup);
        if (Get(popup.name) != null)
        {
            Handler(popup.name).OnLeaveScene();
            Get(popup.name).SetActive(false);
        }
        if (popup.callback != null)
        {
            popup.callback(result);
        }
        if (open.Count == 0 && queued.Count > 0)
        {
            Popup next = queued[0];
            queued.RemoveAt(0);
            ShowPopup(next.name, next.param, next.callback);
        }
    }

    public static void ShowOverlay(string name, object param)
    {
        Overlay = name;
        OverlayParam = param;
        Get(name).SetActive(true);
        Handler(name).OnEnterScene(param);
    }

    public static void SendMessage<T>(string method, object param) where T : Component
    {
        T target = Engine.Find<T>();
        if (target != null)
        {
            target.gameObject.SendMessage(method, param);
        }
    }

    public static GameObject FindInChildren(GameObject go, string name)
    {
        Transform found = go.GetComponentsInChildren<Transform>(false).FirstOrDefault(t => t.gameObject.name == name);
        return found == null ? null : found.gameObject;
    }

    // The back key.
    public static void Escape()
    {
        Get(Current).SendMessage("OnEscape");
    }
}

// The sound device: keeps the background music playing and logs each sound.
public static class BMSoundHelper
{
    public static string bgm;
    public static float VolumeBGM { get; set; } = 1f;

    public static bool IsPlaying(string name)
    {
        return bgm == name;
    }

    public static void Play(string name, bool loop = false, float volume = 1f)
    {
        Console.Error.WriteLine("sound: " + name);
    }

    public static void PlayBGM(string name, float fadeTime = 0f, bool loop = true, bool restart = true)
    {
        bgm = name;
        Console.Error.WriteLine("music: " + name);
    }
}

// Analytics: logs each event.
public static class DWATTHelper
{
    public static void logEvent(string name, string key, string value)
    {
        Console.Error.WriteLine(string.Format("event: {0} {1} {2}", name, key, value));
    }

    public static void startStageEvent(string stage)
    {
        Console.Error.WriteLine("event: start stage " + stage);
    }

    public static void endStageEvent(bool cleared, int result)
    {
        Console.Error.WriteLine(string.Format("event: end stage {0} {1}", cleared, result));
    }
}

// Ads: no banner is shown.
public static class AdManager
{
    public static float GetBannerHeightInPixel()
    {
        return 0f;
    }
}

public class BannerAnchor : MonoBehaviour
{
    public static bool BannerActive { get { return false; } }

    public void UpdatePosition()
    {
    }
}

// Consent: the terms are agreed and the player is not in the EU.
public static class BMConsent
{
    public static bool IsTermsAgreed { get { return true; } }
}

namespace PriveLio
{
    public static class Platform
    {
        public static bool IsGDPRAgreed { get { return true; } }

        public static bool IsEU()
        {
            return false;
        }
    }
}

namespace PriveLio.Diagnostics
{
    public static class Debugger
    {
        public static void Assert(bool condition)
        {
            if (!condition)
            {
                throw new InvalidOperationException("assertion failed");
            }
        }
    }
}

namespace BMCommon
{
    public static class BMTool
    {
        public const float pixelsPerUnit = 100f;

        public static float ConvertPixelToWorldLength(Camera camera, float pixel)
        {
            return pixel / pixelsPerUnit;
        }
    }
}

public static class Director
{
    public static DateTime StartTime = DateTime.Now;
}

public static class VersionManager
{
    public static string CurrentVersion { get { return typeof(VersionManager).Assembly.GetName().Version.ToString(3); } }
}

public class TextMeshProWrap<T>
{
    readonly TMPro.TextMeshPro text;
    readonly string format;
    T value;

    public TextMeshProWrap(TMPro.TextMeshPro text, T value, string format)
    {
        this.text = text;
        this.format = format;
        Value = value;
    }

    public T Value
    {
        get { return value; }
        set
        {
            this.value = value;
            text.text = string.IsNullOrEmpty(format) ? value.ToString() : string.Format(format, value);
        }
    }
}

public class SlicedProgressBar : MonoBehaviour
{
    public float value;

    public void Set(float rate)
    {
        value = rate;
    }
}

public static class AccessOpt
{
    // True once for each key, remembered in PlayerPrefs.
    public static bool OnlyOnce(string key)
    {
        if (PlayerPrefs.HasKey("AccessOpt." + key))
        {
            return false;
        }
        PlayerPrefs.SetInt("AccessOpt." + key, 1);
        return true;
    }
}

// Colour and zoom effects: set the colour of the object's sprite, sliced sprite, sprite renderer or material.
public class Effect : MonoBehaviour
{
    public static Effect Instance;

    void Awake()
    {
        Instance = this;
    }

    public void GainColor(string id, GameObject target, Color color, float duration)
    {
        tk2dBaseSprite sprite = target.GetComponent<tk2dBaseSprite>();
        SpriteRenderer spriteRenderer = target.GetComponent<SpriteRenderer>();
        Renderer renderer = target.GetComponent<Renderer>();
        if (sprite != null)
        {
            sprite.color = color;
        }
        else if (spriteRenderer != null)
        {
            spriteRenderer.color = color;
        }
        else if (renderer != null)
        {
            renderer.material = new Material { color = color };
        }
    }

    public void ChangeColor(string id, GameObject target, Color color, float duration)
    {
        GainColor(id, target, color, duration);
    }

    public void ChangeColorForSliced(string id, GameObject target, Color color, float duration)
    {
        GainColor(id, target, color, duration);
    }

    public void ZoomInObject(GameObject target, float from, float to, float duration)
    {
        target.transform.localScale = Vector3.one * to;
    }
}
