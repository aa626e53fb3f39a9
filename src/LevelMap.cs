using UnityEngine;

/// <summary>
/// The level's tile grid: tiles[x + y * width] is a tile id (0 empty), one unit per tile, with
/// tile (0, 0)'s lower-left corner at origin.
/// </summary>
public class LevelMap : MonoBehaviour
{
    public GameObject talkyprefab;
    public TilePalette palette;
    public int width;
    public int height;
    public Vector2 origin;
    public int[] tiles;
    // The bits of every tile, rebuilt from tiles and palette by UpdateChunks.
    int[] bits;

    public void SetInitialState(LevelConvo level)
    {
    }

    public void UpdateChunks()
    {
        bits = new int[width * height];
        for (int i = 0; i < bits.Length; i++) bits[i] = palette.types[tiles[i]];
    }

    /// <summary>
    /// The bits of tile (x, y); 0 outside the grid. Read after UpdateChunks.
    /// </summary>
    public int BitsAt(int x, int y)
    {
        if (x < 0 || y < 0 || x >= width || y >= height) return 0;
        return bits[x + y * width];
    }
}
