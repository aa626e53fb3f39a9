using UnityEngine;

/// <summary>
/// One card of the menu: a world (its talky prefab) with its widget and its two palettes.
/// </summary>
public class LevelMarker : MonoBehaviour
{
	public Talky talky;
	public SpriteRenderer Widget;
	public Color[] Basic;
	public Color[] Nightmare;
}
