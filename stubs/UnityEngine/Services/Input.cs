// Stand-in for Unity's Input: touches, keys and the gyroscope switch, fed by the host.
// Stand-in API (start program and tests):
//   Input.SimulateTouch(int fingerId, TouchPhase action, Vector2 position)  Began = finger down, Moved = move,
//                                                                           Ended or Canceled = finger up
//   Input.SimulateKey(KeyCode key, bool down)
// Fed events take effect at the start of the next frame (BeginFrame). As on a device, a touch shows Began for
// exactly one frame and Ended for exactly one frame, and a key is down/up for one frame. Moves fed between two frames
// add up into one Moved frame; an event that would otherwise change the same finger or key a second time in one frame
// (a move after a down, a lift after a move, a key up after its down) waits, with every event after it, for the next frame.
using System.Collections.Generic;
namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public enum KeyCode { None = 0, Escape = 27, A = 97, Q = 113 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
    }

    public static class Input
    {
        struct Fed
        {
            public bool isKey;
            public KeyCode key;
            public bool down;
            public int fingerId;
            public TouchPhase action;
            public Vector2 position;
        }

        static readonly List<Fed> fed = new List<Fed>();
        static readonly List<Touch> active = new List<Touch>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();
        static readonly Gyroscope gyroscope = new Gyroscope();

        public static Touch[] touches { get { return active.ToArray(); } }
        public static int touchCount { get { return active.Count; } }
        public static Touch GetTouch(int index) { return active[index]; }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
        public static Gyroscope gyro { get { return gyroscope; } }

        public static void SimulateTouch(int fingerId, TouchPhase action, Vector2 position)
        {
            fed.Add(new Fed { fingerId = fingerId, action = action, position = position });
        }

        public static void SimulateKey(KeyCode key, bool down)
        {
            fed.Add(new Fed { isKey = true, key = key, down = down });
        }

        // Called by the frame loop at the start of every frame (advances touch phases).
        // Called by Host.Reset: no finger or key is down any more.
        internal static void Reset()
        {
            fed.Clear();
            active.Clear();
            held.Clear();
            pressed.Clear();
            released.Clear();
        }

        internal static void BeginFrame()
        {
            Screen.BeginFrame();
            for (int i = active.Count - 1; i >= 0; i--)
            {
                Touch t = active[i];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    active.RemoveAt(i);
                    continue;
                }
                t.phase = TouchPhase.Stationary;
                t.deltaPosition = new Vector2(0f, 0f);
                active[i] = t;
            }
            pressed.Clear();
            released.Clear();
            int n = 0;
            while (n < fed.Count && Apply(fed[n]))
                n++;
            fed.RemoveRange(0, n);
        }

        // False when the event must wait for the next frame.
        static bool Apply(Fed e)
        {
            if (e.isKey)
            {
                if (e.down)
                {
                    if (held.Contains(e.key)) return true;
                    if (released.Contains(e.key)) return false;
                    held.Add(e.key);
                    pressed.Add(e.key);
                }
                else
                {
                    if (!held.Contains(e.key)) return true;
                    if (pressed.Contains(e.key)) return false;
                    held.Remove(e.key);
                    released.Add(e.key);
                }
                return true;
            }
            int i = active.FindIndex(a => a.fingerId == e.fingerId);
            if (i < 0)
            {
                // A move or lift of a finger that is not down is dropped.
                if (e.action == TouchPhase.Began)
                    active.Add(new Touch { fingerId = e.fingerId, phase = TouchPhase.Began, position = e.position, deltaPosition = new Vector2(0f, 0f) });
                return true;
            }
            Touch t = active[i];
            bool lift = e.action == TouchPhase.Ended || e.action == TouchPhase.Canceled;
            if (t.phase == TouchPhase.Began || t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled || (lift && t.phase == TouchPhase.Moved))
                return false;
            // A second down of a finger that is already down counts as a move.
            Vector2 d = t.deltaPosition;
            bool moved = e.position.x != t.position.x || e.position.y != t.position.y;
            t.deltaPosition = new Vector2(d.x + e.position.x - t.position.x, d.y + e.position.y - t.position.y);
            t.position = e.position;
            if (lift)
                t.phase = e.action;
            else if (moved)
                t.phase = TouchPhase.Moved;
            active[i] = t;
            return true;
        }
    }
}
