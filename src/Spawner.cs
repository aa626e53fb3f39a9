using UnityEngine;

public class Spawner : MonoBehaviour
{
    public GameObject prefab;

    /// <summary>
    /// Places a copy of prefab here, marked as a copy so the rewind removes it.
    /// </summary>
    public void Spawn()
    {
        var go = Instantiate(prefab);
        go.transform.position = transform.position;
        var runject = go.GetComponent<Runject>();
        if (runject == null) runject = go.AddComponent<Runject>();
        runject.copy = true;
    }
}
