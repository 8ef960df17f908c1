/*
 * Drives the gameplay camera rig each frame: a host transform tracks the character's rigidbody at
 * a fixed offset, the camera set slides toward the current lane, and an inner control transform
 * and the field of view are smoothed toward the active Preset. Update chooses a state from flight,
 * vertical velocity and ground angle. SwitchState records the previous state, stores a speed
 * multiplier and starts a coroutine that calls SetCameraPreset, which toggles wind lines and fires
 * hook_camera_preset_change. FixedUpdate counts how long vertical velocity keeps its sign, and
 * that count gates the uphill and downhill switches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Follows mc_body with SmoothDamp at a 0.4 s smoothing time and keeps the world offset measured in
/// Start; with no body assigned, both methods do nothing.
/// </summary>
public class ChasingMCTransform : MonoBehaviour
{
	public Rigidbody mc_body;

	private Vector3 v3_diff;
	private Vector3 v3_smoothdamp;

	void Start()
	{
		if (mc_body == null) {
			return;
		}
		// The offset is captured once, so the follower keeps the relative placement it had when
		// the scene started.
		v3_diff = transform.position - mc_body.transform.position;
	}

	void Update()
	{
		if (mc_body == null) {
			return; 
		}
		Vector3 v3_target = mc_body.transform.position + v3_diff;
		// v3_smoothdamp carries SmoothDamp's velocity between frames, so it must persist across
		// calls.
		transform.position = Vector3.SmoothDamp(transform.position, v3_target, ref v3_smoothdamp, 0.4f);
	}
}

public class GameplayCameraControl : MonoBehaviour
{
	/// <summary>
	/// One camera pose: local position and Euler angles for the control transform, field of view,
	/// and the SmoothDamp time in transition_rate. When scale_up_with_velocity is set and 0 &lt;
	/// min_velocity &lt; max_velocity, Update shortens the transition as speed rises.
	/// </summary>
	[System.Serializable]
	public class Preset
	{
		public Vector3 local_pos;
		public Vector3 local_angle;
		public float transition_rate;
		[Range(0, 100)] public float field_of_view = 76.2f;
		public bool scale_up_with_velocity = false;
		public float min_velocity = 0f;
		public float max_velocity = 0f;
	}

	/// <summary>
	/// Tags a string field with the name of the Preset field it pairs with, and exposes that name
	/// through preset_var for a property drawer.
	/// </summary>
	public class CameraPresetAttribute : PropertyAttribute
	{
		public string preset_var { get; private set; }

		public CameraPresetAttribute(string preset_var)
		{
			this.preset_var = preset_var;
		}
	}

	/// <summary>
	/// Invoked from SetCameraPreset with the newly chosen preset on every state switch.
	/// </summary>
	public Action<Preset> hook_camera_preset_change;

	/// <summary>
	/// These fields are filled at runtime, for example by SetupMC. Start dereferences state and
	/// mc_body, so both must be set before it runs.
	/// </summary>
	[HideInInspector] public Rigidbody mc_body;
	[HideInInspector] public GameplayMCState state;
	[HideInInspector] public GameplayStagesControl stages_control;
	[HideInInspector] public GameplayEndlessStage endless_stage_control;

	public Transform target_camera_host;
	public Transform target_camera_transform_control;
	public GameplayCameraSet target_camera_set;
	public List<ParticleSystem> ps_wind_lines;
	/// <summary>
	/// Added once per lane index to base_camera_offset; lane 2 moves the camera set by twice this
	/// vector.
	/// </summary>
	public Vector3 player_camera_offset_per_lane;

	Vector3 rotation_offset = Vector3.zero;
	public float transition_scale_landing_uphill = 1f;
	public float transition_scale_landing_valley = 1f;

	[Range(0, 100)]
	public float debug_field_of_view_slider;

	/// <summary>
	/// The camera set's local position at Start, which serves as the lane-zero reference.
	/// </summary>
	Vector3 base_camera_offset;
	Vector3 target_base_camera_offset;
	Vector3 camera_lane_offset_velocity;

	/***************
	 * NEW CAMERAS *
	 ***************/
	bool following = true;

	#region Camera offset by state
	Vector3 camera_chase_velocity;
	Vector3 camera_min_y_position;
	Vector3 v_smooth_camera_min_y_position;

	[Header("Experiment cameras")]
	public Preset uphill_cam;
	[CameraPreset("uphill_cam")] public string save_load_uphill_cam;

	public Preset valley_cam;
	[CameraPreset("valley_cam")] public string save_load_valley_cam;

	public Preset hill_cam;
	[CameraPreset("hill_cam")] public string save_load_hill_cam;

	public Preset downhill_cam;
	[CameraPreset("downhill_cam")] public string save_load_downhill_cam;

	public Preset flyingup_cam;
	[CameraPreset("flyingup_cam")] public string save_load_flyingup_cam;

	public Preset flyingcapped_cam;
	[CameraPreset("flyingcapped_cam")] public string save_load_flyingcapped_cam;

	public Preset flyinghover_cam;
	[CameraPreset("flyinghover_cam")] public string save_load_flyinghover_cam;

	public Preset flyingdown_cam;
	[CameraPreset("flyingdown_cam")] public string save_load_flyingdown_cam;

	public Preset complete_cam;
	[CameraPreset("complete_cam")] public string save_load_complete_cam;

	public Preset gameover_cam;
	[CameraPreset("gameover_cam")] public string save_load_gameover_cam;

	[Header("Old cameras")]
	public Preset normal_cam;
	[CameraPreset("normal_cam")] public string save_load_normal_cam;

	public Preset airbourne_cam;
	[CameraPreset("airbourne_cam")] public string save_load_airbourne_cam;
	#endregion

	/// <summary>
	/// Null until the first switch. While it is null, Update skips all pose smoothing.
	/// </summary>
	Preset current_camera_preset;

	/// <summary>
	/// World offset from the body to the camera host. While following, the host sits at body +
	/// v3_offset.
	/// </summary>
	Vector3 v3_offset;
	Func<IEnumerator> fn_previous_state;
	Func<IEnumerator> fn_current_state;
	/// <summary>
	/// Set by SwitchState. Update divides the SmoothDamp time by it, so 2.2 makes a transition
	/// about 2.2 times faster.
	/// </summary>
	float transition_rate_multiplier;

	bool gameover;
	public float gameover_chase_delta;

	/// <summary>
	/// SmoothDamp velocities for the control transform's position and rotation and for the field of
	/// view. ResetRespawnCamera zeroes them so no momentum carries over.
	/// </summary>
	Vector3 v_container_pos;
	Vector3 v_container_rot;
	float v_field_of_view;

	public bool debug_no_transition;

	/// <summary>
	/// Minimum height kept above the level point used by the clipping clamp.
	/// </summary>
	static float CAMERA_CLIP_Y_OFFSET = 4f;

	[Header("Gameover chase")]
	public float panback_speed = 200f;
	public float gameover_chase_duration = 2f;
	public float gameover_panback_duration = 6f;

	void Start()
	{
		state.hook_mc_respawned += ResetRespawnCamera;
		state.hook_mc_boosted += PlayBoostLines;

		// Captured once; every respawn restores the host to this same offset.
		v3_offset = target_camera_host.transform.position - mc_body.transform.position;

		gameover = false;
		gameover_chase_delta = 0;
		following = true;


		base_camera_offset = target_camera_set.transform.localPosition;
		target_base_camera_offset = target_camera_set.transform.localPosition;

		// Starts the grace period, so height clamping waits camera_clamp_delay_duration seconds
		// after load.
		camera_clamp_delay = camera_clamp_delay_duration;

		foreach (var ps in ps_wind_lines) {
			ps.Stop();
		}
	}

	void OnValidate()
	{
	}

	public void SetupMC(GameplayMCState state)
	{
		this.state = state;
		this.mc_body = state.mc_body;
	}

	/// <summary>
	/// Only sets the target; Update smooths toward it with a 0.25 s smoothing time. Example: base
	/// (0,0,0) and per-lane (1.5,0,0) at lane -1 give (-1.5,0,0).
	/// </summary>
	public void UpdateCharacterChangeLane(int lane)
	{
		target_base_camera_offset = base_camera_offset + (lane * player_camera_offset_per_lane);
	}

	float camera_clamp_delay_duration = 1.0f;
	float camera_clamp_delay = 1.0f;

	/// <summary>
	/// Restarts the grace period, during which the clipping check only counts down and does not
	/// clamp.
	/// </summary>
	public void DelayClampCamera()
	{
		camera_clamp_delay = camera_clamp_delay_duration;
	}

	/// <summary>
	/// Resets for a respawn: the host snaps to the body offset, velocities are zeroed, the
	/// flying-down preset is applied instantly, and the wind lines are stopped and cleared.
	/// </summary>
	public void ResetRespawnCamera()
	{
		gameover = false;
		gameover_chase_delta = 0;
		following = true;

		target_camera_host.transform.position = mc_body.transform.position + v3_offset;

		v_container_pos = v_container_rot = Vector3.zero;
		v_field_of_view = 0f;

		// SwitchState returns early if the state is already StateFlyingDown, so the preset is also
		// assigned and applied directly below.
		SwitchState(StateFlyingDown, 1);
		current_camera_preset = flyingdown_cam;
		ForceApplyCurrentCameraSetting();

		camera_min_y_position = target_camera_transform_control.transform.position;

		camera_clamp_delay = camera_clamp_delay_duration;
		foreach (var ps in ps_wind_lines) {
			ps.Stop();
			ps.Clear();
		}
	}

	Vector3 v_host_position;
	float CAM_CHASE_DELTA = 0.3f;
	float cam_chase_delta = 0;
	float move_up_duration;
	float move_down_duration;

	void Update()
	{
		if (state == null) {
			return;
		}

		target_camera_set.transform.localPosition = Vector3.SmoothDamp(target_camera_set.transform.localPosition, target_base_camera_offset, ref camera_lane_offset_velocity, 0.25f);

		if (following) {
			Vector3 v3_target = mc_body.transform.position + v3_offset;
			target_camera_host.transform.position = v3_target;
			// Keeps the countdown full, so when following stops a fresh 0.3 s catch-up fade
			// begins.
			cam_chase_delta = CAM_CHASE_DELTA;
		} else {
			// When not following, each frame moves the host a fraction t of the remaining gap. t
			// falls linearly from 1 to 0 over CAM_CHASE_DELTA seconds; past zero, InverseLerp
			// clamps t to 0 and the host stops.
			cam_chase_delta -= Time.deltaTime;
			float t = Mathf.InverseLerp(0f, CAM_CHASE_DELTA, cam_chase_delta);
			Vector3 v3_target = mc_body.transform.position + v3_offset;
			target_camera_host.transform.position += (v3_target - target_camera_host.transform.position) * t;
		}

		if (current_camera_preset != null) {
			float transition_rate = current_camera_preset.transition_rate;

			if (debug_no_transition) {
				transition_rate = 0f;
			}

			if (current_camera_preset.scale_up_with_velocity) {
				if (current_camera_preset.min_velocity > 0f && current_camera_preset.max_velocity > current_camera_preset.min_velocity) {
					if (state.recent_velocity_magnitude > current_camera_preset.min_velocity) {
						// Example: min 20, max 60 and speed 40 divide the rate by 2. Speeds above
						// 60 cap the divisor at 3, and speeds at or below min leave the rate
						// unchanged.
						transition_rate /= Mathf.Min(state.recent_velocity_magnitude, current_camera_preset.max_velocity) / current_camera_preset.min_velocity;
					}
				}
			}

			// After a crashed landing from flight onto an uphill, a scale above 1 shortens the
			// transition.
			if (fn_current_state == StateUphill && fn_previous_state == StateFlyingDown) {
				if (state.recent_landing_crashed) {
					transition_rate /= transition_scale_landing_uphill;
				}
			}

			// For valleys the scale multiplies instead, so a value above 1 lengthens the
			// transition.
			if (fn_current_state == StateValley && fn_previous_state == StateFlyingDown) {
				if (state.recent_landing_crashed) {
					transition_rate *= transition_scale_landing_valley;
				}
			}

			// Example: a multiplier of 2.2 turns a 0.5 s smoothing time into about 0.23 s.
			transition_rate /= transition_rate_multiplier;

			Transform t_host = target_camera_transform_control.transform;
			Vector3 intended_local_position = current_camera_preset.local_pos;
			Vector3 intended_local_angle = current_camera_preset.local_angle + rotation_offset;

			t_host.localPosition = Vector3.SmoothDamp(t_host.localPosition, intended_local_position, ref v_container_pos, transition_rate);
			// ClampEulerAngles is applied to the current angles before smoothing. The target is
			// the preset angle plus rotation_offset.
			t_host.localEulerAngles = Vector3.SmoothDamp(t_host.localEulerAngles.ClampEulerAngles(), intended_local_angle, ref v_container_rot, transition_rate);
			target_camera_set.cam.fieldOfView = Mathf.SmoothDamp(target_camera_set.cam.fieldOfView, current_camera_preset.field_of_view, ref v_field_of_view, transition_rate);
		}

		// Runs before the gameover return, so height clamping continues during gameover.
		DetectEndlessStageCameraClipping();

		if (gameover) {
			return;
		}

		if (!state.isGameover) {
			// A completed stage switches to the complete preset only once the body is falling.
			if (state.completed_current_stage && state.mc_body.velocity.y < 0) {
				SwitchState(StateComplete);
				return;
			}

			// Outside fever mode is_capped stays false, so the sign of vy alone picks up or down.
			// vy of exactly 0 picks neither and keeps the current state. In fever mode, vy
			// strictly between -13 and 22 (for example 10) picks capped. Hover takes priority over
			// everything.
			if (state.IsFlying) {
				float vy = state.mc_body.velocity.y;
				bool is_uphill = vy > 0;
				bool is_downhill = vy < 0;
				bool is_capped = false;
				if (state.in_fever_mode) {
					is_uphill = vy > 0;
					is_downhill = vy < 0;
					is_capped = -13f < vy && vy < 22f;
				}

				if (state.IsHovering) {
					SwitchState(StateFlyingHover);
				} else if (is_capped) {
					SwitchState(StateFlyingCapped);
				} else if (is_uphill) {
					SwitchState(StateFlyingUp);
				} else if (is_downhill) {
					SwitchState(StateFlyingDown);
				}
			} else {
				// Ground transitions run 2.2 times faster once the stage is complete.
				float rate = state.completed_current_stage ? 2.2f : 1.0f;
				// On near-flat ground, hill is reached only from hill or uphill, and valley only
				// from valley or downhill. From any other state, such as a flying one, nothing
				// changes here.
				if (-25 < state.recent_ground_angle && state.recent_ground_angle < 25) {
					if (fn_current_state == StateHill || fn_current_state == StateUphill) {
						SwitchState(StateHill, rate);
					}
					if (fn_current_state == StateValley || fn_current_state == StateDownhill) {
						SwitchState(StateValley, rate);
					}
				} else {
					if (state.mc_body.velocity.y < 0) {
						// The direction must hold for more than 0.2 s, as counted in FixedUpdate,
						// which filters out brief sign flips on slopes.
						if (move_down_duration > 0.2f) {
							SwitchState(StateDownhill, rate);
						}
					} else if (state.mc_body.velocity.y >= 0) {
						if (move_up_duration > 0.2f) {
							SwitchState(StateUphill, rate);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Applies the preset with no smoothing. current_camera_preset must be non-null.
	/// </summary>
	void ForceApplyCurrentCameraSetting()
	{
		Transform t_host = target_camera_transform_control.transform;
		t_host.localPosition = current_camera_preset.local_pos;
		t_host.localEulerAngles = current_camera_preset.local_angle + rotation_offset;
		target_camera_set.cam.fieldOfView = current_camera_preset.field_of_view;
	}

	void FixedUpdate()
	{
		if (state == null) {
			return;
		}
		// A vertical velocity of exactly zero counts as moving up, matching the >= 0 test in
		// Update.
		if (state.mc_body.velocity.y >= 0) {
			move_up_duration += Time.fixedDeltaTime;
			move_down_duration = 0;
		} else {
			move_up_duration = 0;
			move_down_duration += Time.fixedDeltaTime;
		}
	}

	/// <summary>
	/// Raises the control transform toward CAMERA_CLIP_Y_OFFSET above min_position when it is
	/// lower, covering 12 * deltaTime of the gap per frame (20% at 60 fps). Only y changes. Halving
	/// the SmoothDamp velocities weakens momentum that would keep pulling it down.
	/// </summary>
	void OnCameraClipped(Vector3 min_position)
	{
		// When MayBeZero reports the point as zero, no clamp happens.
		if (min_position.MayBeZero()) {
			return;
		}

		if (camera_clamp_delay <= 0) {
			Vector3 camera_pos = target_camera_transform_control.transform.position;
			if (camera_pos.y < min_position.y + CAMERA_CLIP_Y_OFFSET) {
				v_container_pos /= 2f;
				v_container_rot /= 2f;

				Vector3 last_camera_pos = target_camera_transform_control.transform.position;
				camera_pos.y = min_position.y + CAMERA_CLIP_Y_OFFSET;

				target_camera_transform_control.transform.position = last_camera_pos + ((camera_pos - last_camera_pos) * Time.deltaTime * 12);
			}
		}
	}

	/// <summary>
	/// During the grace period it only counts down. Afterwards, each frame it asks the endless
	/// stage for the level position at the camera and clamps against it. Without an endless stage
	/// it does nothing.
	/// </summary>
	void DetectEndlessStageCameraClipping()
	{
		if (camera_clamp_delay > 0) {
			camera_clamp_delay -= Time.deltaTime;
			return;
		}

		Vector3 clip_min_position = Vector3.zero;
		GameplayEndlessStage gameplay_endless_stage = endless_stage_control;

		if (gameplay_endless_stage != null) {
			clip_min_position = gameplay_endless_stage.GetLevelPos(target_camera_transform_control.position);

			camera_min_y_position = clip_min_position;
			OnCameraClipped(camera_min_y_position);
		}
	}

	void DetectCameraClipping()
	{
		// Assert control in stages
		if (stages_control == null || state.isGameover) {
			return;
		}

		if (camera_clamp_delay > 0) {
			camera_clamp_delay -= Time.deltaTime;
			return;
		}

		// Assert position satisfies current or next stage
		Vector3 clip_min_position = Vector3.zero;
		GameplayStage relevant_stage = null;

		// If current stage bounding also includes transition timing (it does)
		// Then current state = transitioning stage
		// And the entire target_camera_position ray trace will revert to look for next_stage instead
		if (stages_control.current_stage.IsInStage(target_camera_transform_control.position)) {
			relevant_stage = stages_control.current_stage;
		}
		// next_stage is checked second, so it wins when the camera lies in both stages.
		if (stages_control.next_stage.IsInStage(target_camera_transform_control.position)) {
			relevant_stage = stages_control.next_stage;
		}

		if (relevant_stage != null) {
			relevant_stage.GetCurrentOrNextLandingPoint(target_camera_transform_control.position, ref clip_min_position);

			camera_min_y_position = clip_min_position;
			OnCameraClipped(camera_min_y_position);
		}
	}

	void PlayBoostLines()
	{
	}

	/// <summary>
	/// Wind lines play only in fever mode with the capped, up or hover preset active. Null entries
	/// are skipped.
	/// </summary>
	void CheckWindlinesVisible()
	{
		bool windlines_visible = state.in_fever_mode;
		windlines_visible = windlines_visible && (current_camera_preset == flyingcapped_cam || current_camera_preset == flyingup_cam || current_camera_preset == flyinghover_cam);

		foreach (var wind_line_ps in ps_wind_lines) {
			if (wind_line_ps == null) continue;
			if (windlines_visible) {
				wind_line_ps.Play();
			} else {
				wind_line_ps.Stop();
			}
		}
	}

	void SetCameraPreset(Preset camera_preset)
	{
		current_camera_preset = camera_preset;

		CheckWindlinesVisible();

		if (hook_camera_preset_change != null) {
			hook_camera_preset_change(camera_preset);
		}
	}

	/// <summary>
	/// Requesting the current state returns early, leaving fn_previous_state and the multiplier
	/// unchanged. The running coroutine is stopped first, so only one state coroutine is active at
	/// a time.
	/// </summary>
	void SwitchState(Func<IEnumerator> fn_state, float speed_multiplier = 1f)
	{
		if (fn_current_state == fn_state) {
			return;
		}

		fn_previous_state = fn_current_state;
		transition_rate_multiplier = speed_multiplier;
		if (current_camera_state != null) {
			StopCoroutine(current_camera_state);
		}
		fn_current_state = fn_state;
		current_camera_state = fn_current_state();
		StartCoroutine(current_camera_state);
	}

	IEnumerator current_camera_state;

	/// <summary>
	/// Each state coroutine applies its preset on the first step and finishes after one frame.
	/// </summary>
	IEnumerator StateComplete()
	{
		SetCameraPreset(complete_cam);
		yield return true;
	}

	IEnumerator StateUphill()
	{
		SetCameraPreset(uphill_cam);
		yield return true;
	}

	IEnumerator StateHill()
	{
		SetCameraPreset(hill_cam);
		yield return true;
	}

	IEnumerator StateValley()
	{
		SetCameraPreset(valley_cam);
		yield return true;
	}

	IEnumerator StateDownhill()
	{
		SetCameraPreset(downhill_cam);
		yield return true;
	}

	IEnumerator StateFlyingUp()
	{
		SetCameraPreset(flyingup_cam);
		yield return true;
	}

	IEnumerator StateFlyingDown()
	{
		SetCameraPreset(flyingdown_cam);
		yield return true;
	}

	IEnumerator StateFlyingCapped()
	{
		SetCameraPreset(flyingcapped_cam);
		yield return true;
	}

	IEnumerator StateFlyingHover()
	{
		SetCameraPreset(flyinghover_cam);
		yield return true;
	}

	IEnumerator StateAirborneCamera()
	{
		SetCameraPreset(airbourne_cam);
		yield return true;
	}

	// End state handling cameras
	IEnumerator StateGameoverCamera()
	{
		SetCameraPreset(gameover_cam);
		current_camera_preset = gameover_cam;

		// Stopping following makes Update fade the host's catch-up over CAM_CHASE_DELTA.
		following = false;
		gameover_chase_delta = gameover_chase_duration + gameover_panback_duration;

		yield return new WaitForSeconds(2.5f);

		// After 2.5 s the body's z velocity is cut to a fifth, for example 50 to 10.
		Vector3 restore_velocity = mc_body.velocity;
		restore_velocity.z /= 5f;
		mc_body.velocity = restore_velocity;
	}

	float EaseInOut(float t)
	{
		t /= 1/2;
		if(t < 1) return 1/2 * (Mathf.Sqrt(1 - t * t) - 1) + 0;
		t -= 2;
		return 1/2 * (Mathf.Sqrt(1f - t * t) + 1) + 0;
	}
}
