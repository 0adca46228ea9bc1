using System;
using System.IO;
using Xunit;

public class HostTests
{
    // The start as the README gives it: the menu shows the currencies; the exit button and the
    // Escape key both fade out to the title, which is not part of this code, and the program ends.
    [Fact]
    public void StartShowsTheMenuAndExitReachesTheTitle()
    {
        string save = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N"));
        GameHost host = new GameHost(save, 1);
        Assert.Contains("scene: mainmenu", host.Flush());
        Assert.Matches(@"currencyReadouts: \d+", host.Do("show"));
        Assert.Equal("", host.Do("tap buttonExit"));
        Assert.Contains("scene: title", host.Do("wait 2"));
        Assert.True(host.ended);

        host = new GameHost(save, 1);
        Assert.Contains("unknown name", host.Do("tap nothingHere"));
        host.Do("key Escape");
        Assert.Contains("scene: title", host.Do("wait 2"));
        Assert.True(File.Exists(Path.Combine(save, "Slot0")));
    }
}
