using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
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
        host.Do("key Escape");
        Assert.Contains("scene: title", host.Do("wait 2"));
        Assert.True(File.Exists(Path.Combine(save, "Slot0")));
    }

    // The Windows player: the left button clicks and drags, the right button sends the selected hero
    // to the ground under the cursor, S takes a screenshot.
    [Fact]
    public void TheWindowsPlayerIsPlayedByMouse()
    {
        string save = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N"));
        GameHost host = new GameHost(save, 1, RuntimePlatform.WindowsPlayer);
        Database db = GameObject.Find("DATABASE").GetComponent<Database>();
        db.tutorialMode = false;
        db.tutorialProgress = 300;
        Assert.Contains("scene: main", host.Do("tap buttonBattle") + host.Do("wait 1.5") + host.Do("tap pin0") + host.Do("wait 1") + host.Do("tap pin0") + host.Do("wait 7"));
        MotherBrain brain = UnityEngine.Object.FindObjectsOfType<MotherBrain>().First();
        Actor cedric = brain.actorList.First(a => a.name == "Cedric(Clone)");
        host.Do("tap Cedric");
        Assert.Same(cedric, brain.selectedHero);
        host.Do("rclick ground");
        host.Do("wait 3");
        Assert.True(Vector3.Distance(cedric.myTransform.position, Vector3.zero) < .5f);
        host.Do("key s");
        Assert.True(File.Exists("Screenshot.png"));
        File.Delete("Screenshot.png");

        db.tutorialProgress = 100;
        SceneManager.LoadScene("mainmenu");
        host.Do("wait 2");
        Assert.Equal(101, db.tutorialProgress);
        host.Do("swipe 960 540 960 540");
        host.Do("swipe 960 540 960 540");
        Assert.Equal(103, db.tutorialProgress);
        Player.Reset();
        Directory.Delete(save, true);
    }
}
