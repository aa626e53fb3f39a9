using UnityEngine;

/// <summary>
/// A point of interest along the level: a checkpoint (the last one is the goal), the start
/// override, and/or a palette the level blends through.
/// </summary>
public class POI : MonoBehaviour
{
    public bool Checkpoint;
    public bool OverrideStart;
    public bool Nightmare;
    public Color[] Palette;
    public float AvgSecondsBetweenStrikes = 10;
}
