using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the label and value texts of one settings row.
/// </summary>
public class SettingsItem : MonoBehaviour
{
	public Text Label;

	public Text Setting;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
