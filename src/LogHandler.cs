using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the most recent log lines in memory. Init may be called on every scene start; it hooks
/// the log only once.
/// </summary>
public static class LogHandler
{
    private const int MAX_LINES = 100;

    private static bool _isInit;
    private static readonly Queue<string> _recentLines = new Queue<string>();

    public static IEnumerable<string> RecentLines
    {
        get { return _recentLines; }
    }

    public static void Init()
    {
        if (_isInit)
        {
            return;
        }

        _isInit = true;
        Application.logMessageReceived += OnLogMessage;
    }

    private static void OnLogMessage(string message, string stackTrace, LogType type)
    {
        if (_recentLines.Count >= MAX_LINES)
        {
            _recentLines.Dequeue();
        }

        _recentLines.Enqueue(type == LogType.Exception ? message + "\n" + stackTrace : type + ": " + message);
    }
}
