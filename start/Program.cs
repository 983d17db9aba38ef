// The start: the host's part of the game. Registers the scenes, loads the first, runs frames at 60/s and feeds
// the touch screen and keys from standard input, one frame per line:
//   down X Y [finger] | move X Y [finger] | up [finger] | key NAME | wait N | # comment
// (screen pixels, origin bottom-left; finger 0 by default; up lifts the finger where it last was).
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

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

    static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }
}
