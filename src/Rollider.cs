using UnityEngine;

/// <summary>
/// A body that moves through the level map's tile grid (the player's base).
/// </summary>
public class Rollider : MonoBehaviour
{
    // Overlaps thinner than this at a box edge or a slope line are ignored.
    const float Edge = 0.001f;
    public LevelMap m;
    public Collider2D collider2D;

    void Start()
    {
        Init();
    }

    protected virtual void Init()
    {
    }

    /// <summary>
    /// Returns the OR of the tile bits under the collider's box moved to pos: 1 solid, 2 a ground
    /// ramp rising to the right (/), 4 a ground ramp falling to the right (\), 16 and 8 their
    /// ceiling counterparts. A ramp counts only where the box's leading corner is past the slope
    /// line. Water tiles add nothing and write 2 into dir.
    /// </summary>
    protected int Collide(Vector3 pos, int flags, ref int dir)
    {
        var b = collider2D.bounds;
        var d = pos - transform.position;
        float left = b.min.x + d.x - m.origin.x, right = b.max.x + d.x - m.origin.x;
        float bottom = b.min.y + d.y - m.origin.y, top = b.max.y + d.y - m.origin.y;
        int result = 0;
        for (int y = Mathf.FloorToInt(bottom + Edge); y <= Mathf.FloorToInt(top - Edge); y++)
        {
            for (int x = Mathf.FloorToInt(left + Edge); x <= Mathf.FloorToInt(right - Edge); x++)
            {
                int bits = m.BitsAt(x, y);
                if ((bits & 32) != 0)
                {
                    dir |= 2;
                    continue;
                }
                result |= bits & 1;
                // The part of the box inside this tile, in tile coordinates 0..1.
                float x0 = Mathf.Max(left - x, 0), x1 = Mathf.Min(right - x, 1);
                float y0 = Mathf.Max(bottom - y, 0), y1 = Mathf.Min(top - y, 1);
                if ((bits & 2) != 0 && x1 - y0 > Edge) result |= 2;       // solid below y = x
                if ((bits & 4) != 0 && x0 + y0 < 1 - Edge) result |= 4;   // solid below y = 1 - x
                if ((bits & 16) != 0 && x1 + y1 > 1 + Edge) result |= 16; // solid above y = 1 - x
                if ((bits & 8) != 0 && y1 - x0 > Edge) result |= 8;       // solid above y = x
            }
        }
        return result;
    }
}
