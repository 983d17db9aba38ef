// The start: the host's part of the game. Filled by the start issue.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
