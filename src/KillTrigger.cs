/*
 * Hits the assigned player whenever any 2D collider enters this trigger.
 */
using UnityEngine;

public class KillTrigger : MonoBehaviour {
    public Player player;
    private void OnTriggerEnter2D(Collider2D other) {
        player.Hit();
    }
}
