/// <summary>
/// The game's log set-up, called on every scene start. Nothing in the game reads the log, so there is
/// nothing to set up.
/// </summary>
public static class LogHandler
{
    public static void Init()
    {
    }
}
