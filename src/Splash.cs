using System;
using UnityEngine;

/// <summary>
/// The water surface at y = 0 of a water level: a ring of columns (Spacing units wide) whose
/// heights ripple out from each splash and die away.
/// </summary>
public class Splash : MonoBehaviour
{
    public static Splash Instance;
    public float Spacing = 0.25f;
    public float Spread = 0.2f;
    public float Damping = 0.95f;
    [NonSerialized]
    public float[] Heights = new float[128];
    float[] speeds = new float[128];

    void OnEnable()
    {
        Instance = this;
    }

    void OnDisable()
    {
        if (Instance == this) Instance = null;
    }

    public void Init()
    {
        Array.Clear(Heights, 0, Heights.Length);
        Array.Clear(speeds, 0, speeds.Length);
    }

    /// <summary>
    /// A body crossing the surface at x: the column there is kicked by its vertical speed.
    /// </summary>
    public void Make(float x, float height, Vector3 velocity)
    {
        var n = Heights.Length;
        var i = ((Mathf.FloorToInt(x / Spacing) % n) + n) % n;
        speeds[i] += velocity.y * height;
    }

    void Update()
    {
        if (Time.deltaTime == 0) return;
        var n = Heights.Length;
        for (int i = 0; i < n; i++)
        {
            var pull = Heights[(i + n - 1) % n] + Heights[(i + 1) % n] - 2 * Heights[i];
            speeds[i] = (speeds[i] + pull * Spread - Heights[i] * 0.05f) * Damping;
        }
        for (int i = 0; i < n; i++) Heights[i] += speeds[i] * Time.deltaTime * 10;
    }
}
