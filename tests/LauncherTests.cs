/*
 * Drives the launcher scene through its buttons and reads its text fields. xUnit builds a new
 * instance for each test, so every test starts from a reset engine with scene 0 loaded and 40
 * frames run. The size list starts at the 1920 x 1080 desktop.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LauncherTests
{
    public LauncherTests()
    {
        Play.Start(false);
        SceneManager.LoadNow(0);
        Play.Frames(40);
    }

    [Fact]
    public void Job01_LauncherChoosesSizeAndModeThenLaunches()
    {
        Assert.Equal("1920 X 1080", Play.Text("ResolutionText"));
        Assert.Equal("16:9", Play.Text("AspectText"));
        Assert.Equal("FULLSCREEN", Play.Text("FullscreenText"));

        // One step back from 1920 x 1080 lands on 1600 x 900.
        Play.Click("PREVIOUS");
        Play.Click("FULLSCREEN");
        Assert.Equal("1600 X 900", Play.Text("ResolutionText"));
        Assert.Equal("WINDOWED", Play.Text("FullscreenText"));

        Play.Click("LAUNCH");
        Assert.Equal(1600, PlayerPrefs.GetInt("ResolutionWidth", 0));
        Assert.Equal(900, PlayerPrefs.GetInt("ResolutionHeight", 0));
        // The default of 1 means a 0 here shows that windowed mode was actually written.
        Assert.Equal(0, PlayerPrefs.GetInt("Fullscreen", 1));
        // Launching also applies the chosen size and mode to the screen before Splash is shown.
        Assert.True(Play.Until(() => Play.Scene == "Splash", 120));
        Assert.Equal(1600, Screen.width);
        Assert.Equal(900, Screen.height);
        Assert.False(Screen.fullScreen);
        Play.NoErrors();
    }

    [Fact]
    public void LauncherListsSizesByWidthWithAspectNamesAndClampsAtBothEnds()
    {
        List<string> shown = new List<string>();
        // Thirteen steps back are more than the list holds, so the view rests on the smallest
        // size.
        Play.Click("PREVIOUS");
        for (int i = 0; i < 12; i++)
        {
            Play.Click("PREVIOUS");
        }
        for (int i = 0; i < 10; i++)
        {
            shown.Add(Play.Text("ResolutionText") + " " + Play.Text("AspectText"));
            Play.Click("NEXT");
        }

        // The custom 2560 x 1440 is not smaller than the desktop, so it is left out; the three of
        // width 1280 may come in any order.
        Assert.Equal("800 X 600 4:3", shown[0]);
        Assert.Equal("1024 X 768 4:3", shown[1]);
        // The list holds eight sizes, indices 0 to 7.
        Assert.Equal(new HashSet<string> { "1280 X 720 16:9", "1280 X 1024 5:4", "1280 X 800 16:10" }, new HashSet<string>(shown.GetRange(2, 3)));
        Assert.Equal("1440 X 900 16:10", shown[5]);
        Assert.Equal("1600 X 900 16:9", shown[6]);
        Assert.Equal("1920 X 1080 16:9", shown[7]);
        // Indices 8 and 9 still show the largest size, so NEXT stops at the end.
        Assert.Equal("1920 X 1080 16:9", shown[9]);
    }
}
