using UnityEngine;

/// <summary>
/// The player's settings, kept in PlayerPrefs (each write is stored at once).
/// </summary>
public static class Settings
{
    // Volume steps 0..4.
    public static int SoundVol { get { return PlayerPrefs.GetInt("SoundVol", 4); } set { PlayerPrefs.SetInt("SoundVol", value); } }
    public static int MusicVol { get { return PlayerPrefs.GetInt("MusicVol", 4); } set { PlayerPrefs.SetInt("MusicVol", value); } }
    public static int VSync { get { return PlayerPrefs.GetInt("VSync", 1); } set { PlayerPrefs.SetInt("VSync", value); } }
    // Set once the VSync probe found a display faster than 60 Hz; the probe then stops running.
    public static bool VSyncOverride { get { return PlayerPrefs.GetInt("VSyncOverride", 0) == 1; } set { PlayerPrefs.SetInt("VSyncOverride", value ? 1 : 0); } }
    // Mixer levels in dB.
    public static float Sound { get { return Decibels(SoundVol); } }
    public static float Music { get { return Decibels(MusicVol); } }

    /// <summary>
    /// First run: stores the defaults.
    /// </summary>
    public static void Init()
    {
        if (PlayerPrefs.HasKey("SoundVol")) return;
        SoundVol = MusicVol = 4;
        VSync = 1;
        VSyncOverride = false;
        Apply();
    }

    /// <summary>
    /// Applies the settings (the values are already stored as they are set).
    /// </summary>
    public static void Apply()
    {
        QualitySettings.vSyncCount = VSync;
    }

    static float Decibels(int vol)
    {
        return vol == 0 ? -80 : 20 * (float)System.Math.Log10(vol / 4f);
    }
}
