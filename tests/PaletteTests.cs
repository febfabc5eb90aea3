/*
 * Exercises the palette tool, which is started alone in its own scene. Each key is held for one
 * frame and acts on the tool's palette texture. E fills a random gradient, Q and N change it, two
 * presses of P copy it into successive columns of the saved palette, and X writes a PNG file.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PaletteTests
{
    [Fact]
    public void Job16_PaletteToolMakesShiftsReplacesSavesAndExportsPalettes()
    {
        Play.Start(true);
        SceneManager.LoadNow(0);
        CreatePalette tool = Object.FindObjectsOfType<CreatePalette>()[0];
        Play.Frames(1);

        Play.Hold(KeyCode.E, 1);
        Texture2D palette = tool.palette;
        // Every column holds the same gradient.
        Assert.NotEqual(new Color(0, 0, 0, 0), palette.GetPixel(0, 0));
        Assert.Equal(palette.GetPixel(0, 20), palette.GetPixel(5, 20));
        Color random = palette.GetPixel(0, 0);

        Play.Hold(KeyCode.Q, 1);
        Assert.NotEqual(random, palette.GetPixel(0, 0));
        Color shifted = palette.GetPixel(0, 40);
        Play.Hold(KeyCode.N, 1);
        Assert.NotEqual(shifted, palette.GetPixel(0, 40));

        Play.Hold(KeyCode.P, 1);
        Play.Hold(KeyCode.P, 1);
        // Rows are sampled every 7 to keep the loop short.
        for (int y = 0; y < palette.height; y += 7)
        {
            Assert.Equal(palette.GetPixel(0, y), tool.savePalette.GetPixel(0, y));
            Assert.Equal(palette.GetPixel(0, y), tool.savePalette.GetPixel(1, y));
        }
        // Transparent black shows column 2 was untouched by the two saves.
        Assert.Equal(new Color(0, 0, 0, 0), tool.savePalette.GetPixel(2, 10));

        string file = Path.GetFullPath(Application.dataPath + "/../SavedTexture" + Mathf.Round(Time.time) + ".png");
        // Removing any stale file makes the read below prove this export.
        File.Delete(file);
        Input.SetKey(KeyCode.X, true);
        Play.Frames(1);
        // The key is released without another frame, so Time.time, and with it the name built
        // above, stays the same.
        Input.SetKey(KeyCode.X, false);
        byte[] png = File.ReadAllBytes(file);
        File.Delete(file);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[0..4]);
        // The width and height, big-endian, in the header chunk.
        Assert.Equal(8, png[19]);
        Assert.Equal(64, png[23]);
        Play.NoErrors();
    }
}
