using UnityEngine;

/// <summary>
/// An atomik: the player's bullets collect it. It stays collected once the player banks it at a
/// checkpoint; a rewind before that brings it back.
/// </summary>
public class ParticleCollision : MonoBehaviour
{
    public static float pitch = 1;
    public static bool finalCoin;
    public AudioSource sound;
    bool collected;
    bool banked;

    void OnParticleCollision(GameObject other)
    {
        var player = Player.Get();
        if (collected || (other != player.bulletSys.gameObject && other != player.downBulletSys.gameObject)) return;
        Show(false);
        collected = true;
        if (!player.AddPoint() && sound != null)
        {
            sound.pitch = pitch;
            sound.Play();
        }
        pitch *= 1.06f;
    }

    void Update()
    {
        // Passing a checkpoint moves the current points into the bank.
        var player = Player.Get();
        if (collected && !banked && !player.dead && player.CurrentPoints == 0) banked = true;
    }

    /// <summary>
    /// Brings the atomik back unless it was banked; a restart (bank emptied) brings back all.
    /// </summary>
    public void clear()
    {
        if (!collected || (banked && Player.Get().BankedPoints > 0)) return;
        collected = banked = false;
        Show(true);
    }

    void Show(bool on)
    {
        GetComponent<Renderer>().enabled = on;
        GetComponent<Collider2D>().enabled = on;
    }
}
