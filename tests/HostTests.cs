/*
 * Plays the built host end to end as a separate process, feeding it a frame script on standard
 * input and checking the scene and text lines it prints. Both runs share one temporary working
 * folder, so the second run starts with the player prefs file and any saved images the first run
 * left there. The first run uses no arguments and goes Launcher, Splash, Game. The second uses
 * "palette" and only reaches the Palette scene.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>The start, run as a new user runs it, with the README's example input.</summary>
public class HostTests
{
    [Fact]
    public void ReadmeExamplesPlayThroughToTheGameAndWriteAPalette()
    {
        string folder = Directory.CreateTempSubdirectory("host").FullName;
        try
        {
            // After the keys, the start text reads CONTINUE GAME instead of START GAME, which the
            // last expected line checks.
            string[] game = Run(folder, "", "wait 40\nclick LAUNCH\nwait 360\nclick START\nwait 90\nkey W 60\nkey Escape\nwait 90\n");
            Assert.Equal(new[]
            {
                "scene Launcher", "ResolutionText: 1920 X 1080", "AspectText: 16:9", "FullscreenText: FULLSCREEN",
                "scene Splash", "scene Game", "StartGameText: START GAME", "StartGameText: CONTINUE GAME"
            }, game);
            // Launching without changing anything still writes the default 1920 width to the prefs
            // file in the working folder.
            Assert.Contains("int ResolutionWidth 1920", File.ReadAllLines(Path.Combine(folder, "playerprefs.txt")));

            // The expected SavedTexture0.png fits a file name built from Time.time rounded, as
            // PaletteTests builds it, while that value is still 0 a few frames in.
            string[] palette = Run(folder, "palette", "key E\nwait 1\nkey P\nwait 1\nkey X\n");
            Assert.Equal(new[] { "scene Palette" }, palette);
            Assert.True(File.Exists(Path.Combine(folder, "SavedTexture0.png")));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    static string[] Run(string folder, string arguments, string input)
    {
        // The path is quoted so a base directory containing spaces stays one argument.
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" " + arguments)
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        using (Process host = Process.Start(start))
        {
            host.StandardInput.Write(input);
            // Closing input lets the host see the end of its script.
            host.StandardInput.Close();
            string output = host.StandardOutput.ReadToEnd();
            string errors = host.StandardError.ReadToEnd();
            // Two minutes in milliseconds. WaitForExit returns false on timeout, failing the test.
            Assert.True(host.WaitForExit(120000));
            Assert.Equal("", errors);
            Assert.Equal(0, host.ExitCode);
            // RemoveEmptyEntries drops the empty piece after the final newline.
            return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
