// The start: the host's part of the game. Registers the scenes, loads the first, runs frames at 60/s and feeds
// the touch screen and keys from standard input, one frame per line:
//   down X Y [finger] | move X Y [finger] | up [finger] | key NAME | click LABEL [N] | wait N | # comment
// (screen pixels, origin bottom-left; finger 0 by default; up lifts the finger where it last was; click presses the
// shown uGUI control of that label as the event system would, a dropdown choosing option N).
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        SceneRegistry.RegisterAll();
        SceneManager.LoadScene(0);
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("Scene loaded: " + scene.name);

        Dictionary<int, Vector2> fingers = new Dictionary<int, Vector2>();
        string line;
        while (!Host.quitRequested && (line = Console.ReadLine()) != null)
        {
            string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0 || p[0].StartsWith("#"))
            {
                continue;
            }
            int frames = 1;
            KeyCode key;
            switch (p[0])
            {
                case "down":
                case "move":
                    int finger = p.Length > 3 ? int.Parse(p[3]) : 0;
                    fingers[finger] = new Vector2(Number(p[1]), Number(p[2]));
                    Input.SimulateTouch(finger, p[0] == "down" ? TouchPhase.Began : TouchPhase.Moved, fingers[finger]);
                    break;
                case "up":
                    int lifted = p.Length > 1 ? int.Parse(p[1]) : 0;
                    Vector2 last;
                    fingers.TryGetValue(lifted, out last);
                    Input.SimulateTouch(lifted, TouchPhase.Ended, last);
                    fingers.Remove(lifted);
                    break;
                case "key":
                    if (!Enum.TryParse(p[1], true, out key))
                    {
                        Console.Error.WriteLine("Unknown key: " + p[1]);
                        continue;
                    }
                    // The release waits in the input queue for the next frame.
                    Input.SimulateKey(key, true);
                    Input.SimulateKey(key, false);
                    break;
                case "click":
                    // A last word that is a number is the dropdown's option.
                    int option;
                    string label = string.Join(" ", p, 1, p.Length - 1);
                    if (p.Length > 2 && int.TryParse(p[p.Length - 1], out option))
                    {
                        label = string.Join(" ", p, 1, p.Length - 2);
                    }
                    else
                    {
                        option = -1;
                    }
                    if (!Click(label, option))
                    {
                        Console.Error.WriteLine("No control to click: " + line);
                        continue;
                    }
                    break;
                case "wait":
                    frames = int.Parse(p[1]);
                    break;
                default:
                    Console.Error.WriteLine("Unknown input: " + line);
                    continue;
            }
            for (int i = 0; i < frames && !Host.quitRequested; i++)
            {
                Host.RunFrame();
            }
        }
        return 0;
    }

    /// <summary>What the UI event system does on a click (uGUI is not drawn here, so the control is named, not hit):
    /// the active Button of that label is clicked, the Toggle flipped, the Dropdown set to option. False if none is shown.</summary>
    public static bool Click(string label, int option = -1)
    {
        foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
        {
            if (button.name == label)
            {
                button.onClick.Invoke();
                return true;
            }
        }
        foreach (Toggle toggle in UnityEngine.Object.FindObjectsOfType<Toggle>())
        {
            if (toggle.name == label)
            {
                toggle.isOn = !toggle.isOn;
                return true;
            }
        }
        foreach (Dropdown dropdown in UnityEngine.Object.FindObjectsOfType<Dropdown>())
        {
            if (dropdown.name == label && option >= 0 && option < dropdown.options.Count)
            {
                dropdown.value = option;
                return true;
            }
        }
        return false;
    }

    static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }
}
