using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A level object; copies made by a Spawner are removed when the level rewinds.
/// </summary>
public class Runject : MonoBehaviour
{
    public static List<Runject> All = new List<Runject>();
    public bool copy;

    void Awake()
    {
        All.Add(this);
    }

    void OnDestroy()
    {
        All.Remove(this);
    }
}
