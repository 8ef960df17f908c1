/*
 * Drives the character's Animator, particle trails and ragdoll from the gameplay state. Start
 * subscribes handlers to GameplayMCState hooks, so takeoff, landing, lane switches, game over and
 * respawn each trigger a one-off effect. On game over the animator is disabled and a ragdoll clone
 * takes the place of the hidden character; on respawn that clone is destroyed and the character is
 * shown again. Update polls the state every frame: it works out whether the character is airborne,
 * feeds Animator parameters, switches the walking and running particles, scales animation speed by
 * hold time and eases the model's local offset while flying.
 */
using UnityEngine;


public class GameplayMCAnim : MonoBehaviour
{
	public GameplayMCState state;
	public GameplayCameraControl camera_control;
	public GameplayMCControl mc_control;
	public Transform mc_transform;
	public Animator mc_anim;
	public GameplayRagdoll ragdoll;

	/// <summary>
	/// Seconds of holding needed to reach full run animation speed, and the Animator speed reached
	/// at that point.
	/// </summary>
	public float runspeed_touch_delta = 1f;
	public float runspeed_touch_anim_rate = 1.5f;


	private Vector3 current_angular_velocity;

	public Transform t_trail_rocket;
	/// <summary>
	/// Starts true, so a first Update on the ground counts as a change of airborne state.
	/// </summary>
	bool was_airbourne = true;

	private float base_fevermode_trail_time;
	private float target_fevermode_trail_time;
	private float v_fevermode_trail_time_change;

	private float current_hold_delta;

	public Vector3 flying_transform_offset = Vector3.up;
	float smoothdamp_flying_transform_offset_duration = 0.2f;
	private Vector3 smoothdamp_flying_transform_offset;

	[System.Serializable]
	public class RunningTrails
	{
		public ParticleSystem particle_walking;
		public ParticleSystem particle_running;
		public ParticleSystem particle_landing_perfect;
		public ParticleSystem particle_landing_crash;
	}
	public RunningTrails trails;

	private void Awake()
	{
		// The ragdoll template stays inactive; only its clones are shown.
		ragdoll.gameObject.SetActive(false);
	}
	void Start()
	{
		// Handlers on the same hook are added in this order, e.g. respawn resets the trails,
		// removes the old ragdoll and then restarts the run animation.
		state.hook_character_switched_lane += CharacterSwitchedLane;
		state.hook_mc_takeoff += PlayTakeoffAnim;

		state.hook_fever_mode_change += FeverModeChange;
		state.hook_restart += ResetAnimation;
		state.hook_mc_start_moving += PlayRunAnimation;
		state.hook_mc_respawned += ResetAnimation;
		state.hook_mc_respawned += RemoveOldRagdoll;
		state.hook_mc_respawned += PlayRunAnimation;

		state.hook_gameover += PlayLandingTrailCrash;
		state.hook_gameover += DisableAnimation;
		state.hook_gameover +=SetupRagdoll;

		state.hook_mc_takeoff += StartJumpingTrail;
		state.hook_mc_landed += EndJumpingTrail;

		state.hook_mc_takeoff += EndRunningTrail;
		state.hook_mc_landed += StartRunningTrail;


		state.hook_perfect_combo_incremented += PlayLandingTrailPerfect;
		state.hook_mc_respawned += OnRespawn;

		// Enables the animator and stops every trail before the first frame.
		ResetAnimation();
	}
	GameplayRagdoll recent_ragdoll;
	/// <summary>
	/// Hides the live character and keeps the clone so RemoveOldRagdoll can destroy it on respawn.
	/// </summary>
	void SetupRagdoll()
	{
		mc_transform.gameObject.SetActive(false);
		recent_ragdoll = ragdoll.CloneAndSubstitute();
	}
	void RemoveOldRagdoll()
	{
		if(recent_ragdoll != null)
		{
			Destroy(recent_ragdoll.gameObject);
		}
		recent_ragdoll = null;
		mc_transform.gameObject.SetActive(true);
	}
	void ResetAnimation()
	{
		mc_anim.enabled = true;
		trails.particle_landing_perfect.Stop();

		trails.particle_landing_crash.Stop();
		trails.particle_walking.Stop();
		trails.particle_running.Stop();

		// Only the crash particles are also cleared, so any that remain vanish at once instead of
		// finishing their lifetime.
		trails.particle_landing_crash.Clear();
	}
	void PlayRunAnimation()
	{
		mc_anim.Play("Runforward", 0, 0f);
	}
	void DisableAnimation()
	{
		mc_anim.enabled = false;
	}
	void EnableAnimation()
	{
		mc_anim.enabled = true;
		mc_transform.gameObject.SetActive(true);
	}
	void PlayLandingTrailPerfect()
	{
		if(state.Idle)
		{
			return;
		}
		trails.particle_landing_perfect.transform.position = state.GetMCLevelPos(1f);
		// Stopping first restarts the burst even if the previous one is still playing.
		trails.particle_landing_perfect.Stop();
		trails.particle_landing_perfect.Play();
	}
	void PlayLandingTrailCrash()
	{
		// No crash burst is shown when stamina has run out.
		if(state.StaminaRate <= 0f)
		{
			return;
		}

		trails.particle_landing_crash.transform.position = state.GetMCLevelPos(0.7f);
		trails.particle_landing_crash.Stop();
		trails.particle_landing_crash.Play();
	}
	void StartRunningTrail()
	{
		if(state.Idle)
		{
			return;
		}
		trails.particle_running.Stop();
		trails.particle_running.Play();
	}
	void EndRunningTrail()
	{
		trails.particle_walking.Stop();
	}
	void StartJumpingTrail()
	{
		if(state.Idle)
		{
			return;
		}
	}
	void EndJumpingTrail()
	{

	}
	void OnRespawn()
	{
	
	}
	bool fever_mode_on;
	void FeverModeChange(bool fever_mode)
	{
		fever_mode_on = fever_mode;
		target_fevermode_trail_time = fever_mode ? base_fevermode_trail_time : 0f;
	}
	void PlayTakeoffAnim()
	{
	}
	/// <summary>
	/// The hold accumulator rises with frame time while holding or after the stage is completed,
	/// capped at runspeed_touch_delta, and falls back to zero otherwise. With delta 1 and rate 1.5,
	/// half a second of hold gives speed 1.25, and 1.875 after stage completion. While flying the
	/// speed stays 1.
	/// </summary>
	void UpdateRunSpeedDelta()
	{
		if(state.user_touch_hold || state.completed_current_stage)
		{
			current_hold_delta = Mathf.Min(current_hold_delta + Time.deltaTime, runspeed_touch_delta);
		}
		else
		{
			current_hold_delta = Mathf.Max(0f, current_hold_delta - Time.deltaTime);
		}
		if(current_hold_delta > 0f && !state.IsFlying)
		{
			mc_anim.speed = Mathf.Lerp(1f, runspeed_touch_anim_rate, Mathf.InverseLerp(0f, runspeed_touch_delta, current_hold_delta));
			if(state.completed_current_stage)
			{
				mc_anim.speed *= 1.5f;
			}
		}
		else
		{
			mc_anim.speed = 1f;
		}

	}
	private void Update()
	{
		UpdateRunSpeedDelta();
		// Counts as airborne after more than 0.1 s without ground contact.
		bool is_airborne = state.time_since_last_contact > 0.1f;
		if(is_airborne != was_airbourne)
		{
			var state_info = mc_anim.GetCurrentAnimatorStateInfo(0);
			// On a change of airborne state the current Animator state restarts at 99% of its
			// length.
			mc_anim.Play(state_info.shortNameHash, 0, 0.99f);
		}

		// Parameters are only written while the Animator's object is active in the hierarchy.
		if(mc_anim.gameObject.activeInHierarchy)
		{
			mc_anim.SetBool("idle", state.Idle);
			mc_anim.SetBool("airbourne",is_airborne);
			mc_anim.SetFloat("vy", state.mc_body.velocity.y);
		}
		was_airbourne = is_airborne;

		if(is_airborne)
		{
			if(trails.particle_walking.isPlaying)
			{
				trails.particle_walking.Stop();
			}
		}
		if(!is_airborne)
		{
			if(!trails.particle_walking.isPlaying)
			{
				trails.particle_walking.Play();
			}
		}
		// Walking dust plays only when moving, grounded and not in game over; running dust also
		// needs control_running, which GameplayMCControl sets in FixedUpdate.
		SetPSPlaying(trails.particle_walking, !state.Idle && !state.isGameover && !is_airborne);
		SetPSPlaying(trails.particle_running, !state.Idle && !state.isGameover && !is_airborne && state.control_running);
		// Eases the model toward flying_transform_offset while flying and back to zero otherwise,
		// taking about 0.2 s.
		mc_transform.localPosition = Vector3.SmoothDamp(mc_transform.localPosition,
			state.IsFlying ? flying_transform_offset : Vector3.zero,
			ref smoothdamp_flying_transform_offset,
			smoothdamp_flying_transform_offset_duration);
	}
	/// <summary>
	/// Calls Play or Stop only when the state differs, so a playing system is not restarted each
	/// frame.
	/// </summary>
	void SetPSPlaying(ParticleSystem ps, bool playing)
	{
		if(playing && !ps.isPlaying)
		{
			ps.Play();
		}
		if(!playing && ps.isPlaying)
		{
			ps.Stop();
		}
	}
	void CharacterSwitchedLane(int lane)
	{
		// A lane switch replays JumpHover from 8% of its length.
		mc_anim.Play("JumpHover", 0, 0.08f);
	}
}
