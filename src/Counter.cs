/*
 * Writes an integer into the Text component on this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class Counter : MonoBehaviour
{
    public void SetValue(int value)
    {
        GetComponent<Text>().text = value.ToString();
    }
}
