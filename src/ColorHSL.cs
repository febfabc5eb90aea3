using UnityEngine;

/// <summary>
/// A colour as hue, saturation and lightness, each 0 to 1, with the alpha of the colour it came
/// from. Converts to and from Color both ways, by assignment or by cast.
/// </summary>
public struct ColorHSL
{
    public float h;
    public float s;
    public float l;
    public float a;

    public ColorHSL(float h, float s, float l, float a)
    {
        this.h = h;
        this.s = s;
        this.l = l;
        this.a = a;
    }

    public static implicit operator ColorHSL(Color c)
    {
        float max = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
        float min = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
        float l = (max + min) / 2f;
        // Grey: hue is undefined, so it is set to 0, and saturation is 0.
        if (max == min)
        {
            return new ColorHSL(0, 0, l, c.a);
        }

        float d = max - min;
        // Pure red (1, 0, 0): l is 0.5, d is 1, and s = 1 / (1 + 0) = 1.
        float s = l > 0.5f ? d / (2f - max - min) : d / (max + min);
        float h;
        if (max == c.r)
        {
            // Adding 6 turns a negative hue into the range 0 to 6 before the division by 6.
            h = (c.g - c.b) / d + (c.g < c.b ? 6f : 0f);
        }
        else if (max == c.g)
        {
            h = (c.b - c.r) / d + 2f;
        }
        else
        {
            h = (c.r - c.g) / d + 4f;
        }
        return new ColorHSL(h / 6f, s, l, c.a);
    }

    public static implicit operator Color(ColorHSL c)
    {
        if (c.s == 0)
        {
            return new Color(c.l, c.l, c.l, c.a);
        }

        float q = c.l < 0.5f ? c.l * (1f + c.s) : c.l + c.s - c.l * c.s;
        float p = 2f * c.l - q;
        // Red samples the hue a third ahead and blue a third behind. h 0, s 1, l 0.5 gives q 1 and
        // p 0, which returns (1, 0, 0).
        return new Color(HueToChannel(p, q, c.h + 1f / 3f), HueToChannel(p, q, c.h), HueToChannel(p, q, c.h - 1f / 3f), c.a);
    }

    static float HueToChannel(float p, float q, float t)
    {
        // Wraps shifted hues that fall below 0 or past 1.
        t = Mathf.Repeat(t, 1f);
        if (t < 1f / 6f)
        {
            return p + (q - p) * 6f * t;
        }
        if (t < 0.5f)
        {
            return q;
        }
        if (t < 2f / 3f)
        {
            return p + (q - p) * (2f / 3f - t) * 6f;
        }
        return p;
    }
}
