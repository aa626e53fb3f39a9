using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// On the menu's leaderboard button: Touched holds while a finger or the mouse is down on it.
/// </summary>
public class LeaderboardThing : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public static bool Touched;

	public void OnPointerDown(PointerEventData eventData)
	{
		Touched = true;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		Touched = false;
	}
}
