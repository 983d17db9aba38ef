// Test plumbing: a fresh engine with the game's scenes, then frames, taps, drags and keys fed as the start program does.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine is static: tests must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class GameRunner
{
    /// <summary>Resets the engine and the game's statics a new process starts with, registers the scenes, and
    /// loads the named scene (its Awakes have run; its Starts run on the next frame).</summary>
    public static void Load(string sceneName)
    {
        Host.Reset();
        // The game's random choices (guest order, tilts) are the same in every run.
        UnityEngine.Random.InitState(1);
        Screen.SetSize(2048, 1536, 264f);
        StartScreenLogic.IsComingFromRestaurant = false;
        FadeQuad.lastFadeColor = Color.white;
        // Init creates the persistent manager once per process; Host.Reset destroyed the last one.
        typeof(DeviceLockFilterManager).GetField("_isInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        SceneRegistry.RegisterAll();
        SceneManager.LoadScene(sceneName);
        Frames(1);
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n && !Host.quitRequested; i++)
        {
            Host.RunFrame();
        }
    }

    /// <summary>Runs frames until the condition holds (checked after each frame); false if it never did.</summary>
    public static bool Until(Func<bool> condition, int maxFrames)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            Host.RunFrame();
            if (condition())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>A finger down and up at a screen point (pixels, origin bottom-left): two frames.</summary>
    public static void Tap(float x, float y, int finger = 0)
    {
        Input.SimulateTouch(finger, TouchPhase.Began, new Vector2(x, y));
        Frames(1);
        Input.SimulateTouch(finger, TouchPhase.Ended, new Vector2(x, y));
        Frames(1);
    }

    /// <summary>Down at from, steps moves of equal length to to (one frame each), then up: steps + 2 frames.</summary>
    public static void Drag(Vector2 from, Vector2 to, int steps, int finger = 0)
    {
        Input.SimulateTouch(finger, TouchPhase.Began, from);
        Frames(1);
        for (int i = 1; i <= steps; i++)
        {
            Input.SimulateTouch(finger, TouchPhase.Moved, Vector2.Lerp(from, to, (float)i / steps));
            Frames(1);
        }
        Input.SimulateTouch(finger, TouchPhase.Ended, to);
        Frames(1);
    }

    /// <summary>A key pressed on one frame and released on the next.</summary>
    public static void Key(KeyCode key)
    {
        Input.SimulateKey(key, true);
        Frames(1);
        Input.SimulateKey(key, false);
        Frames(1);
    }
}
