using System;
using UnityEngine;

/// <summary>
/// The indexed palette the shaders read: Screens rows of Size colours. Screen 0 is the working
/// palette the scripts build each frame (Set, then the effects); Rotate, RotateSaturated,
/// ColorWipe and Water derive the other screens from it; Apply hands the result to the shaders.
/// </summary>
public static class ColorPalette
{
    public const int Size = 64;
    public const int Screens = 4;
    static readonly Color[][] screens = new Color[Screens][];
    static int indices = 2;
    static Texture2D texture;

    static ColorPalette()
    {
        for (int i = 0; i < Screens; i++) screens[i] = new Color[Size];
    }

    /// <summary>
    /// Copies a palette into a screen; entries it lacks become black.
    /// </summary>
    public static void Set(Color[] palette, int screen)
    {
        for (int i = 0; i < Size; i++) screens[screen][i] = i < palette.Length ? palette[i] : Color.black;
    }

    public static void Set(Color color, int index)
    {
        screens[0][index] = color;
    }

    public static Color Sample(int index, int screen = 0)
    {
        return screens[screen][index];
    }

    public static void Lerp(Color color, float t, int index)
    {
        screens[0][index] = Color.Lerp(screens[0][index], color, t);
    }

    public static void Add(Color color, int screen = 0)
    {
        Each(screen, c => new Color(c.r + color.r, c.g + color.g, c.b + color.b, c.a));
    }

    public static void Multiply(Color color, int screen = 0)
    {
        Each(screen, c => new Color(c.r * color.r, c.g * color.g, c.b * color.b, c.a));
    }

    public static void Desaturate(float amount, int screen = 0)
    {
        Each(screen, c =>
        {
            var grey = c.r * 0.299f + c.g * 0.587f + c.b * 0.114f;
            return Color.Lerp(c, new Color(grey, grey, grey, c.a), amount);
        });
    }

    public static void Blend(Color[] palette, float t)
    {
        var row = screens[0];
        for (int i = 0; i < Size && i < palette.Length; i++) row[i] = Color.Lerp(row[i], palette[i], t);
    }

    /// <summary>
    /// Bilinear blend: the screen is the (0, 0) corner, right the (1, 0), up the (0, 1) and
    /// upRight the (1, 1) corner.
    /// </summary>
    public static void Blend2D(Color[] right, Color[] up, Color[] upRight, float x, float y, int screen)
    {
        var row = screens[screen];
        for (int i = 0; i < Size; i++)
        {
            var bottom = Color.Lerp(row[i], Entry(right, i), x);
            row[i] = Color.Lerp(bottom, Color.Lerp(Entry(up, i), Entry(upRight, i), x), y);
        }
    }

    /// <summary>
    /// A gamma that wobbles by amount around 1 as phase runs (one swing per unit of phase).
    /// </summary>
    public static void Curve(float amount, float phase, int screen = 0)
    {
        var gamma = 1 + amount * Mathf.Sin(phase * 2 * Mathf.PI);
        Each(screen, c => new Color(Pow(c.r, gamma), Pow(c.g, gamma), Pow(c.b, gamma), c.a));
    }

    /// <summary>
    /// Turns every hue by t of a full turn.
    /// </summary>
    public static void Cycle(float t, int screen)
    {
        Each(screen, c => Hue(c, t, 0));
    }

    /// <summary>
    /// The flash shift: hues turn by up to an eighth of a turn and brighten with amount.
    /// </summary>
    public static void Shift(float amount)
    {
        Each(0, c => Hue(c, amount / 8, amount * 0.25f));
    }

    /// <summary>
    /// Sets how many screens the shaders use.
    /// </summary>
    public static void SetIndices(int count)
    {
        indices = count;
        Shader.SetGlobalFloat("_Screens", count);
    }

    /// <summary>
    /// Screen i (1..count-1) is screen 0 with its hue turned by i * hue and brightness moved by
    /// i * brightness.
    /// </summary>
    public static void Rotate(float hue, float brightness, int count)
    {
        for (int s = 1; s < count; s++) Derive(s, c => Hue(c, s * hue, s * brightness));
    }

    /// <summary>
    /// The rainbow: amount (0..1) pulls every derived screen to full saturation and spreads the
    /// screens around the colour wheel from offset (in turns).
    /// </summary>
    public static void RotateSaturated(float amount, float offset, int count)
    {
        for (int s = 1; s < count; s++)
        {
            Derive(s, c =>
            {
                var hsb = new HSBColor(c);
                hsb.h += (offset + (float)s / count) * amount;
                hsb.s = Mathf.Lerp(hsb.s, 1, amount);
                return hsb.ToColor();
            });
        }
    }

    /// <summary>
    /// Wipes color across the palette: entries below amount * Size take it, on every screen in use.
    /// </summary>
    public static void ColorWipe(Color color, float amount, int count)
    {
        for (int s = 0; s < count; s++)
        {
            for (int i = 0; i < Size; i++) screens[s][i] = i < amount * Size ? color : screens[0][i];
        }
    }

    /// <summary>
    /// The four underwater screens: 1 is screen 0 turned by offset, 2 and 3 are tinted by the
    /// water colour; fade pulls all three back toward screen 0.
    /// </summary>
    public static void Water(float offset, float fade, Color water)
    {
        Derive(1, c => Hue(c, offset, 0));
        Derive(2, c => new Color(c.r * water.r, c.g * water.g, c.b * water.b, c.a));
        Derive(3, c => Hue(new Color(c.r * water.r, c.g * water.g, c.b * water.b, c.a), offset, 0));
        for (int s = 1; s < Screens; s++) Derive(s, s, c => c, fade);
    }

    /// <summary>
    /// Writes the screens in use into the palette texture (one row per screen) for the shaders.
    /// </summary>
    public static void Apply()
    {
        if (texture == null) texture = new Texture2D(Size, Screens);
        var pixels = new Color[Size * Screens];
        for (int s = 0; s < Screens; s++)
        {
            var row = screens[s < indices ? s : 0];
            for (int i = 0; i < Size; i++) pixels[s * Size + i] = Clamp(row[i]);
        }
        texture.SetPixels(pixels);
        texture.Apply();
        Shader.SetGlobalTexture("_Palette", texture);
    }

    static void Each(int screen, Func<Color, Color> f)
    {
        var row = screens[screen];
        for (int i = 0; i < Size; i++) row[i] = f(row[i]);
    }

    static void Derive(int screen, Func<Color, Color> f)
    {
        Derive(screen, 0, f, 0);
    }

    // Screen = f(source), then pulled toward screen 0 by back.
    static void Derive(int screen, int source, Func<Color, Color> f, float back)
    {
        for (int i = 0; i < Size; i++) screens[screen][i] = Color.Lerp(f(screens[source][i]), screens[0][i], back);
    }

    static Color Hue(Color c, float turn, float brightness)
    {
        var hsb = new HSBColor(c);
        hsb.h += turn;
        hsb.b = Mathf.Clamp01(hsb.b + brightness);
        return hsb.ToColor();
    }

    static Color Entry(Color[] palette, int i)
    {
        return i < palette.Length ? palette[i] : Color.black;
    }

    static Color Clamp(Color c)
    {
        return new Color(Mathf.Clamp01(c.r), Mathf.Clamp01(c.g), Mathf.Clamp01(c.b), Mathf.Clamp01(c.a));
    }

    static float Pow(float v, float p)
    {
        return v > 0 ? Mathf.Pow(v, p) : 0;
    }
}
