/*
 * Drives the game headless from standard input. Main loads the scene given by --scene, or 0, then
 * passes each line to Run until quit or end of input. Commands set key, mouse and UI state and
 * advance the engine one 1/60 s frame per input change. Show prints what a player would perceive:
 * visible texts, text meshes and locks with screen positions, playing audio, the 3×3 grids of the
 * character's faces, and the last frame's GUI texts.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part: builds scene 0 (the game) or 1 (the level creator), runs frames at
/// 1/60 s and turns typed commands, one a line, into keyboard, mouse and UI-button input.
/// </summary>
public static class Player
{
    public static void Main(string[] args)
    {
        int i = Array.IndexOf(args, "--scene");
        Start(i >= 0 ? int.Parse(args[i + 1]) : 0);
        string line;
        while ((line = Console.ReadLine()) != null && Run(line)) { }
    }

    public static void Start(int scene)
    {
        // Reset clears every object, kept templates included, so Start can be called again for a
        // fresh game.
        Engine.Reset();
        Engine.RegisterScene(0, Scenes.Game);
        Engine.RegisterScene(1, Scenes.LevelCreator);
        Time.deltaTime = 1 / 60f;
        Screen.width = 1280;
        Screen.height = 720;
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
        // This first frame after loading sends Start to every new active behaviour before their
        // first Update.
        Engine.Frame();
    }

    /// <summary>Runs one command; false on quit.</summary>
    public static bool Run(string line)
    {
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Split drops runs of spaces, so a blank line does nothing and costs no frame.
        if (w.Length == 0) return true;
        switch (w[0])
        {
            case "quit":
                return false;
            case "wait":
                // Seconds become frames at 60 a second, rounded: "wait 0.5" runs 30 frames and
                // "wait 0.001" runs none.
                for (int f = Mathf.RoundToInt(Number(w[1]) * 60); f > 0; f--) Engine.Frame();
                break;
            case "press":
                // The key is down for exactly one frame; the release is first seen in whatever
                // frame the next command runs.
                Input.SetKey(Key(w[1]), true);
                Engine.Frame();
                Input.SetKey(Key(w[1]), false);
                break;
            case "hold":
            case "release":
                // Unlike press, the key stays down across later frames until a release.
                Input.SetKey(Key(w[1]), w[0] == "hold");
                Engine.Frame();
                break;
            case "move":
                Mouse(w[1], w[2], false);
                break;
            case "click":
                // A click is two frames at one point, button down then up; a swipe is three: down
                // at the start, down at the end, then up at the end.
                Mouse(w[1], w[2], true);
                Mouse(w[1], w[2], false);
                break;
            case "swipe":
                Mouse(w[1], w[2], true);
                Mouse(w[3], w[4], true);
                Mouse(w[3], w[4], false);
                break;
            case "button":
                // The button's name is the rest of the line, so names with spaces work. An
                // exception in its handler is logged, and the frame still runs.
                Button button = Active<Button>(string.Join(" ", w.Skip(1)));
                if (button) Engine.Guard(button.onClick.Invoke);
                Engine.Frame();
                break;
            case "type":
                InputField field = Active<InputField>(w[1]);
                if (field) field.text = string.Join(" ", w.Skip(2));
                Engine.Frame();
                break;
            case "toggle":
                Toggle toggle = Active<Toggle>(w[1]);
                if (toggle) toggle.isOn = w[2] == "on";
                Engine.Frame();
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("unknown command: " + w[0]);
                break;
        }
        return true;
    }

    static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name); }

    static void Mouse(string x, string y, bool down)
    {
        Input.mousePosition = new Vector3(Number(x), Number(y), 0);
        Input.SetMouseButton(0, down);
        Engine.Frame();
    }

    static T Active<T>(string name) where T : Component
    {
        // Takes the first match, in creation order, that is active in the hierarchy. A missing one
        // is reported, and the command still runs its frame.
        T found = Engine.All<T>().FirstOrDefault(c => c.name == name && c.gameObject.activeInHierarchy);
        if (!found) Console.WriteLine("no active " + typeof(T).Name + " " + name);
        return found;
    }

    static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

    /// <summary>What a person would see: the visible texts, locks and GUI texts, and what plays.</summary>
    static void Show()
    {
        foreach (Text text in Engine.All<Text>())
            if (text.isActiveAndEnabled && text.text != "" && text.color.a > 0 && Visible(text.transform))
                Console.WriteLine(Path(text.transform) + ": " + text.text.Replace("\n", "/"));
        Camera cam = Camera.main;
        foreach (TextMesh mesh in Engine.All<TextMesh>())
            if (mesh.gameObject.activeInHierarchy && mesh.text != "" && mesh.color.a > 0)
                Console.WriteLine(Path(mesh.transform) + ": " + mesh.text.Replace("\n", "/") + At(cam, mesh.transform));
        foreach (SpriteRenderer sprite in Engine.All<SpriteRenderer>())
            if (sprite.gameObject.activeInHierarchy)
                Console.WriteLine(Path(sprite.transform) + ": [lock]" + At(cam, sprite.transform));
        foreach (AudioSource audio in Engine.All<AudioSource>())
            if (audio.isPlaying)
                Console.WriteLine(Path(audio.transform) + ": playing " + audio.clip.name);
        foreach (CharController cc in Engine.All<CharController>())
            if (cc.isActiveAndEnabled)
                foreach (GameObject face in new[] { cc.FrontFace, cc.RightFace, cc.TopFace })
                    Console.WriteLine(Path(face.transform) + ": " + Grid(face.transform, face == cc.FrontFace ? cc.transform : null));
        foreach (string text in GUI.frameTexts)
            Console.WriteLine("GUI: " + text);
    }

    /// <summary>A face's tiles, row 0 first: # rocks, S the ship, . empty, @ the character.</summary>
    static string Grid(Transform face, Transform character)
    {
        // Cells start as ?, so a position with no tile shows ?.
        char[] cells = new string('?', 9).ToCharArray();
        foreach (Transform tile in face)
            cells[Cell(tile)] = tile.tag == "Finish" ? 'S' : tile.tag == "Empty" ? '.' : '#';
        if (character) cells[Cell(character)] = '@';
        return string.Join("/", Enumerable.Range(0, 3).Select(i => new string(cells, i * 3, 3)));
    }

    static int Cell(Transform t)
    {
        // Local x from -1 to 1 gives columns 0 to 2, and local z from 1 to -1 gives rows 0 to 2;
        // for example x = 1, z = -1 gives 2 × 3 + 2 = 8.
        return Mathf.RoundToInt(1 - t.localPosition.z) * 3 + Mathf.RoundToInt(t.localPosition.x + 1);
    }

    static bool Visible(Transform t)
    {
        CanvasGroup group = t.GetComponent<CanvasGroup>();
        // Any CanvasGroup with alpha 0 on the object or above it hides it; a partly faded one
        // still counts as visible.
        return (!group || group.alpha > 0) && (t.parent == null || Visible(t.parent));
    }

    static string At(Camera cam, Transform t)
    {
        if (!cam) return "";
        Vector3 p = cam.WorldToScreenPoint(t.position);
        // Points behind the camera get no position; others are rounded to whole pixels, such as "
        // @ 640 360".
        return p.z > 0 ? string.Format(CultureInfo.InvariantCulture, " @ {0:0} {1:0}", p.x, p.y) : "";
    }
}
