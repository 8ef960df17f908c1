/*
 * Moves the character's Rigidbody from hold input and gameplay state. Start caches the body, its
 * drag and the global gravity, then subscribes to state hooks. FixedUpdate runs the per-step
 * order: start moving on the first hold while idle, drain stamina, force game over when stamina is
 * gone outside flight, apply running force or road snapping on the ground, smooth lane position,
 * control pitch in the air and count flips. Takeoff boosts and tilts velocity and raises gravity;
 * landing restores gravity, redirects velocity and scores the landing pitch, which can add combo
 * and stamina or end the game.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameplayMCControl : MonoBehaviour
{
	public System.Action hook_crash_landed_gameover;

	[Header("Components")]
	public GameplayMCState state;
	public GameplayMCAnim anim;
	private Rigidbody mc_body;

	[HideInInspector]
	public UIIngameInteraction ui_ingame_interaction;
	/// <summary>
	/// Reads hold input from the UI; the field is hidden in the inspector, so it must be assigned
	/// before the first FixedUpdate.
	/// </summary>
	bool is_holding{
		get{
			return ui_ingame_interaction.IsHolding;
		}
	}


	[System.Serializable]
	public class ControlRules
	{
		public float warmup_duration = 8;
		public float min_vy = -400;
		public float max_vy = 400;
		public float min_walking_speed = 16;
		public float max_walking_speed = 60;
		public float platform_gravity_force_weight = 90;
		public float platform_forward_force_weight = 45;
		public float smooth_landing_boost_bonus = 3000f;
		public float boost_item_bonus = 2000f;
	}
	public ControlRules control_rules;

	// warmup_time is for seamless downhill at lvl 0
	float warmup_damping_ratio = 0f;
	[System.Serializable]
	public class TransitionRules
	{
		public float hover_duration = 0.1f;

		public float base_distance = 480f;
		public Vector3 min_speed = new Vector3(0, 120, 100);
		public Vector3 max_speed = new Vector3(0, 145, 100);
	}
	public TransitionRules transition_rules;

	[System.Serializable]
	public class LaningRules
	{
		public int min_lane = -1;
		public int max_lane = 1;
		
		float mc_horizontal_velocity;
	}
	public LaningRules laning_rules;
	float smoothdamp_horizontal_velocity;

	public List<HoverControl> hover_controls = new List<HoverControl>();

	[System.Serializable]
	public class HoverControl
	{
		public int min_y = 30;
		public float hover_duration;
	}


	private bool flyingHovered = false;
	/// <summary>
	/// Air pitch rate in degrees per second: zero after restart and a random 90 to 270 from each
	/// takeoff.
	/// </summary>
	private float v_gameplay_auto_rotate_rate = 70f;

	public float getInAirForwardRotateSpeed()
	{
		return v_gameplay_auto_rotate_rate;
	}
	float base_drag;
	public Vector3 base_gravity;

	public float acc_ratio;
	void Start()
	{
		// Physics.gravity is global; the cached value lets landing undo the 1.4 times increase
		// applied at takeoff.
		base_gravity = Physics.gravity;
		mc_body = state.mc_body;
		base_drag = state.mc_body.drag;

		state.hook_mc_respawned += OnMCRespawn;
		state.hook_restart += OnRestart;
		state.hook_mc_passed_hill += OnMCPassedHill;

		state.hook_mc_landed += OnMCLanded;
		state.hook_mc_takeoff += OnMCTakeoff;
		state.hook_takeoff_complete_stage += OnMCTakeoffCompleteStage;
		state.hook_recent_flight_peaked += OnMCDescend;

		state.hook_item_collected +=OnItemCollected;

		StartWarmupDamping();
	}
	void OnRestart()
	{
		mc_body.velocity = Vector3.zero;
		mc_body.rotation = Quaternion.identity;
		gameplay_angle = Vector3.zero;
		v_gameplay_angle_x = 0f;
		v_gameplay_auto_rotate_rate = 0f;
		StartWarmupDamping();
	}
	void OnMCRespawn()
	{
		state.IsHovering = false;
		// Stopping all coroutines can interrupt a hover that disabled gravity, so gravity and drag
		// are restored here.
		StopAllCoroutines();

		state.mc_body.useGravity = true;
		state.mc_body.drag = base_drag;
	}
	void OnMCStartMoving()
	{
		// Falls back to 0.5 when no user data exists.
		acc_ratio = 0.5f;
		if(GameplayUserData.Instance != null)
		{
			acc_ratio = GameplayUserData.Instance.CalculateAccelerationRate();
		}
	}
	bool InputEnabled()
	{
		if(state.isGameover)
		{
			return false;
		}
		if(state.completed_current_stage)
		{
			return false;
		}
		return true;
	}
	void OnMCTakeoff()
	{
		flyingHovered = false;
		mc_body.velocity+= Vector3.forward * 10;
		// A perfect combo of 1 scales velocity by 1.2, 2 or more by 1.5, since the second check
		// overrides the first.
		mc_body.velocity = mc_body.velocity.RotateX(15);
		float speed_ratio = 1;

		if(state.perfect_combo > 0)
		{
			speed_ratio = 1.2f;
		}
		if(state.perfect_combo > 1)
		{
			speed_ratio = 1.5f;
		}
		mc_body.velocity *= speed_ratio;

		v_gameplay_auto_rotate_rate = Random.Range(90f, 270f);
		UIDebug.Text = v_gameplay_auto_rotate_rate;
		Physics.gravity = base_gravity * 1.4f;
	}
	void OnMCTakeoffCompleteStage()
	{
		state.ForceFeverMode();
	}
	void OnMCPassedHill()
	{

	}
	void OnMCLanded()
	{
		Physics.gravity = base_gravity * 1f;
		float ground_angle = state.last_landing_ground_angle;
		float offset = Mathf.Abs(state.last_landing_angle_offset);

		state.recent_landing_crashed = false;

		if(state.time_since_last_contact > 0.5f)
		{
			VibrationFacade.VibrateLand();
		}

		// A landing tilted under 40 degrees keeps its speed along the forward direction turned by
		// -25 degrees; over 40 keeps the direction flat, cuts speed to two thirds and marks a
		// crash. Exactly 40 leaves velocity unchanged.
		if(offset < 40)
		{
			Vector3 landing_velocity = state.recent_forward_dir.RotateX(-25);

			mc_body.velocity = landing_velocity * mc_body.velocity.magnitude;
		}
		else if(offset > 40)
		{
			mc_body.velocity = state.recent_forward_dir.RotateX(0) * mc_body.velocity.magnitude;
			mc_body.velocity *= 2f/3f;
			state.recent_landing_crashed = true;
		}
		CheckMCLandingScore();
		// Flip tracking resets after scoring, so the next flight counts from zero.
		recent_rotated_angle = 0f;
		state.ClearFlipCount();

	}
	public bool PerfectBias = false;
	void CheckMCLandingScore()
	{
		if(state.Idle || state.isGameover)
		{
			return;
		}
		// Compares the ground pitch with the air pitch plus 12 degrees. For ground -20 and air
		// pitch -50 the goal is -38, d is -18 and the landing is perfect. At 80 degrees or more
		// the game ends; between 40 and 80 play goes on but fever and combo are cleared.
		var ground_angle = Vector3.SignedAngle(Vector3.forward, state.recent_forward_dir, Vector3.right);
		int good_offset = 16 - 4;
		float goals_angle = gameplay_angle.x + good_offset;
		float d = Mathf.DeltaAngle(ground_angle, goals_angle);
		bool can_continue_gameplay = Mathf.Abs(d) < 80f;
		bool is_perfect = Mathf.Abs(d) < 40f;

		if(!can_continue_gameplay)
		{
			ForceGameover();
		}
		
		if(is_perfect)
		{
			state.ForceFeverMode();
			state.IncrementPerfectCombo();

			// A perfect landing refills 5% of the fuel value as stamina.
			float fuel = GameplayUserData.Instance.CalculateFuel() * 0.05f;

			state.RewardPerfectStamina(fuel);
		}
		else
		{	
			state.ClearFeverMode();
			state.ClearPerfectCombo();
		}
	}
	void ForceGameover()
	{
		// Higher drag slows the body after a crash before listeners are notified.
		mc_body.drag = 0.9f;
		if(hook_crash_landed_gameover != null)
		{
			hook_crash_landed_gameover();
		}
	}
	void OnMCDescend()
	{

	}
	void OnItemCollected(GameplayItem item)
	{
		if(item.feature_boost)
		{
			mc_body.AddForce(item.forward_dir * control_rules.boost_item_bonus);
		}
	}
	void OnDragLeft()
	{
		// A lane change needs the lane-change area and an airborne character, and stops at
		// min_lane.
		if(!state.OnLaneChangeArea)
		{
			return;
		}
		if(!state.IsAirbourne)
		{
			return;
		}
		if(state.current_lane <= laning_rules.min_lane)
		{
			return;
		}
		state.SetCurrentLane(state.current_lane - 1);
	}
	void OnDragRight()
	{
		if(!state.OnLaneChangeArea)
		{
			return;
		}
		if(!state.IsAirbourne)
		{
			return;
		}
		if(state.current_lane >= laning_rules.max_lane)
		{
			return;
		}
		state.SetCurrentLane(state.current_lane + 1);
	}

	void OnMCSlowedDown()
	{
	}
	void FixedUpdate()
	{
		// Cleared every step; only NewFixedUpdateRunningSpeed sets it again.
		state.control_running = false;
		if(state.Idle)
		{
			FixedUpdateIdle();
		}
		if(state.Idle || state.isGameover)
		{
			return;
		}

		// Holding costs 10 stamina per second, and not holding outside flight costs 5.
		if(is_holding)
		{
			state.SpendStamina(10.0f * Time.fixedDeltaTime);
		}
		if(!is_holding && !state.IsFlying)
		{
			state.SpendStamina(5.0f * Time.fixedDeltaTime);
		}
		if(state.OutOfStamina && !state.IsFlying)
		{
			ForceGameover();
		}

		if(!state.IsAirbourne)
		{
			NewFixedUpdateRunningSpeed();
		}

		FixedUpdateHorizontalMovement();
		FixedUpdateAirControl();

		RecordFlipCount();
	}
	void FixedUpdateIdle()
	{
		// The first hold while idle starts the run with the user's fuel, or 100 without user data.
		int fuel = 100;
		if(GameplayUserData.Instance != null)
		{
			fuel = GameplayUserData.Instance.CalculateFuel();
		}
		if(is_holding)
		{
			state.StartMoving(fuel);
			OnMCStartMoving();
		}
	}

	float hold_delta;

	Vector3 gameplay_angle;
	float v_gameplay_angle_x;

	/// <summary>
	/// hold_delta counts seconds of unbroken hold. On the ground or between stages pitch eases to
	/// the ground angle over 0.2 s. In flight pitch drops by the auto rate, plus up to 500 degrees
	/// per second while holding with stamina; the hold factor ramps 0.4 to 1 over 0.2 s, so 0.1 s
	/// of hold adds 350.
	/// </summary>
	void FixedUpdateAirControl()
	{
		if(is_holding)
		{
			hold_delta += Time.fixedDeltaTime;
		}
		else
		{
			hold_delta = 0;
		}
		if(state.Idle || !state.IsAirbourne || state.completed_current_stage || state.transitioning_between_stages)
		{
			gameplay_angle.x = Mathf.SmoothDampAngle
			(gameplay_angle.x, state.recent_ground_angle,
				ref v_gameplay_angle_x, 0.2f);	
			hold_delta = 0;
		}
		else if(state.IsFlying)
		{
			float progress = Mathf.InverseLerp(0, 0.2f, hold_delta);
			float rate = Mathf.Lerp(0.4f, 1f, progress);
			
			if(PerfectBias && Mathf.Abs(Mathf.DeltaAngle(gameplay_angle.x, 0.0f)) < 40f)
			{
				// The stored rate is halved again each step within 40 degrees of level, until the
				// next takeoff sets a new one.
				v_gameplay_auto_rotate_rate /= 2f;
			}

			float delta = v_gameplay_auto_rotate_rate * Time.fixedDeltaTime;
			if(is_holding && state.HaveStamina)
			{
				delta += 500 * Time.fixedDeltaTime * rate;
			}
			gameplay_angle -= Vector3.right * delta;
			recent_rotated_angle += delta;
		}
		// Euler angles are written every step, replacing the rotation physics produced.
		this.mc_body.transform.eulerAngles = gameplay_angle;
	}
	float recent_rotated_angle;
	void RecordFlipCount()
	{
		if(state.Idle || !state.IsAirbourne)
		{
			return;
		}
		// A flip counts once rotation passes 270 degrees: 269 gives 0, 270 gives 1 and 630 gives
		// 2.
		int count = Mathf.FloorToInt((recent_rotated_angle+90)/360.0f);
		state.RecordFlipCount(count);
	}
	bool control_mc_walking;
	void NewFixedUpdateRunningSpeed()
	{
		bool is_running = state.time_since_last_contact < 0.5f && !state.IsFlying;
		if(!is_running)
		{
			return;
		}
		// Speed cap is 300, 400 or 500 by combo, scaled by acc_ratio; combo 0 with ratio 0.5 gives
		// 150.
		float max_running_speed = 300;
		if(state.perfect_combo >= 1)
		{
			max_running_speed = 400;
		}
		if(state.perfect_combo >= 2)
		{
			max_running_speed = 500;
		}

		max_running_speed *= acc_ratio;

		state.control_running = state.stamina > 0f && is_holding && is_running && !snapping_to_road;

		// Without holding, velocity is eased over 0.14 s toward the road direction at 60, 100 or
		// 140 times acc_ratio; if that direction is almost zero length nothing is applied this
		// step.
		if(snapping_to_road)
		{
			float snapping_force = 60f;
			if(state.perfect_combo > 0)
			{
				snapping_force = 100f;
			}
			if(state.perfect_combo > 1)
			{
				snapping_force = 140f;
			}
			snapping_force *= acc_ratio;

			Vector3 bonus_snap_dir = state.GetMCLevelPos(2) - state.GetMCLevelPos(0);
			if(bonus_snap_dir.sqrMagnitude > 0.01f)
			{
				mc_body.velocity = Vector3.SmoothDamp(mc_body.velocity, bonus_snap_dir/bonus_snap_dir.magnitude * snapping_force, ref v_mc_v, 0.14f);
				return;
			}
		}
		else if(mc_body.velocity.sqrMagnitude < max_running_speed * max_running_speed)
		{
			// Below the cap the push is half the cap, and four times that below a third of it; a
			// cap of 150 pushes 75, or 300 under speed 50.
			float multiplier = max_running_speed/2f;
			float stage_2_speed = max_running_speed/3;
			if(mc_body.velocity.sqrMagnitude < stage_2_speed * stage_2_speed)
			{
				multiplier *= 4f;
			}
			Vector3 mc_v = state.recent_forward_dir.RotateX(-15);
			mc_body.AddForce(mc_v / mc_v.magnitude * multiplier);
		}
	}
	Vector3 v_mc_v;
	bool snapping_to_road{get{
		return state.HaveStamina && !is_holding && !state.IsFlying && !state.completed_current_stage;
	}}
	void FixedUpdatePulldownSpeed()
	{
		var v = mc_body.velocity;
		bool v_forward = v.z > 2;
		bool v_downward = 
			state.IsAirbourne == false && 
			v.y <= 0 &&
			state.recent_reverse_normal_dir.z < 0;
		
		if(!state.completed_current_stage && is_holding && v_forward && state.IsAirbourne)
		{
			// Turns velocity upward by up to 90 degrees per second, weighted by one minus the
			// warmup ratio, so it has no effect at warmup start.
			v = v.RotateX(-90 * Time.fixedDeltaTime * warmup_damping_ratio_reversed);
			mc_body.velocity = v;
			if(v.y < 0)
			{
				mc_body.AddForce(v.normalized * 5 * warmup_damping_ratio_reversed);
			}
			state.ManualPullDown();
		}
	}
	float warmup_damping_ratio_reversed{get{return 1f-warmup_damping_ratio;}}
	void FixedUpdateHorizontalMovement()
	{
		var position = this.mc_body.position;
		// Eases x toward current_lane times horizontal_lane_offset over 0.2 s; lane -1 with offset
		// 10 targets -10.
		position.x = Mathf.SmoothDamp
			(mc_body.position.x,
			state.horizontal_lane_offset * state.current_lane,
			ref smoothdamp_horizontal_velocity, 0.2f);
		this.mc_body.position = position;
	}
	void StartWarmupDamping()
	{
		// Stopping by name only works for coroutines started by name, so both calls use the string
		// form to keep one warmup running.
		StopCoroutine("CoWarmupDamping");
		StartCoroutine("CoWarmupDamping");
	}
	System.Collections.IEnumerator CoWarmupDamping()
	{
		for(float time = 0; time < control_rules.warmup_duration; time+=Time.deltaTime)
		{
			yield return true;
			// The ratio falls from 1 toward 0 over warmup_duration seconds, updated after each
			// frame.
			warmup_damping_ratio = Mathf.Lerp(1, 0, time/control_rules.warmup_duration);
		}
	}
	System.Collections.IEnumerator CoHover()
	{
		// Hovers only after a takeoff rank of 3 or more or in fever mode.
		if(state.recent_takeoff_rank >= 3 || state.in_fever_mode)
		{

		}
		else
		{
			yield break;
		}
		float y = state.recent_flying_offset_y;


		HoverControl best_hover_control = null;
		// Picks the control with the highest min_y not above the flight height; with 30 and 60 and
		// height 45 it takes 30.
		foreach(var hc in hover_controls)
		{
			if(y >= hc.min_y)
			{
				if(best_hover_control == null || best_hover_control.min_y < hc.min_y)
				{
					best_hover_control = hc;
				}
			}
		}
		if(best_hover_control == null)
		{
			yield break;
		}

		var body = state.mc_body;
		body.useGravity = false;
		state.IsHovering = true;

		Vector3 v = body.velocity;
		v.y = 0;
		body.velocity = v;
		float hover_duration = best_hover_control.hover_duration;
		// Gravity stays off for hover_duration seconds of fixed steps, or until the player holds.
		for(float time = 0; time < hover_duration; time += Time.fixedDeltaTime)
		{
			if(is_holding)
			{
				break;
			}
			yield return new WaitForFixedUpdate();
		}
		state.IsHovering = false;
		body.useGravity = true;
	}
	System.Collections.IEnumerator CoHoverTransitioning()
	{
		var body = state.mc_body;
		body.useGravity = false;
		state.IsHovering = true;

		Vector3 v = body.velocity;
		v.y = 0;
		body.velocity = v;
		float hover_duration = transition_rules.hover_duration;
		body.drag = 0;
		// Transition distance is the base plus forward speed times hover time, e.g. 480 + 100 ×
		// 0.1 = 490.
		float transition_distance = transition_rules.base_distance + v.z * hover_duration;
		state.recent_transition_distance = transition_distance;


		bool completed = false;
		for(float time = 0; time <= hover_duration; time += Time.fixedDeltaTime)
		{
			if(!completed)
			{
				// time starts at 0, so new stages are readied on the first step.
				if(time >= 0)
				{
					completed = true;
					state.ReadyNewStages();
				}
			}
			yield return new WaitForFixedUpdate();
		}
		state.IsHovering = false;
		body.drag = base_drag;
		body.useGravity = true;
	}
	float GetInputXOffset()
	{
		// Maps pointer x to -1..1 and applies a signed square root; a quarter of the screen gives
		// -0.5 and then about -0.71.
		float touch_x_offset = Input.mousePosition.x/Screen.width;
		touch_x_offset = touch_x_offset * 2.0f - 1;
		touch_x_offset = Mathf.Clamp(touch_x_offset, -1f, 1f);
		float touch_x_sqr = 0.5f;
		touch_x_offset = touch_x_offset > 0 ? 
			Mathf.Pow(touch_x_offset, touch_x_sqr) : 
			-Mathf.Pow(-touch_x_offset, touch_x_sqr);

		return touch_x_offset;
	}
}
