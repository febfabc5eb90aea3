/*
 * Loads the splash scene directly and samples its fade: the blanker's alpha falls while the
 * sound's volume rises as 1 minus alpha. It holds fully shown, fades back out, then loads Game.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SplashTests
{
    [Fact]
    public void Job02_SplashFadesInWithItsSoundHoldsFadesOutAndLoadsTheNextScene()
    {
        Play.Start(false);
        SceneManager.LoadNow(1);
        CanvasGroup blanker = Object.FindObjectsOfType<CanvasGroup>()[0];
        AudioSource sound = Object.FindObjectsOfType<SplashScript>()[0].GetComponent<AudioSource>();

        Play.Frames(30);
        Assert.True(sound.isPlaying);
        Assert.InRange(blanker.alpha, 0.4f, 0.6f);
        // Compared to 4 decimal places.
        Assert.Equal(1 - blanker.alpha, sound.volume, 4);

        Play.Frames(60);
        Assert.Equal(0, blanker.alpha);
        Assert.Equal(1, sound.volume);
        Play.Frames(25);
        Assert.Equal(0, blanker.alpha);
        Play.Frames(30);
        Assert.InRange(blanker.alpha, 0.2f, 0.8f);
        Assert.Equal(1 - blanker.alpha, sound.volume, 4);

        Assert.True(Play.Until(() => Play.Scene == "Game", 100));
        Play.NoErrors();
    }
}
