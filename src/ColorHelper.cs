using UnityEngine;

public static class ColorHelper
{
    /// <summary>
    /// A colour of random hue, drawn from UnityEngine.Random, with the given saturation and
    /// lightness.
    /// </summary>
    public static Color RandomColor(float saturation, float lightness)
    {
        return new ColorHSL(Random.value, saturation, lightness, 1f);
    }
}
