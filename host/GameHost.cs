/*
 * Drives the player through typed commands. The constructor resets Player, sets the save path,
 * platform, seed and a 1920x1080 screen, routes scene loads to Load and creates the database
 * before the first scene. Load builds the scene's layout and keeps its script's camera and the
 * union of its LayerMasks; Point, Tap and Show need both to turn names into screen points and
 * hits. Do parses one command and advances Player in 1/30 s frames through Frames. All text goes
 * into one buffer, which Flush returns and clears. Once ended is set, no further frame runs and Do
 * only flushes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The Unity player's part: creates the DATABASE object, loads the scenes the scripts ask for, runs
/// frames at a fixed step and turns typed commands into touches (on the Windows player, the mouse), keys
/// and on-screen keyboard input, then reports what the screen shows.
/// </summary>
public class GameHost
{
    /// <summary>
    /// Every wait, key, touch and the start advance the player only in steps of this size, so "wait
    /// 2" runs 60 frames.
    /// </summary>
    public const float frameTime = 1f / 30f;
    /// <summary>
    /// Set by a scene with no layout here or by quit; after that Frames runs nothing, Touch stops
    /// partway along its path and Do only flushes.
    /// </summary>
    public bool ended;
    readonly StringBuilder output = new StringBuilder();
    Camera cam;
    /// <summary>
    /// Union of every LayerMask field on the current scene's script, rebuilt by Load; Tap raycasts
    /// against it and Show lists only colliders on these layers.
    /// </summary>
    int masks;

    public GameHost(string saveDir, int seed, RuntimePlatform platform = RuntimePlatform.Android)
    {
        Player.Reset();
        Directory.CreateDirectory(saveDir);
        // Made absolute so the save path stays fixed however the working directory changes later.
        Application.persistentDataPath = Path.GetFullPath(saveDir);
        Application.platform = platform;
        // A fixed seed makes random outcomes repeat from run to run under the same commands.
        UnityEngine.Random.InitState(seed);
        Screen.SetResolution(1920, 1080, true);
        SceneManager.sceneLoader = Load;
        // The database must exist before mainmenu loads, because both layouts find it by name;
        // Instantiate would call it "DATABASE(Clone)", hence the rename.
        GameObject db = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("DATABASE"));
        db.name = "DATABASE";
        SceneManager.LoadScene("mainmenu");
        // The frame that loads the menu, then the player's first second.
        Frames(31);
    }

    void Load(string name)
    {
        MonoBehaviour script = null;
        // Cleared first, so a scene without a layout script, such as transfer, makes touches and
        // show report nothing instead of aiming with the previous scene's camera.
        cam = null;
        masks = 0;
        output.Append("scene: " + name);
        if (name == "mainmenu")
        {
            script = MenuLayout.Build(new SceneBuilder());
        }
        else if (name == "main")
        {
            script = BattleLayout.Build(new SceneBuilder());
        }
        else if (name == "transfer")
        {
            new GameObject("transfer").AddComponent<Transfer>();
        }
        else
        {
            output.Append(" (not part of this code: the program ends here)");
            ended = true;
        }
        output.AppendLine();
        if (script != null)
        {
            // Each LayerMask field is ORed in through its int conversion, so MainMenu's eight
            // one-layer masks on layers 9 to 16 give bits 9 to 16. A Camera field becomes cam, and
            // if there are several, the last one wins.
            foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.FieldType == typeof(LayerMask))
                {
                    masks |= (LayerMask)f.GetValue(script);
                }
                else if (f.FieldType == typeof(Camera))
                {
                    cam = (Camera)f.GetValue(script);
                }
            }
        }
    }

    void Frames(int n)
    {
        for (int i = 0; i < n && !ended; i++)
        {
            Player.Step(frameTime);
        }
    }

    /// <summary>What the start and the frames since the last command printed.</summary>
    public string Flush()
    {
        string s = output.ToString();
        output.Clear();
        return s;
    }

    /// <summary>Runs one typed command and returns what it printed.</summary>
    public string Do(string command)
    {
        // Empty entries are dropped, so extra spaces between arguments do no harm.
        string[] w = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || ended)
        {
            return Flush();
        }
        // Each branch returns an error text or null. The when guards send a wrong argument count
        // to the usage message. "type" keeps the raw text after its first five characters, so
        // "type hello world" types "hello world", and a bare "type" passes null, which cancels the
        // keyboard.
        string error = w[0] switch
        {
            "tap" when w.Length == 2 => Tap(w[1]),
            "drag" when w.Length == 3 => Drag(w[1], w[2]),
            "swipe" when w.Length == 5 => Swipe(w),
            "rclick" when w.Length == 2 => RightClick(w[1]),
            "key" when w.Length == 2 => Key(w[1]),
            "type" => Type(command.Trim().Length > 4 ? command.Trim().Substring(5) : null),
            "wait" when w.Length == 2 && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float s) => Wait(s),
            "pause" => Pause(true),
            "resume" => Pause(false),
            "show" => Show(),
            "quit" => Quit(),
            _ => "unknown command: " + command.Trim() + " (tap NAME, drag NAME NAME, swipe X1 Y1 X2 Y2, rclick NAME, key KEY, type TEXT, wait SECONDS, pause, resume, show, quit)",
        };
        if (error != null)
        {
            output.AppendLine(error);
        }
        return Flush();
    }

    string Wait(float seconds)
    {
        // Seconds round to whole frames: 1 second is 30 frames, 0.5 is 15.
        Frames((int)Math.Round(seconds / frameTime));
        return null;
    }

    string Pause(bool pause)
    {
        // Only the message is sent and no frame runs, so its effects appear after the next command
        // that advances time.
        Player.Broadcast("OnApplicationPause", pause);
        return null;
    }

    string Quit()
    {
        ended = true;
        return null;
    }

    string Key(string key)
    {
        string k = key.ToLowerInvariant();
        // Compared in lower case, so "Escape" and "escape" are the same key.
        if (!new[] { "escape", "l", "1", "2", "3", "4", "q", "w", "e", "s" }.Contains(k))
        {
            return "unknown key: " + key + " (Escape, L, 1-4, Q, W, E, S)";
        }
        Input.PressKey(k);
        Frames(1);
        return null;
    }

    string Type(string text)
    {
        // Text goes only into a keyboard the game has opened.
        TouchScreenKeyboard keyboard = TouchScreenKeyboard.current;
        if (keyboard == null)
        {
            return "no keyboard open";
        }
        if (text == null)
        {
            keyboard.Cancel();
        }
        else
        {
            keyboard.Type(text);
        }
        Frames(1);
        return null;
    }

    string Tap(string name)
    {
        string error = Point(name, out Vector2 p);
        if (error != null)
        {
            return error;
        }
        // The ray from the camera through the point must hit something on a scene mask layer
        // within 1000 units; it need not be the named object.
        if (!Physics.Raycast(cam.ScreenPointToRay(p), out _, 1000f, masks))
        {
            return "nothing to hit at " + name;
        }
        // Three equal points hold the finger still for three frames before Touch lifts it.
        Touch(new List<Vector2> { p, p, p });
        return null;
    }

    string Drag(string from, string to)
    {
        string error = Point(from, out Vector2 a);
        Vector2 b = Vector2.zero;
        // The second name is resolved only if the first succeeded, so the first error is the one
        // reported.
        error ??= Point(to, out b);
        if (error != null)
        {
            return error;
        }
        Touch(Stroke(a, b));
        return null;
    }

    string Swipe(string[] w)
    {
        float[] v = new float[4];
        for (int i = 0; i < 4; i++)
        {
            if (!float.TryParse(w[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
            {
                return "swipe needs four numbers (screen pixels): swipe X1 Y1 X2 Y2";
            }
        }
        // Raw screen pixels: no name lookup, no hit test and no camera needed.
        Touch(Stroke(new Vector2(v[0], v[1]), new Vector2(v[2], v[3])));
        return null;
    }

    // Press, move over ten frames, hold, release.
    static List<Vector2> Stroke(Vector2 a, Vector2 b)
    {
        // From (0,0) to (100,0): two frames at 0, then 10, 20 … 100, then two more at 100, which
        // is 14 points at one frame each.
        var path = new List<Vector2> { a, a };
        for (int i = 1; i <= 10; i++)
        {
            path.Add(a + (b - a) * (i / 10f));
        }
        path.Add(b);
        path.Add(b);
        return path;
    }

    // The right mouse button pressed and released over NAME.
    string RightClick(string name)
    {
        string error = Point(name, out Vector2 p);
        if (error != null)
        {
            return error;
        }
        // One point with button 1; on the touch platforms the button is ignored and this is a
        // one-frame touch.
        Touch(new List<Vector2> { p }, 1);
        return null;
    }

    // One finger (id 0) as a phone reports it, or on the Windows player a mouse button: held at each
    // point for a frame, then lifted.
    void Touch(List<Vector2> path, int button = 0)
    {
        bool mouse = Application.platform == RuntimePlatform.WindowsPlayer;
        foreach (Vector2 p in path)
        {
            if (ended)
            {
                break;
            }
            if (mouse)
            {
                Input.SetMouse(p, button, true);
            }
            else
            {
                Input.SetTouches(new Touch(0, p));
            }
            Frames(1);
        }
        if (mouse)
        {
            // The mouse is released where the cursor now is, the last point of the path.
            Input.SetMouse(Input.mousePosition, button, false);
        }
        else
        {
            Input.SetTouches();
        }
        // Two frames after lifting let scripts see the release before the next command.
        Frames(2);
    }

    static string Base(GameObject go)
    {
        // "(Clone)" is seven characters, so "Hero(Clone)" gives "Hero".
        return go.name.EndsWith("(Clone)") ? go.name.Substring(0, go.name.Length - 7) : go.name;
    }

    // Objects on screen now; NAME is the first of them with that name, NAME#2 the second ("(Clone)" may be left out).
    GameObject[] Live()
    {
        // The order follows Player.Objects, which fixes the #n numbering. Inactive objects are
        // left out, and so are objects whose aim point is off the screen or behind the camera.
        return Player.Objects.Where(g => g.activeInHierarchy && OnScreen(ScreenPoint(g))).ToArray();
    }

    static string Label(GameObject go, GameObject[] live)
    {
        string b = Base(go);
        // k counts the objects with the same base name that come before go in live, so the second
        // on-screen "heroslot1" is labelled "heroslot1#2".
        int k = live.TakeWhile(g => g != go).Count(g => Base(g) == b) + 1;
        return k == 1 ? b : b + "#" + k;
    }

    string Point(string name, out Vector2 point)
    {
        point = Vector2.zero;
        if (cam == null)
        {
            return "nothing to touch in this scene";
        }
        string[] parts = name.Split('#');
        int nth = 1;
        // A # suffix must be a whole number from 1 up; "pin3#0" and "pin3#x" count as unknown
        // names.
        if (parts.Length == 2 && (!int.TryParse(parts[1], out nth) || nth < 1))
        {
            return "unknown name: " + name;
        }
        // Matching the base or the full name makes both "Hero" and "Hero(Clone)" work; Skip picks
        // the nth match on screen.
        GameObject go = Live().Where(g => Base(g) == parts[0] || g.name == parts[0]).Skip(nth - 1).FirstOrDefault();
        if (go == null)
        {
            // Searching all objects, hidden ones included, separates names that exist but are not
            // visible from names that do not exist.
            bool known = Player.Objects.Any(g => Base(g) == parts[0] || g.name == parts[0]);
            return known ? name + " is not on screen" : "unknown name: " + name;
        }
        point = ScreenPoint(go);
        return null;
    }

    Vector3 ScreenPoint(GameObject go)
    {
        BoxCollider box = go.GetComponent<BoxCollider>();
        // Aims at the collider's centre when there is one, so a tap lands in the middle of a
        // button whose pivot lies elsewhere.
        Vector3 world = box == null ? go.transform.position : go.transform.TransformPoint(box.center);
        return cam.WorldToScreenPoint(world);
    }

    static bool OnScreen(Vector3 s)
    {
        return s.z >= 0f && s.x >= 0f && s.x <= Screen.width && s.y >= 0f && s.y <= Screen.height;
    }

    static string F(float v)
    {
        return v.ToString("0.0", CultureInfo.InvariantCulture);
    }

    /// <summary>The texts on screen, what a tap can hit, and in battle the actors.</summary>
    string Show()
    {
        if (cam == null)
        {
            return "nothing shown";
        }
        GameObject[] live = Live();
        var texts = new List<(Vector3, string)>();
        var taps = new List<(Vector3, string)>();
        foreach (GameObject go in live)
        {
            Vector3 s = ScreenPoint(go);
            TextMesh text = go.GetComponent<TextMesh>();
            MeshRenderer rend = go.GetComponent<MeshRenderer>();
            // A text counts only if its renderer is enabled, its colour is not fully transparent
            // and it is not empty; line breaks print as \n to keep one line per text.
            if (text != null && rend != null && rend.enabled && text.color.a > 0f && !string.IsNullOrEmpty(text.text))
            {
                texts.Add((s, "  " + Label(go, live) + ": " + text.text.Replace("\n", "\\n")));
            }
            BoxCollider box = go.GetComponent<BoxCollider>();
            Vector3 size = Vector3.Scale(box == null ? Vector3.zero : box.size, go.transform.lossyScale);
            // A tap target needs an enabled collider with nonzero width and height after scaling,
            // on a scene mask layer. It must also be the first thing a ray through its aim point
            // hits on its own layer, so a button covered by another on that layer is not listed.
            if (box != null && box.enabled && (masks & (1 << go.layer)) != 0 && size.x != 0f && size.y != 0f
                && Physics.Raycast(cam.ScreenPointToRay(s), out RaycastHit hit, 1000f, 1 << go.layer) && hit.transform == go.transform)
            {
                taps.Add((s, Label(go, live)));
            }
        }
        var sb = new StringBuilder("texts:\n");
        // Rows run top to bottom by y rounded to whole pixels, then left to right; the label
        // breaks ties, so equal positions sort the same way on every run.
        foreach (var t in texts.OrderBy(t => -Math.Round(t.Item1.y)).ThenBy(t => t.Item1.x).ThenBy(t => t.Item2, StringComparer.Ordinal))
        {
            sb.AppendLine(t.Item2);
        }
        sb.Append("tap:");
        foreach (var t in taps.OrderBy(t => -Math.Round(t.Item1.y)).ThenBy(t => t.Item1.x).ThenBy(t => t.Item2, StringComparer.Ordinal))
        {
            sb.Append(' ').Append(t.Item2);
        }
        sb.AppendLine();
        Actor[] actors = live.Select(g => g.GetComponent<Actor>()).Where(a => a != null && a.inUse).ToArray();
        if (actors.Length > 0)
        {
            sb.AppendLine("actors:");
            foreach (Actor a in actors)
            {
                Vector3 p = a.transform.position;
                sb.AppendLine("  " + Label(a.gameObject, live) + ": x " + F(p.x) + " z " + F(p.z) + ", health " + F(a.health) + "/" + F(a.stats.maxHealth));
            }
        }
        return sb.ToString().TrimEnd('\n');
    }
}
