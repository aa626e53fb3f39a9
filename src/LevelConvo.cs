using System;

// One level's entry in Resources/Worlds.json.
[Serializable]
public class LevelConvo
{
    public string FullName;
    public string WorldName;
    public int TotalCoins;
    public int NightmareCoins;
    public string Gun;
}
