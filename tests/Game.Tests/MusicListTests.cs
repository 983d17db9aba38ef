/*
 * Checks that a three-track MusicList starts on its first track, and that GetNext steps through
 * the rest and then wraps back to the first.
 */
using Xunit;

public class MusicListTests
{
    [Fact]
    public void GetNextGivesTheTracksInOrderAndWraps()
    {
        var first = new MusicItem();
        var second = new MusicItem();
        var third = new MusicItem();
        var list = new MusicList { music = new[] { first, second, third } };

        Assert.Same(first, list.GetCurrent());
        Assert.Same(second, list.GetNext());
        Assert.Same(third, list.GetNext());
        Assert.Same(first, list.GetNext());
    }
}
