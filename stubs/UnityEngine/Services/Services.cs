// Stand-in for Unity's device services: Screen, Application, SystemInfo and QualitySettings (a handheld tablet).
// Stand-in API: Screen.SetSize(width, height, dpi) sets the display (default 2048x1536 at 264 dpi);
// Application.RaiseLowMemory() raises Application.lowMemory; the env var UNITY_STANDIN_DATA overrides
// Application.persistentDataPath.
using System;
using System.IO;
namespace UnityEngine
{
    public static class Screen
    {
        static int currentWidth = 2048, currentHeight = 1536;
        static float screenDpi = 264f;
        static bool resolutionPending;
        static int pendingWidth, pendingHeight;
        static bool pendingFullScreen;

        public static int width { get { return currentWidth; } }
        public static int height { get { return currentHeight; } }
        public static float dpi { get { return screenDpi; } }
        public static bool fullScreen { get; set; } = true;

        // As in Unity, the switch happens when the current frame is finished.
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            resolutionPending = true;
            pendingWidth = width;
            pendingHeight = height;
            pendingFullScreen = fullscreen;
        }

        public static void SetSize(int width, int height, float dpi)
        {
            currentWidth = width;
            currentHeight = height;
            screenDpi = dpi;
            // Dropping any pending SetResolution keeps the next frame's BeginFrame from
            // overwriting the size just set.
            resolutionPending = false;
        }

        internal static void BeginFrame()
        {
            if (!resolutionPending) return;
            resolutionPending = false;
            currentWidth = pendingWidth;
            currentHeight = pendingHeight;
            fullScreen = pendingFullScreen;
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public static class Application
    {
        public delegate void LowMemoryCallback();
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        // Set by Application.Quit; the frame loop's host stops when it is true.
        internal static bool quitRequested;

        public static event LowMemoryCallback lowMemory;
        public static event LogCallback logMessageReceived;

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.IPhonePlayer; } }
        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                // The variable is read on every call, so changing it mid-run moves the path,
                // unlike Unity's fixed per-app folder; PlayerPrefs then reloads from the new
                // place.
                string path = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit()
        {
            quitRequested = true;
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }

        public static void RaiseLowMemory()
        {
            LowMemoryCallback handler = lowMemory;
            if (handler != null) handler();
        }
    }

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    // An iPad Air.
    public static class SystemInfo
    {
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static string deviceModel { get { return "iPad4,1"; } }
        public static string graphicsDeviceName { get { return "Apple A7 GPU"; } }
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Both settings are plain stored values in this stub, which renders nothing.
        /// </summary>
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
    }
}
