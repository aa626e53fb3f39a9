using UnityEngine;

public static class SmoothCam
{
    // Seconds the camera runs on past the goal before the level ends.
    public static float endtime = 1.5f;

    /// <summary>
    /// Screen pixels per art pixel: the art is 180 pixels tall.
    /// </summary>
    public static float PPP
    {
        get { return Mathf.Max(1, Mathf.Floor(Screen.height / 180f)); }
    }
}
