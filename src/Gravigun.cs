/*
 * Turns the jump input into a gravity flip, inverting both global physics gravity and the player's
 * own gravity, which is added to velocity every loop.
 */
using UnityEngine;

public class Gravigun : Player {
	
	bool readyFlip = true;
    bool readyBlast = true;
	public override string  GunName
	{
		get { return "Gravigun"; }
    }

	protected override void GunLoop() {
        bool onground = near < 0.2f;
        ExclusiveInput();
        if (GUN && readyBlast) {
            readyBlast = false;
        }
        // Only one flip per press: readyFlip is restored only after JUMP is released.
        if (JUMP && readyFlip) {
            readyFlip = false;
            Physics.gravity = -Physics.gravity;
            gravity = -gravity;
            GetComponent<SpriteRenderer>().material.SetFloat("flip", gravity > 0 ? 0 : -2);
        }
        if (!JUMP) readyFlip = true;
        if (!GUN) readyBlast = true;
		
		vel += Vector3.down * gravity * SlowDown ;
	}
}
