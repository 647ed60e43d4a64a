// Console host: loads the scene "Main" on the engine stand-in and turns typed commands (one a line on
// stdin) into the player's input. Usage: dotnet run --project example -- [level]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

if (args.Length > 0) Game.LevelConfiguration.CurrentLevel = args[0];
SceneManager.LoadScene("Main");
Engine.RunFrames(5);

string line;
while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    var arg = words.Length > 1 ? words[1].Trim() : "";
    Console.WriteLine("> " + line.Trim());
    switch (words[0])
    {
        case "click": Click(arg, 0); break;
        case "right": Click(arg, 1); break;
        case "middle": Click(arg, 2); break;
        case "button": PressButton(arg); break;
        case "key":
            if (!Enum.TryParse(arg, true, out KeyCode key)) Console.WriteLine($"Unknown key '{arg}'.");
            else
            {
                Input.PressKey(key);
                Engine.Frame();
                Input.ReleaseKey(key);
                Engine.Frame();
            }
            break;
        case "hold":
        case "release":
            if (!Enum.TryParse(arg, true, out KeyCode heldKey)) Console.WriteLine($"Unknown key '{arg}'.");
            else
            {
                if (words[0] == "hold") Input.PressKey(heldKey);
                else Input.ReleaseKey(heldKey);
                Engine.Frame();
            }
            break;
        case "axis":
            // The name may contain spaces ("Mouse ScrollWheel"); the value is the last word.
            int space = arg.LastIndexOf(' ');
            if (space < 0 || !float.TryParse(arg[(space + 1)..], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                Console.WriteLine("Usage: axis NAME VALUE");
            else
            {
                Input.SetAxis(arg[..space].Trim(), value);
                Engine.Frame();
            }
            break;
        case "wait":
            if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) Engine.RunSeconds(seconds);
            else Console.WriteLine("Usage: wait SECONDS");
            break;
        case "frames":
            if (int.TryParse(arg, out var frames)) Engine.RunFrames(frames);
            else Console.WriteLine("Usage: frames N");
            break;
        case "find":
            foreach (var go in ActiveObjects().Where(go => PathOf(go).Contains(arg, StringComparison.OrdinalIgnoreCase)))
                Console.WriteLine(PathOf(go));
            break;
        case "texts":
            // Visible ones: enabled, not empty, not on an object whose renderer is switched off, and not
            // under a CanvasGroup faded out.
            foreach (var text in ActiveObjects().SelectMany(go => go.GetComponents<TMP_Text>())
                         .Where(t => t.enabled && !string.IsNullOrEmpty(t.text) && t.GetComponent<Renderer>()?.enabled != false && !FadedOut(t.transform)))
                Console.WriteLine($"{PathOf(text.gameObject)}: {text.text?.Replace("\n", "\\n")}");
            break;
        case "quit":
            return 0;
        default:
            Console.WriteLine($"Unknown command '{words[0]}'. Commands: click, right, middle, button, key, hold, release, axis, wait, frames, find, texts, quit.");
            break;
    }
}
return 0;

// The pointer moves to the collider's screen point (an object without one: its position) for a
// frame (mouse enter), then the button goes down for one frame and up the next.
void Click(string path, int button)
{
    var go = FindObject(path);
    var collider = go ? go.GetComponentInChildren<Collider>() : null;
    var camera = Camera.main;
    if (!go || !camera)
    {
        Console.WriteLine(!go ? $"No active object '{path}'." : "No main camera.");
        return;
    }
    Input.SetMousePosition(camera.WorldToScreenPoint(collider ? collider.bounds.center : go.transform.position));
    Engine.Frame();
    Input.PressMouseButton(button);
    Engine.Frame();
    Input.ReleaseMouseButton(button);
    Engine.Frame();
}

// A Button is clicked, a Toggle flipped, if it is active, enabled and interactable.
void PressButton(string path)
{
    var go = FindObject(path);
    Selectable selectable = go ? (Selectable)go.GetComponent<Button>() ?? go.GetComponent<Toggle>() : null;
    if (!selectable)
        Console.WriteLine(!go ? $"No active object '{path}'." : $"'{path}' is not a Button or Toggle.");
    else if (!selectable.enabled)
        Console.WriteLine($"'{path}' is disabled.");
    else if (!selectable.IsInteractable())
        Console.WriteLine($"'{path}' is not interactable.");
    else
    {
        try
        {
            if (selectable is Button b) b.onClick.Invoke();
            else if (selectable is Toggle toggle) toggle.isOn = !toggle.isOn;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        Engine.Frame();
    }
}

// An active object whose path is PATH or ends with /PATH; "PATH#2" is the second such object.
GameObject FindObject(string path)
{
    var hash = path.LastIndexOf('#');
    var index = hash > 0 && int.TryParse(path[(hash + 1)..], out var number) ? number - 1 : 0;
    if (hash > 0 && index >= 0) path = path[..hash];
    return ActiveObjects().Where(go => PathOf(go) == path || PathOf(go).EndsWith("/" + path)).Skip(index).FirstOrDefault();
}

IEnumerable<GameObject> ActiveObjects()
{
    IEnumerable<Transform> Below(Transform t) =>
        new[] { t }.Concat(Enumerable.Range(0, t.childCount).Select(t.GetChild).Where(c => c.gameObject.activeSelf).SelectMany(Below));
    return Engine.RootObjects.Where(r => r.activeSelf).SelectMany(r => Below(r.transform)).Select(t => t.gameObject);
}

bool FadedOut(Transform t) => t && (t.GetComponent<CanvasGroup>() is { enabled: true, alpha: <= 0f } || FadedOut(t.parent));

string PathOf(GameObject go) => go.transform.parent ? PathOf(go.transform.parent.gameObject) + "/" + go.name : go.name;

