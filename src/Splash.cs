using UnityEngine;

/// <summary>
/// The water surface at y = 0 of a water level. Nothing draws it, so no ripple is kept.
/// </summary>
public class Splash : MonoBehaviour
{
    public static Splash Instance;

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
    }

    /// <summary>
    /// A body crossing the surface at x.
    /// </summary>
    public void Make(float x, float height, Vector3 velocity)
    {
    }
}
