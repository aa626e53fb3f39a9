using System;

/// <summary>
/// What each tile id is: types[id] holds its bits (1 solid, 2/16 and 4/8 ramps, 32 water).
/// </summary>
[Serializable]
public class TilePalette
{
    public int[] types;
}
