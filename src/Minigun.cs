/*
 * Drives a character whose gun input fires forward and whose jump input fires downward while
 * airborne. Each loop counts grounded and airborne frames, fires when the shot cooldown allows,
 * rotates pooled audio sources with a rising pitch, and feeds input and smoothed velocity to the
 * animator. The final velocity step picks gravity's sign and strength from jump input, flip, time
 * on the ground and ramp state.
 */
using UnityEngine;

public class Minigun : Player
{
	protected int bulletFrequency = 4;
	protected float chainLoc = 0;
	public float avel = 0;
	protected float helicopterMod = -1;
	protected float HopMod = 5;
	int flashfreq = 0;
	bool readydash;
	int dashreadycool;
	int groundframes = 0;
	int shootframes = 0;
    int downshootframes = 0;
	int airframes = 0;
	int jumpframes = 0;
	protected static int air = Animator.StringToHash("Base.air");
	protected static int forward_air = Animator.StringToHash("Base.forward_air");
    protected static int jump = Animator.StringToHash("Base.Jump");
	public int JumpCoolFrames = 10;
	
	public override string GunName {
		get { return "Minigun"; }
	}
	
	protected override void GunLoop () {
        ExclusiveInput();
        if (JUMP) {
            onlyshoot = false;
        }

        AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
        // groundframes counts consecutive grounded loops and reads 0 while airborne; airborne only
        // turns true after more than one loop in the air.
        groundframes++;
        if (!ground) {
            groundframes = 0;
            airframes++;
        } else {
            airframes = 0;
        }
        animator.SetBool("airborne", airframes > 1);
		if (talky.State == Talky.TalkyState.None) {
			// With bulletFrequency 4, lastBullet is set to 4 and drops to 0 four loops later, so
			// one shot every 4 loops; changed skips that wait.
			if (lastBullet <= 0 || changed) {
                if (GUN || JUMP) {
                    changed = false;
                    lastBullet = bulletFrequency;
                    {
                        if (JUMP) {
                            if (!ground && info.nameHash != jump) {
                                makeCasing();

                                Fire(downBulletSys);
                                // Sources are used in rotation, and the one a few slots ahead is
                                // stopped so its slot can play again.
                                curshot = (curshot + 1) % shootsounds;
                                AudioSource source = shots[curshot];
                                // Each down shot raises pitch by 0.1 while every loop lowers it by
                                // .05/bulletFrequency (0.0125 at 4), so steady down fire climbs
                                // 0.05 per shot until the 1.25 clamp.
                                shotpitch += .1f;
                                source.pitch = shotpitch;
                                source.Play();
                                shots[(curshot + 3) % shootsounds].Stop();
                                DownShootClock++;
                                downshootframes = 2;
                            }
                        } else if (GUN) {

                            Fire(bulletSys);
                            makeCasing();
                            if (flashfreq++ % 2 == 0) {
                                if (flash != null) flash.Emit(1);
                            }
                            curshot = (curshot + 2) % shootsounds;
                            AudioSource source = shots[curshot];
                            source.pitch = shotpitch = 1;
                            source.Play();
                            shots[(curshot + 4) % shootsounds].Stop();
                            ShootClock++;
                            shootframes = 2;
                        }
                    }
				}
			}
		}

		if (lastBullet > 0)
			lastBullet--;
		
		shotpitch = Mathf.Clamp(shotpitch - .05f/bulletFrequency, .5f, 1.25f);
        bool shaking = GUN || JUMP;
        if (shaking && info.nameHash != jump)
            camera.Shake(GUN);
		if (ground) {
			if (!kick.isPlaying) kick.Play();
		}
		else
			kick.Pause();

        animator.SetFloat("Shoot", shaking ? 1 : 0);
        // Jump stays true for one extra loop after release, because jumpframes is set to 2 and
        // decremented after the check.
        if (JUMP) jumpframes = 2;
        animator.SetBool("Jump", jumpframes > 0);
        jumpframes--;
        animator.SetBool("Gun", GUN);
		// Moving average that keeps 90% of the old value, smoothing vertical velocity for the
		// animator.
		avel = avel * .9f + vel.y * .1f;
		animator.SetFloat("Vel", avel);
		chainLoc -= vel.y * DeltaTime * .1f * (flip ? -1 : 1);
		chainLoc = Mathf.Clamp(chainLoc, -1, 1);
		animator.SetFloat ("Chain", (1 + chainLoc)/2 - .01f); // Display bug... if 1 then the chain isn't seen
		// Gravity is applied upward (-1) only while a Splash instance exists and the player's
		// center is below y 0.
		float direction = Splash.Instance != null && Center.y < 0 ? -1 : 1;
        // Holding jump reverses gravity; after more than JumpCoolFrames grounded loops it is
        // multiplied by HopMod, halved on a ramp. Example: HopMod 5, unflipped, not on a ramp:
        // factor -5, an upward push five times gravity.
        vel += Vector3.down * gravity * SlowDown * (JUMP ? (flip ? 1 : -1) * (groundframes > JumpCoolFrames ? HopMod * (ramp?0.5f:1f) : 1) : direction);
		flipper.transform.localScale = new Vector3(1, flip ? -1 : 1, 1);
	}
}
