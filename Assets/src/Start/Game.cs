using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

// The start: builds the data and the scenes, enters the splash and main scenes, then runs typed commands.
public static class Game
{
    const int framesAfterCommand = 5;

    public static void Boot()
    {
        // Static state is reset before anything else, so a second Boot starts from nothing.
        Engine.Reset();
        Scene.Reset();
        BMPool.Reset();
        QuestOverlay.isShowing = false;
        CCQuest.NewClearedHere = false;
        // The data is built before the data set is chosen and before the scenes are built, since
        // both load it.
        DataBuild.Build();
        DataContainer<Data.Root>.SetPostfix(PlayerPrefs.GetString("DataSet", "A"));
        Scenes.Build();
        Scene.ChangeTo("SplashScene", null);
        // The splash scene gets one frame before the main scene replaces it.
        Frames(1);
        Scene.ChangeTo("MainScene", null);
        Frames(framesAfterCommand);
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
        }
    }

    static IEnumerable<GameObject> Searched()
    {
        // Popup first, then the current scene, then the global objects; inactive or missing roots
        // are left out.
        return new[] { Scene.Get(Scene.PopupName), Scene.Get(Scene.Current), Scenes.Global }.Where(x => x != null && x.activeInHierarchy);
    }

    // Runs one command line and returns what it prints.
    public static string Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return "";
        }
        string arg = words.Length > 1 ? words[1] : null;
        switch (words[0])
        {
            case "click":
                var items = Searched().SelectMany(x => x.GetComponentsInChildren<tk2dUIItem>(false)).Where(x => x.name == arg && x.enabled).ToList();
                // N is 1-based among enabled items with that name, in search order.
                int n = words.Length > 2 ? int.Parse(words[2]) : 1;
                if (items.Count < n)
                {
                    return "no button " + arg + "\n";
                }
                items[n - 1].Click();
                break;
            case "drag":
                return Drag(words.Skip(1).Select(int.Parse).ToArray());
            case "key":
                // A single digit maps to its Alpha key, so "3" becomes Alpha3; anything else is
                // parsed as a KeyCode name.
                Input.PressKey(arg.Length == 1 && char.IsDigit(arg[0]) ? (KeyCode)Enum.Parse(typeof(KeyCode), "Alpha" + arg) : (KeyCode)Enum.Parse(typeof(KeyCode), arg));
                break;
            case "back":
                Scene.Escape();
                break;
            case "popup":
                if (Scene.PopupName == null)
                {
                    return "no popup\n";
                }
                Scene.ClosePopup(arg);
                break;
            case "wait":
                // Seconds are turned into frames; for example 0.5 at a deltaTime of 0.02 gives 25
                // frames.
                Frames((int)Math.Round(float.Parse(arg, CultureInfo.InvariantCulture) / Time.deltaTime));
                break;
            case "enable":
                var hidden = Scene.Get(Scene.Current).GetComponentsInChildren<Transform>(true).FirstOrDefault(x => x.name == arg);
                if (hidden == null)
                {
                    return "no object " + arg + "\n";
                }
                hidden.gameObject.SetActive(true);
                break;
            case "set":
                // The value is the rest of the line rejoined, so it may contain spaces.
                return SetField(arg, string.Join(" ", words.Skip(2)));
            case "show":
                return Show();
            default:
                return "commands: click NAME [N], drag I J ..., key K, back, popup RESULT, wait SECONDS, enable NAME, set SCRIPT.FIELD VALUE, show, quit\n";
        }
        // Only the commands that break out of the switch advance frames here; the rest return
        // first.
        Frames(framesAfterCommand);
        return "";
    }

    static List<BlockProperty> Blocks()
    {
        if (Scene.Current == "PuzzlePlayScene")
        {
            return BoardDrawer.Instance.blocks.Select(x => x.GetComponent<BlockProperty>()).ToList();
        }
        if (Scene.Current == "LevelEditorScene")
        {
            // In the level editor, the drawn path blocks sit under "occupied".
            var occupied = Scene.Get(Scene.Current).GetComponentsInChildren<Transform>(false).First(x => x.name == "occupied");
            return occupied.gameObject.GetComponentsInChildren<BlockProperty>(false).ToList();
        }
        return new List<BlockProperty>();
    }

    static string Drag(int[] indexes)
    {
        // The editor is dragged over the "board" blocks, since drawing starts on blocks that are
        // not yet occupied.
        var targets = Scene.Current == "LevelEditorScene"
            ? Scene.Get(Scene.Current).GetComponentsInChildren<Transform>(false).First(x => x.name == "board").gameObject.GetComponentsInChildren<BlockProperty>(false).ToList()
            : Blocks();
        foreach (int idx in indexes)
        {
            var block = targets.FirstOrDefault(x => x.index == idx);
            // An unknown index hovers nothing but still holds the button for its two frames.
            Input.Hover(block == null ? null : block.gameObject);
            Input.mouseButton = true;
            Frames(2);
        }
        Input.mouseButton = false;
        Frames(1);
        Input.Hover(null);
        Frames(framesAfterCommand);
        return "";
    }

    static object Parse(string value, Type type)
    {
        if (type == typeof(Color32))
        {
            // Colours are written "r.g.b", as in the colour sets, and are always opaque.
            byte[] rgb = value.Split('.').Select(byte.Parse).ToArray();
            return new Color32(rgb[0], rgb[1], rgb[2], 255);
        }
        return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    // Sets a public field of a script of the current scene and calls its OnValidate, as Unity's inspector does.
    static string SetField(string target, string value)
    {
        // "Script.field" or "Script.field[i]"; the split gives {Script, field, i, ""}.
        string[] parts = target.Split('.', '[', ']');
        var script = Scene.Get(Scene.Current).GetComponentsInChildren<MonoBehaviour>(true).FirstOrDefault(x => x.GetType().Name == parts[0]);
        var field = script == null ? null : Scenes.Field(script.GetType(), parts[1]);
        if (field == null)
        {
            return "no field " + target + "\n";
        }
        if (field.FieldType.IsArray)
        {
            // The array is cloned and assigned back, so the field gets a new array as an inspector
            // edit would give it.
            var array = (Array)((Array)field.GetValue(script)).Clone();
            array.SetValue(Parse(value, field.FieldType.GetElementType()), int.Parse(parts[2]));
            field.SetValue(script, array);
        }
        else
        {
            field.SetValue(script, Parse(value, field.FieldType));
        }
        Engine.Call(script, "OnValidate", null);
        Frames(framesAfterCommand);
        return "";
    }

    static string Describe(object value)
    {
        // Dictionaries are tested before IEnumerable because every IDictionary is also enumerable.
        if (value is IDictionary dict)
        {
            return "{" + string.Join(", ", dict.Keys.Cast<object>().Select(k => k + ": " + Describe(dict[k]))) + "}";
        }
        // Strings are enumerable, so they are excluded here to print as text rather than
        // characters.
        if (value is IEnumerable list && !(value is string))
        {
            return "[" + string.Join(", ", list.Cast<object>().Select(Describe)) + "]";
        }
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    static string Show()
    {
        var sb = new StringBuilder();
        sb.AppendLine("scene: " + Scene.Current);
        if (Scene.PopupName != null)
        {
            sb.AppendLine("popup: " + Scene.PopupName + " " + Describe(Scene.PopupParam));
        }
        if (Scene.Get(Scene.Overlay) != null && Scene.Get(Scene.Overlay).activeInHierarchy)
        {
            sb.AppendLine("overlay: " + Scene.Overlay + " " + Describe(Scene.OverlayParam));
        }
        sb.AppendLine("music: " + BMSoundHelper.bgm);
        foreach (GameObject root in Searched().Distinct())
        {
            ShowObject(root, sb);
        }
        var buttons = Searched().SelectMany(x => x.GetComponentsInChildren<tk2dUIItem>(false)).Where(x => x.enabled).Select(x => x.name);
        // Repeated names are counted; for example three "ok" buttons print as "ok x3".
        sb.AppendLine("buttons: " + string.Join(", ", buttons.GroupBy(x => x).Select(g => g.Count() > 1 ? g.Key + " x" + g.Count() : g.Key)));
        var blocks = Blocks();
        if (blocks.Count > 0)
        {
            ShowBoard(blocks, sb);
        }
        return sb.ToString();
    }

    static void ShowObject(GameObject go, StringBuilder sb)
    {
        // Blocks are shown by ShowBoard instead. hintBlock is always skipped, but hintBridge only
        // when it has a BMRecycler.
        if (!go.activeSelf || go.GetComponent<BlockProperty>() != null || go.name == "hintBlock" || go.name == "hintBridge" && go.GetComponent<BMRecycler>() != null)
        {
            return;
        }
        var tmp = go.GetComponent<TMPro.TextMeshPro>();
        if (tmp != null && tmp.color.a > 0f)
        {
            sb.AppendLine("  " + go.name + ": \"" + tmp.text + "\"");
        }
        var textMesh = go.GetComponent<TextMesh>();
        if (textMesh != null)
        {
            sb.AppendLine("  " + go.name + ": \"" + textMesh.text + "\"" + (textMesh.color.Equals(Color.white) ? "" : " colour " + textMesh.color));
        }
        var tk2dText = go.GetComponent<tk2dTextMesh>();
        if (tk2dText != null)
        {
            sb.AppendLine("  " + go.name + ": \"" + tk2dText.text + "\"");
        }
        var sprite = go.GetComponent<tk2dBaseSprite>();
        if (sprite != null && sprite.color.a > 0f)
        {
            sb.AppendLine("  " + go.name + (sprite.spriteName == null ? "" : " sprite " + sprite.spriteName) + (sprite.color.Equals(Color.white) ? "" : " colour " + sprite.color));
        }
        var bar = go.GetComponent<SlicedProgressBar>();
        if (bar != null)
        {
            sb.AppendLine("  " + go.name + ": " + bar.value.ToString("0.00", CultureInfo.InvariantCulture));
        }
        foreach (Transform child in Enumerable.Range(0, go.transform.childCount).Select(go.transform.GetChild))
        {
            ShowObject(child.gameObject, sb);
        }
    }

    // The board, top row first: type (S start, o floor, * star), colour index (- none), # on the path, h hint.
    static void ShowBoard(List<BlockProperty> blocks, StringBuilder sb)
    {
        var hints = new HashSet<int>();
        if (Scene.Current == "PuzzlePlayScene")
        {
            foreach (Transform hint in Scene.Get(Scene.Current).GetComponentsInChildren<Transform>(false).Where(x => x.name == "hintBlock"))
            {
                // Hint position to index, column plus 8 per row; for example two lengths right of
                // fixXStart and three above fixYStart gives 2 + 24 = 26.
                hints.Add((int)Math.Round((hint.localPosition.x - BoardDrawer.fixXStart) / BoardDrawer.fixLength)
                    + 8 * (int)Math.Round((hint.localPosition.y - BoardDrawer.fixYStart) / BoardDrawer.fixLength));
            }
        }
        sb.AppendLine("board:");
        for (int y = 7; y >= 0; y--)
        {
            sb.Append("  ");
            for (int x = 0; x < 8; x++)
            {
                var block = blocks.FirstOrDefault(b => b.index == y * 8 + x);
                if (block == null)
                {
                    sb.Append(" .. ");
                    continue;
                }
                // Stars without a colour index show their star colour instead.
                int color = block.colorIdx >= 0 ? block.colorIdx : block.type == "star" ? block.starColorIdx : -1;
                sb.Append(block.type == "start" ? 'S' : block.type == "star" ? '*' : 'o');
                sb.Append(color >= 0 ? color.ToString() : "-");
                // '#' (on the path) wins over 'h' (hint).
                sb.Append(block.isClicked ? '#' : hints.Contains(block.index) ? 'h' : ' ');
                sb.Append(' ');
            }
            sb.AppendLine();
        }
    }
}
