/*
 * On game over, drops timeScale to 0.2 and eases it back to 1 over slow_motion_duration real
 * seconds, scaling the physics step with it.
 */
using UnityEngine;

public class GameplayGameoverSlowmotion : MonoBehaviour {
	
	public float slow_motion_duration = 1;
	public GameplayMCState state;
	public Animator ui_anim;

	private float fixedDeltaTime;
	private	float slow_motion_delta;

	void Start() {
		fixedDeltaTime = Time.fixedDeltaTime;
		state.hook_gameover += StartSlowMotion;
	}

	void StartSlowMotion() {
		slow_motion_delta = slow_motion_duration;
		ui_anim.Play("Play", 0, 0);
	}

	void Update() {
		if (slow_motion_delta < 0) {
			return;
		}

		slow_motion_delta -= Time.unscaledDeltaTime;
		// Progress goes from 0 to 1 as time runs out; the 8th power keeps it near 0.2 speed for
		// most of the duration, e.g. halfway gives timeScale about 0.203.
		var percentage_remain = Mathf.InverseLerp(slow_motion_duration, 0, slow_motion_delta);
		percentage_remain = Mathf.Pow(percentage_remain, 8);
		Time.timeScale = Mathf.Lerp(0.2f, 1f, percentage_remain);
		if( percentage_remain >= 1) Time.timeScale = 1f;

		// Keeps the number of physics steps per real second unchanged while time is slowed.
		Time.fixedDeltaTime = fixedDeltaTime * Time.timeScale;
	}
}
