/// <summary>
/// The game's log set-up. Init may be called on every scene start; it runs only once. Nothing in the
/// game reads the log, so there is nothing more to set up.
/// </summary>
public static class LogHandler
{
    private static bool _isInit;

    public static void Init()
    {
        if (_isInit)
        {
            return;
        }

        _isInit = true;
    }
}
