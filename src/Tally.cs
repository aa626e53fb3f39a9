/*
 * Runs the in-level HUD. On Start it hides the trial and notification boxes, places the counter
 * holder for the platform, and shows the pause and restart buttons only on mobile, with other
 * sprites on iPhoneX. SetValue pushes coin counts to the counters, and Update sets the canvas
 * scale from SmoothCam.PPP every frame.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Smooth;

public class Tally : MonoBehaviour
{
	public RectTransform Holder;
	public Counter[] total;
	public Counter[] collected;
	public Button pause;
	public Button restart;
	private CanvasScaler scaler;
    public CanvasGroup hud;
    public GameObject holder;
    private Player player;

	public Sprite iphoneXPause;
	public Sprite iphoneXRestart;
	public Sprite iphoneXPausePressed;
	public Sprite iphoneXRestartPressed;

	// notice objects
	public Text WorldMessage;
	public Text NotificationTitle;
	public AudioSource NotificationStart, NotificationEnd;
	
	// content-edge pop up box
	public Text AtomikScore;
	public Text DeathScore;
	public Text LevelScore;
	public Text TotalScore;
	public Text TrialBoxTitle;
	public Text AtomikLabel;
	public Text DeathLabel;
	public GameObject TrialBox;
	public GameObject NotificationBox;


	// Use this for initialization
	void Start ()
    {
		scaler = GetComponentInParent<CanvasScaler>();
		player = Player.Get();
		TrialBox.SetActive(false);
		NotificationBox.SetActive(false);
		// The holder offset is (-15, -25) on iPhoneX, (-20, -15) on other mobile screens and
		// (-9.2, -12.1) elsewhere.
		holder.GetComponent<RectTransform>().anchoredPosition = MenuCam.Mobile ? MenuCam.iPhoneX ? new Vector2(-15,-25) : new Vector2(-20,-15) : new Vector2(-9.2f, -12.1f);
		pause.onClick.AddListener(delegate
		{
			// Clicks while the game is paused are ignored, so a second pause or a restart cannot
			// stack on the pause menu.
			if (!Player.Paused)
			{
				player.Pause();
			}
		});
		pause.gameObject.SetActive (MenuCam.Mobile);

		restart.onClick.AddListener (delegate
		{
			if (!Player.Paused) {
				player.Restart ();
			}
		});

		restart.gameObject.SetActive (MenuCam.Mobile);

		if (MenuCam.iPhoneX)
		{
			pause.GetComponent<Image>().sprite = iphoneXPause;
			// SpriteState is a struct, so the copy is edited and then assigned back to the button.
			var spriteState = pause.spriteState;
			spriteState.pressedSprite = iphoneXPausePressed;
			pause.spriteState = spriteState;
			restart.GetComponent<Image>().sprite = iphoneXRestart;
			spriteState = restart.spriteState;
			spriteState.pressedSprite = iphoneXRestartPressed;
			restart.spriteState = spriteState;
		}
	}

	public void SetValue (int val, int tot)
	{
		// Writes to the first two counters of each array, which therefore need at least two
		// entries.
		for (int i = 0; i < 2; i++) {
			collected [i].SetValue (val);

			total [i].SetValue (tot);
		}
	}
	
	// Update is called once per frame
	void Update () {
		scaler.scaleFactor = SmoothCam.PPP;
	}
}
