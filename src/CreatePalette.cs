/*
 * Builds random color gradients into the palette texture from keyboard input. E and Q rebuild the
 * whole color list, while V, B, N and M reroll single entries. Each change repaints palette by
 * interpolating the list along y. P copies column 0 into the next column of savePalette, and X
 * writes savePalette to a PNG.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CreatePalette : MonoBehaviour
{
    public Texture2D palette;
    public Texture2D savePalette;
    private int savePaletteIndex;
    public int minColors;
    public int maxColors;
    public float minHueChange;
    public float maxHueChange;
    public float minSatChange;
    public float maxSatChange;
    public float minLightChange;
    public float maxLightChange;
    public float desaturationChance;
    List<Color> colors = new List<Color>();

    void Start()
    {
        savePaletteIndex = 0;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.V) && colors.Count > 4)
        {
            colors[3] = RandomColor();
            WritePalette();
        }

        if (Input.GetKeyDown(KeyCode.B) && colors.Count > 0)
        {
            colors[0] = RandomColor();
            // The last entry mirrors the first, so both ends of the gradient stay the same color.
            colors[colors.Count - 1] = colors[0];
            WritePalette();
        }

        if (Input.GetKeyDown(KeyCode.N) && colors.Count > 2)
        {
            colors[1] = RandomColor();
            WritePalette();
        }

        if (Input.GetKeyDown(KeyCode.M) && colors.Count > 3)
        {
            colors[2] = RandomColor();
            WritePalette();
        }

        if (Input.GetKeyDown(KeyCode.E))
        {
            colors.Clear();
            // Random.Range with ints excludes its maximum, hence the +1 so maxColors can be drawn.
            int newColors = Random.Range(minColors, maxColors + 1);
            for (int i = 0; i < newColors - 1; i++)
            {
                colors.Add(RandomColor());
            }
            // Closing with a copy of the first color makes the gradient end where it starts.
            colors.Add(colors[0]);

            WritePalette();
        }

        if (Input.GetKeyDown(KeyCode.Q))
        {
            colors.Clear();
            int newColors = Random.Range(minColors, maxColors + 1);
            Color col = RandomColor();
            // Each color is a random step from the previous one, so this palette drifts gradually;
            // the starting color itself is never stored.
            for (int i = 0; i < newColors - 1; i++)
            {
                col = ShiftColor(col);
                colors.Add(col);
            }
            colors.Add(colors[0]);

            WritePalette();
        }

        if (Input.GetKeyDown(KeyCode.P))
        {
            SavePalette();
        }

        if (Input.GetKeyDown(KeyCode.X))
        {
            byte[] data = savePalette.EncodeToPNG();
            // The PNG lands in the folder above Application.dataPath, named with the elapsed time
            // rounded to whole seconds.
            File.WriteAllBytes(Application.dataPath + "/../SavedTexture" + Mathf.Round(Time.time) + ".png", data);
        }
    }

    void WritePalette()
    {
        for (int x = 0; x < palette.width; x++)
        {
            for (int y = 0; y < palette.height; y++)
            {
                // norm runs from 0 up to just under 1, since y never reaches height.
                float norm = (float)y / palette.height;
                palette.SetPixel(x, y, InterpolateColorList(norm));
            }
        }

        palette.Apply();
    }

    void SavePalette()
    {
        for (int y = 0; y < palette.height; y++)
        {
            savePalette.SetPixel(savePaletteIndex, y, palette.GetPixel(0, y));
        }
        savePalette.Apply();
        // Advances the target column, wrapping to 0 after palette.width saves.
        savePaletteIndex = (int)Mathf.Repeat(savePaletteIndex + 1, palette.width);
    }

    Color InterpolateColorList(float normPos)
    {
        
        // Worked case: 5 colors at normPos 0.6 gives 4 * 0.6 = 2.4, so i1 = 2, i2 = 3 and
        // lerpAmount 0.4.
        float i1 = Mathf.Floor((colors.Count - 1) * normPos);
        float i2 = i1 + 1;
        if (i2 == colors.Count)
        {
            i2 = 0;
        }
        float lerpAmount = ((colors.Count - 1) * normPos) - i1;
        return Color.Lerp(colors[(int)i1], colors[(int)i2], lerpAmount);
    }

    Color ShiftColor(Color c)
    {
        ColorHSL hsl = c;
        // Mathf.Repeat wraps each channel into [0, 1), so a step past 1 lands near 0 instead of
        // clamping.
        hsl.h = Mathf.Repeat(hsl.h + Random.Range(-maxHueChange, maxHueChange), 1f);
        hsl.s = Mathf.Repeat(hsl.s + Random.Range(-maxSatChange, maxSatChange), 1f);
        hsl.l = Mathf.Repeat(hsl.l + Random.Range(-maxLightChange, maxLightChange), 1f);
        return hsl;
    }

    Color RandomColor()
    {
        Color c = ColorHelper.RandomColor(Random.Range(0f, 0.75f), Random.Range(0f, 0.7f));

        // About 15% of rerolled colors get zero saturation, turning them grey.
        if (Random.value < 0.15f)
        {
            ColorHSL hsl = c;
            hsl.s = 0;
            c = hsl;
        }

        return c;
    }
}
