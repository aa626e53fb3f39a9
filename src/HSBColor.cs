/*
 * Converts a Color into hue, saturation and brightness and back, so a tint can be changed on one
 * axis and then rebuilt; a grey keeps hue 0 and saturation 0.
 */
using UnityEngine;

/// <summary>
/// A colour as hue, saturation and brightness (all 0..1) plus alpha.
/// </summary>
public struct HSBColor
{
    public float h, s, b, a;

    public HSBColor(Color c)
    {
        float max = Mathf.Max(c.r, Mathf.Max(c.g, c.b)), min = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
        float delta = max - min;
        h = 0;
        if (delta > 0)
        {
            // Hue is measured in sixths: a red maximum gives -1..1, green 1..3 and blue 3..5, so
            // pure green (0,1,0) gives 2 and then 2/6 ≈ 0.333.
            if (max == c.r) h = (c.g - c.b) / delta;
            else if (max == c.g) h = 2 + (c.b - c.r) / delta;
            else h = 4 + (c.r - c.g) / delta;
            h /= 6;
            if (h < 0) h += 1;
        }
        s = max > 0 ? delta / max : 0;
        b = max;
        a = c.a;
    }

    public Color ToColor()
    {
        // Any hue wraps into 0..1 first, so 1.25 falls in sector 1.
        float hh = (h - Mathf.Floor(h)) * 6;
        int sector = Mathf.FloorToInt(hh) % 6;
        float f = hh - Mathf.Floor(hh);
        float p = b * (1 - s), q = b * (1 - s * f), t = b * (1 - s * (1 - f));
        switch (sector)
        {
            case 0: return new Color(b, t, p, a);
            case 1: return new Color(q, b, p, a);
            case 2: return new Color(p, b, t, a);
            case 3: return new Color(p, q, b, a);
            case 4: return new Color(t, p, b, a);
            default: return new Color(b, p, q, a);
        }
    }
}
