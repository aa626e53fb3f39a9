using UnityEngine;

/// <summary>
/// The level camera. levelPoint is the anchor the player runs at: it moves right at the player's
/// speed and follows the player's height (fixed at LockedY on a locked-camera level).
/// </summary>
public class CameraMan : MonoBehaviour
{
    static CameraMan instance;
    public Vector3 levelPoint;
    public bool locked;
    // Height of the screen split on a locked-camera level.
    public float LockedY;
    // Where the camera sits from levelPoint.
    public Vector3 Offset = new Vector3(8, 0, -10);
    public PID PID = new PID();
    [System.NonSerialized]
    public bool endTriggered;
    Vector2 shake;
    float heart;

    public static CameraMan Get()
    {
        return instance != null ? instance : instance = FindObjectOfType<CameraMan>();
    }

    void Awake()
    {
        instance = this;
    }

    public void Reset(Vector3 pos)
    {
        levelPoint = pos;
        if (locked) levelPoint.y = LockedY;
        endTriggered = false;
        PID.ResetError();
        shake = Vector2.zero;
        heart = 0;
    }

    /// <summary>
    /// Recoil while firing: forward fire shakes sideways, downward fire up and down.
    /// </summary>
    public void Shake(bool gun)
    {
        if (gun) shake.x = 0.08f;
        else shake.y = 0.08f;
    }

    /// <summary>
    /// The jolt of losing the shield.
    /// </summary>
    public void HeartAttack()
    {
        heart = 0.5f;
    }

    void LateUpdate()
    {
        var player = Player.Get();
        if (player != null && !Player.Paused && !player.dead && Player.DeltaTime > 0)
        {
            levelPoint.x += player.hvel * Player.DeltaTime;
            if (locked) levelPoint.y = LockedY;
            else levelPoint.y += PID.Step(player.Center.y - levelPoint.y, Player.DeltaTime) * Player.DeltaTime;
            if (player.LevelEnded && levelPoint.x > player.EndLevelPoint.x) endTriggered = true;
        }
        var jolt = new Vector3((Random.value * 2 - 1) * (shake.x + heart), (Random.value * 2 - 1) * (shake.y + heart), 0);
        transform.position = levelPoint + Offset + jolt;
        shake *= 0.7f;
        heart *= 0.9f;
    }
}
