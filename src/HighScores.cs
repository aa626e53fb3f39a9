using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu's marathon board: the global top and the friends' top. MenuCam fades it through the
/// CanvasGroup on the same object.
/// </summary>
public class HighScores : MonoBehaviour
{
	public Text WorldTitle, WorldNames, WorldScores;
	public Text FriendsTitle, FriendNames, FriendScores;
	public Image WorldBox, FriendsBox;
}
