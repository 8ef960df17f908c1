/*
 * Tracks the player character's physics-driven state and broadcasts each change through public
 * Action hooks that other components subscribe to. Collision callbacks on the platform layer fill
 * a set of touching colliders and record surface directions. FixedUpdate turns that set into a
 * contact timer, and the timer drives the takeoff, passed-hill, landing and flight-peak
 * transitions. Restart resets the whole run and RestartRespawn drops the body back above a respawn
 * point, while stamina, combo, fever and distance counters change through public methods. Each
 * frame, Update passes the body position to the stage object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameplayMCState : MonoBehaviour
{
    public float distance_to_score_ratio = 0.5f;
    [HideInInspector]
    public GameplayEndlessStage stage;
    public Rigidbody mc_body;
    public Collider mc_collider;
    public PhysicMaterial normal_mat;
    public PhysicMaterial friction_mat;
    /// <summary>
    /// These two hooks start as empty lambdas so they can be invoked without a null check, as
    /// Reload and OnCollisionEnter do.
    /// </summary>
    public Action hook_reload = () => { };
    public Action hook_restart;
    public Action hook_enter_new_platform = () => { };
    public Action hook_mc_start_moving;
    public Action hook_mc_out_of_stamina;
    public Action hook_mc_respawned;
    public Action hook_mc_landed;
    public Action hook_mc_takeoff;
    public Action hook_mc_passed_hill;
    public Action hook_mc_pulled_down;
    public Action hook_mc_start_descend;
    public Action hook_recent_flight_peaked;
    public Action hook_mc_boosted;
    public Action hook_mc_completing_stage;
    public Action<bool> hook_fever_mode_change;
    public Action hook_gameover;
    public Action<GameplayItem> hook_item_collected;
    public Action<int> hook_character_switched_lane;
    public Action hook_perfect_combo_incremented;
    public Action hook_perfect_combo_cleared;
    public Action hook_perfect_reward_stamina;
    public Action hook_flip_combo_incremented;
    public Action hook_flip_combo_cleared;
    public Action hook_takeoff_complete_stage;
    public Action hook_ready_new_stage;
    public Action<GameplayStage> hook_landed_on_new_stage;
    public Action hook_just_got_highscore;
    public float airbourne_delay = 0.1f;
    public float horizontal_lane_offset = 48f;

    [Header("Respawn settings")]
    public float respawn_y_offset = 55f;
    /// <summary>
    /// RestartRespawn applies this velocity after lifting the body respawn_y_offset above the
    /// respawn point, so the character re-enters falling downward while drifting forward along z.
    /// </summary>
    public Vector3 respawn_velocity = new Vector3(0, -20, 3);
    public Vector3 position { get { return mc_body.position; } }
    /// <summary>
    /// recent_takeoff_rank counts entries from the start of this array until the first one the
    /// takeoff y velocity falls below.
    /// </summary>
    public float[] vy_takeoff_rank_tresholds;
    public int fever_mode_rank_treshold = 4;

    /// <summary>
    /// Holds takeoff ranks that rank_combo_score sums. SetFeverMode(false) clears it, and
    /// ForceFeverMode refills it with TAKEOFF_RANK_COMBO_COUNT entries.
    /// </summary>
    Queue<int> takeoff_rank_combo = new Queue<int>();
    static int TAKEOFF_RANK_COMBO_COUNT = 3;
    /// <summary>
    /// Shared by every instance, where -1 means not yet resolved. The first Awake looks the layer
    /// up by name, and the collision handlers compare colliders against it.
    /// </summary>
    static int LAYER_PLATFORM = -1;
    /// <summary>
    /// Example with thresholds {5, 10, 15} and takeoff y velocity 12: 12 ≥ 5 and 12 ≥ 10 give rank
    /// 2, and 12 &lt; 15 stops the loop. A value below the first entry, or an empty array, gives 0.
    /// </summary>
    public int recent_takeoff_rank
    {
        get
        {
            float y = this.recent_takeoff_velocity.y;
            int rank = 0;
            for (int i = 0; i < this.vy_takeoff_rank_tresholds.Length; i++)
            {
                if (y < this.vy_takeoff_rank_tresholds[i]) break;
                rank++;
            }
            return rank;
        }
    }
    /// <summary>
    /// After ForceFeverMode with a combo count of 3 and a threshold of 4, the queue holds 0, 0, 4,
    /// so the score is 4.
    /// </summary>
    public int rank_combo_score
    {
        get
        {
            int score = 0;
            foreach (int rank in this.takeoff_rank_combo)
            {
                score += rank;
            }
            return score;
        }
    }
    public bool transitioning_between_stages { get; private set; }
    public bool in_fever_mode { get; private set; }
    public bool manual_pulled_down { get; private set; }
    public bool completed_current_stage { get; private set; }
    [HideInInspector]
    public bool user_touch_hold;  //check if user holding and moving
    [HideInInspector]
    public bool control_running; //force register touch, adjusting speeds
    public int current_lane = 0;   //from -1 to 1

    public float max_stamina;
    public float stamina;
    Vector3 base_position;

    /// <summary>
    /// After leaving a platform collider, FixedUpdate stops recording contact, velocity and flight
    /// data for this long (about 0.167 s), so those values stay frozen for that time.
    /// </summary>
    const float AIRBOURNE_CONTACT_UPDATE_DELAY = 1f / 6f;
    float airbourne_contact_update_delay;
    /// <summary>
    /// Used twice: as the cooldown in seconds between passed-hill events, and as the 0.8 fraction
    /// of platform length that OnMCTakeoff passes to PassTreshold.
    /// </summary>
    const float PASSED_HILL_TRIGGER_DELAY = 0.8f;
    float passed_hill_trigger_delay;
    bool wasAirbourne = false;
    /// <summary>
    /// Platform-layer colliders currently being touched. Enter adds to it and Exit removes from it,
    /// and the set keeps one collider from being counted twice. A count above zero means
    /// has_contact.
    /// </summary>
    HashSet<Collider> contact_colliders = new HashSet<Collider>();
    public bool has_contact { get; private set; }
    public float time_since_last_contact { get; private set; }
    public Vector3 recent_velocity { get; private set; }
    public float recent_velocity_magnitude { get; private set; }
    public float recent_velocity_angle { get; private set; }
    public Vector3 recent_quarter_normal_dir { get; private set; }
    public Vector3 recent_forward_dir { get; private set; }
    public Vector3 recent_reverse_normal_dir { get; private set; }
    public bool recent_landing_crashed { get; set; }
    public float last_landing_angle_offset { get; private set; }
    public float last_landing_ground_angle { get; private set; }
    public float recent_ground_angle { get; private set; }
    public Vector3 recent_takeoff_position { get; private set; }
    public Vector3 recent_takeoff_velocity { get; private set; }
    public float recent_flying_offset_y { get; private set; }
    public bool recent_flight_peaked { get; private set; }
    public float recent_flight_peaked_height { get; private set; }
    /// <summary>
    /// The contact timer only starts growing after the post-exit delay has run out. With the
    /// defaults, the character therefore reads as airborne roughly 1/6 s + 0.1 s ≈ 0.27 s after
    /// leaving the ground.
    /// </summary>
    public bool IsAirbourne { get { return time_since_last_contact >= this.airbourne_delay; } }
    public bool IsFlying { get; private set; }
    public bool IsHovering { get; set; } //controlling positional y?
    public float recent_transition_distance { get; set; }
    public bool OnNoPlatforms { get; private set; }
    public bool OnLaneChangeArea { get; private set; }

    public bool Idle { get; private set; } //not moving from takeoff

    public Vector3 respawn_position { get; private set; }
    public bool isGameover { get; private set; }
    public int perfect_combo { get; private set; }
    public int flip_combo { get; private set; }
    void Awake()
    {
        // base_position is cached here as the zero point for distance scoring and as the place
        // Restart returns the body to.
        this.stamina = this.max_stamina = 100f;
        this.base_position = this.mc_body.position;
        if (LAYER_PLATFORM < 0) LAYER_PLATFORM = LayerMask.NameToLayer("Platform");
    }
    /// <summary>
    /// Because Start is a coroutine, the yield resumes it on the next frame. The saved highscore is
    /// therefore read one frame after the other resets.
    /// </summary>
    IEnumerator Start()
    {
        this.Idle = true;
        this.wasAirbourne = false;
        this.isGameover = false;
        this.in_fever_mode = false;
        this.current_lane = 0;
        this.mc_body.GetComponent<Collider>().enabled = true;
        yield return true;
        this.distance_highscore = GameplayUserData.InstanceData.distance_highscore;
    }
    /// <summary>
    /// InverseLerp clamps to the range 0 to 1, so negative stamina reads as 0. For example, 30
    /// stamina out of a 120 maximum gives 0.25.
    /// </summary>
    public float StaminaRate { get { return Mathf.InverseLerp(0f, this.max_stamina, this.stamina); } }
    public bool HaveStamina { get { return this.stamina > 0f; } }
    public bool OutOfStamina { get { return this.stamina <= 0f; } }
    public void Reload()
    {
        this.Restart();
        this.hook_reload();
    }

    public bool already_respawned { get; private set; }
    /// <summary>
    /// RestartRespawn places the body at base_position plus the y offset with respawn_velocity. The
    /// lines after it then overwrite the position with base_position exactly and reset rotation,
    /// while the respawn velocity stays. friction_mat replaces the normal_mat that RestartRespawn
    /// set, and it stays until StartMoving switches back.
    /// </summary>
    public void Restart()
    {
        this.interacting_platform = null;
        this.interacting_platform_is_complete_platform = false;
        this.completed_current_stage = false;
        this.transitioning_between_stages = false;
        this.current_lane = 0;
        this.respawn_position = this.base_position;
        this.RestartRespawn();
        this.distance = 0f;  //only do this on restart

        this.stage.Respawn();
        this.mc_body.position = this.base_position;
        this.mc_body.rotation = Quaternion.identity;

        this.already_respawned = false;
        this.Idle = true;
        this.mc_collider.sharedMaterial = this.friction_mat;

        if (this.hook_restart != null) this.hook_restart();
    }

    /// <summary>
    /// StopAllCoroutines cancels a pending CoStopOnGameover, so its gravity-off step cannot land on
    /// the freshly respawned body.
    /// </summary>
    public void RestartRespawn()
    {
        this.already_respawned = true;
        this.recently_get_highscore = false;
        this.contact_colliders.Clear();
        this.StopAllCoroutines();
        this.IsFlying = false;
        this.mc_body.useGravity = true;
        this.mc_body.position = this.respawn_position + (Vector3.up * this.respawn_y_offset);
        this.mc_body.velocity = this.respawn_velocity;
        this.wasAirbourne = false;
        this.SetFeverMode(false);
        this.isGameover = false;
        this.current_lane = 0;
        this.recent_flight_peaked = true;
        this.mc_collider.sharedMaterial = this.normal_mat;
        this.ClearPerfectCombo();
        this.stamina = this.max_stamina;

        // The lane comes from the respawn x with a ±1 dead zone. For example, x = -48 gives lane
        // -1, x = 0.5 gives lane 0, and x = 48 gives lane 1.
        int lane = 0;
        if (this.respawn_position.x < -1f)
            lane = -1;
        if (this.respawn_position.x > 1f)
            lane = 1;
        // current_lane was just set to 0, so the lane hook only fires when the respawn lane is -1
        // or 1.
        this.SetCurrentLane(lane);

        if (this.hook_mc_respawned != null) this.hook_mc_respawned();
    }

    /// <summary>
    /// The pulled-down hook fires only for the first pull since the last takeoff or landing,
    /// because OnMCTakeoff and OnMCLanded both clear the flag.
    /// </summary>
    public void ManualPullDown()
    {
        bool was_pulled_down = this.manual_pulled_down;
        this.manual_pulled_down = true;
        if (!this.IsAirbourne && was_pulled_down) return;
        if (!was_pulled_down)
        {
            if (this.hook_mc_pulled_down != null) this.hook_mc_pulled_down();
        }
    }
    /// <summary>
    /// A takeoff with rank 1 or higher from the stage's last platform starts a stage transition if
    /// it happens at or past 80% of that platform's length. For example, with platform z running
    /// from 100 to 200, a takeoff at z = 185 gives 0.85, which is at least 0.8.
    /// </summary>
    void OnMCTakeoff()
    {
        this.IsFlying = true;
        this.recent_flight_peaked = false;
        this.recent_flight_peaked_height = 0f;
        this.manual_pulled_down = false;
        // This is the height reference that FixedUpdateRecordFlyingInfo measures flight offsets
        // from.
        this.recent_takeoff_position = this.mc_body.position;
        if (this.recent_takeoff_rank >= 1 && this.interacting_platform_is_complete_platform)
        {
            if (this.interacting_platform.PassTreshold(this.mc_body.position, PASSED_HILL_TRIGGER_DELAY))
            {
                OnMCTakeoffNewLevel();
            }
        }
        if (this.hook_mc_takeoff != null) this.hook_mc_takeoff();
    }

    void OnMCTakeoffNewLevel()
    {
        this.transitioning_between_stages = true;
        if (this.hook_takeoff_complete_stage != null) this.hook_takeoff_complete_stage();
    }

    /// <summary>
    /// Both angles are measured about the x axis, in the y-z plane. The first is between the
    /// arrival velocity and the surface's forward direction, and the second is the slope of the
    /// ground compared with straight up.
    /// </summary>
    void OnMCLanded()
    {
        this.last_landing_angle_offset = Vector3.SignedAngle(this.recent_velocity, this.recent_forward_dir, Vector3.left);
        this.last_landing_ground_angle = Vector3.SignedAngle(Vector3.up, -this.recent_reverse_normal_dir, Vector3.left);

        this.recent_flight_peaked = true;
        this.IsFlying = false;
        this.manual_pulled_down = false;
        this.transitioning_between_stages = false;
        if (this.hook_mc_landed != null) this.hook_mc_landed();
    }

    void OnMCLandOnPlatform()
    {

    }

    void OnMCPassedHill()
    {
        this.IsFlying = false;
        if (this.hook_mc_passed_hill != null) this.hook_mc_passed_hill();
    }

    void OnGameover()
    {
        this.mc_collider.sharedMaterial = this.friction_mat;

        if (this.distance > this.distance_highscore)
        {
            this.distance_highscore = this.distance;
        }
        if (this.hook_gameover != null) this.hook_gameover();
        this.StartCoroutine(CoStopOnGameover());
    }

    public void ReadyNewStages()
    {
        if (this.hook_ready_new_stage != null) this.hook_ready_new_stage();
    }

    public GameplayPlatform interacting_platform { get; private set; }
    bool interacting_platform_is_complete_platform;
    /// <summary>
    /// Only platform-layer colliders count. Colliders without a GameplayPlatform parent still add
    /// contact and can trigger a landing, but they do not change interacting_platform. Touching the
    /// same platform again does not fire the new-platform hook.
    /// </summary>
    void OnCollisionEnter(Collision col)
    {
        if (col.collider.gameObject.layer == LAYER_PLATFORM)
        {
            var new_platform = col.collider.gameObject.GetComponentInParent<GameplayPlatform>();
            if (new_platform != null)
            {
                bool new_landing_trigger = new_platform != this.interacting_platform;
                this.interacting_platform = new_platform;
                // This is true when the platform is the last one of its stage, which is what lets
                // OnMCTakeoff start a stage transition.
                this.interacting_platform_is_complete_platform = new_platform.stage != null && new_platform == new_platform.stage.last_platform;
                if (new_landing_trigger)
                {
                    this.hook_enter_new_platform();
                }
            }
            this.contact_colliders.Add(col.collider);

            RecordDirections(col);
            // Short separations are not reported as landings. Because the timer only grows after
            // the 1/6 s exit delay, a landing needs roughly 0.37 s since the previous collider was
            // left.
            if (this.time_since_last_contact > 0.2f)
            {
                OnMCLanded();
            }
            if (new_platform != null)
            {
                OnMCLandOnPlatform();
            }
            // Velocity is recorded only after OnMCLanded has run, so the landing angles use the
            // velocity from before the impact.
            this.FixedUpdateRecordVelocity();
        }
    }
    void OnCollisionStay(Collision col)
    {
        if (col.collider.gameObject.layer == LAYER_PLATFORM)
        {
            this.RecordDirections(col);
        }
    }
    /// <summary>
    /// Every exit restarts the recording delay. The body velocity at the moment of leaving becomes
    /// the takeoff velocity that recent_takeoff_rank ranks.
    /// </summary>
    void OnCollisionExit(Collision col)
    {
        if (col.collider.gameObject.layer == LAYER_PLATFORM)
        {
            this.contact_colliders.Remove(col.collider);
            this.airbourne_contact_update_delay = AIRBOURNE_CONTACT_UPDATE_DELAY;
            this.recent_takeoff_velocity = this.mc_body.velocity;
        }
    }

    public void StartMoving(float max_stamina = 100f)
    {
        this.Idle = false;
        this.mc_collider.sharedMaterial = this.normal_mat;
        this.max_stamina = max_stamina;
        this.stamina = max_stamina;
        if (this.hook_mc_start_moving != null) this.hook_mc_start_moving();
    }

    /// <summary>
    /// The out-of-stamina hook fires once, on the call that crosses to zero, and later calls return
    /// early. For example, stamina 5 with amount 8 becomes -3 and fires the hook.
    /// </summary>
    public void SpendStamina(float amount)
    {
        if (this.OutOfStamina) return;
        this.stamina -= amount;
        if (this.stamina <= 0f)
        {
            if (this.hook_mc_out_of_stamina != null) this.hook_mc_out_of_stamina();
        }
    }

    public void IncrementPerfectCombo()
    {
        this.perfect_combo++;
        if (this.hook_perfect_combo_incremented != null) this.hook_perfect_combo_incremented();
    }
    public void ClearPerfectCombo()
    {
        this.perfect_combo = 0;
        if (this.hook_perfect_combo_cleared != null) this.hook_perfect_combo_cleared();
    }

    public float recent_rewarded_stamina;
    /// <summary>
    /// The stored amount is the requested reward, not what was actually added after the cap. For
    /// example, stamina 95 with max 100 and a reward of 10 ends at 100 but records 10.
    /// </summary>
    public void RewardPerfectStamina(float stamina)
    {
        this.recent_rewarded_stamina = stamina;
        this.stamina += stamina;
        if (this.stamina > this.max_stamina) this.stamina = this.max_stamina;
        if (this.hook_perfect_reward_stamina != null) this.hook_perfect_reward_stamina();
    }

    /// <summary>
    /// flip_combo is raised one step at a time up to count, with one hook call per step, so every
    /// flip in between is reported. For example, going from 1 to a count of 3 fires twice. A count
    /// at or below the current value does nothing.
    /// </summary>
    public void RecordFlipCount(int count)
    {
        while (this.flip_combo < count)
        {
            this.flip_combo++;
            if (this.hook_flip_combo_incremented != null) this.hook_flip_combo_incremented();
        }
    }
    public void ClearFlipCount()
    {
        this.flip_combo = 0;
        if (this.hook_flip_combo_cleared != null) this.hook_flip_combo_cleared();
    }

    public void ClearFeverMode()
    {
        this.takeoff_rank_combo.Clear();
        this.SetFeverMode(false);
    }

    /// <summary>
    /// Turning fever off always empties the rank queue, even when fever is already off. The hook
    /// fires only on a real change.
    /// </summary>
    void SetFeverMode(bool in_fever_mode)
    {
        if (in_fever_mode == false)
        {
            this.takeoff_rank_combo.Clear();
        }
        if (in_fever_mode == this.in_fever_mode) return;
        this.in_fever_mode = in_fever_mode;
        if (this.hook_fever_mode_change != null) this.hook_fever_mode_change(this.in_fever_mode);
    }

    /// <summary>
    /// With a combo count of 3, this enqueues 0, 0 and then the threshold, which gives a full queue
    /// whose score equals the threshold.
    /// </summary>
    public void ForceFeverMode()
    {
        this.takeoff_rank_combo.Clear();
        for (int i = 1; i < TAKEOFF_RANK_COMBO_COUNT; i++)
        {
            this.takeoff_rank_combo.Enqueue(0);
        }
        this.takeoff_rank_combo.Enqueue(this.fever_mode_rank_treshold);
        this.SetFeverMode(true);
    }

    /// <summary>
    /// Three seconds after game over, the body stops falling and comes to rest in place, unless
    /// RestartRespawn has cancelled this coroutine first.
    /// </summary>
    IEnumerator CoStopOnGameover()
    {
        yield return new WaitForSeconds(3.0f);
        this.mc_body.useGravity = false;
        this.mc_body.velocity = Vector3.zero;
    }

    /// <summary>
    /// Ignored after game over. Subscribers receive the item before item.Collect runs, and boost
    /// items also raise the boosted hook.
    /// </summary>
    public void CollidedWithItem(GameplayItem item)
    {
        if (this.isGameover) return;
        if (this.hook_item_collected != null) this.hook_item_collected(item);
        item.Collect();
        if (item.feature_boost)
        {
            if (this.hook_mc_boosted != null) this.hook_mc_boosted();
        }
    }

    void Update()
    {
        this.UpdateSyncWithStages();
    }

    /// <summary>
    /// Distance and airborne transitions run on every physics step. Contact, velocity and flight
    /// recording pause while the post-exit delay counts down.
    /// </summary>
    void FixedUpdate()
    {
        this.FixedUpdateDistance();
        this.FixedUpdateRecordAirbourneState();
        if (this.airbourne_contact_update_delay > 0f)
        {
            this.airbourne_contact_update_delay -= Time.fixedDeltaTime;
        }
        else
        {
            this.FixedUpdateRecordContact();
            this.FixedUpdateRecordVelocity();
            this.FixedUpdateRecordFlyingInfo();
        }
    }

    public float distance { get; private set; }
    public float distance_highscore { get; private set; }
    public bool recently_get_highscore { get; private set; }

    /// <summary>
    /// Distance is the largest forward z displacement so far, times the ratio, so it never
    /// decreases. For example, base z 0, z 240 and ratio 0.5 give 120. distance_highscore only
    /// changes in OnGameover, so the hook compares against the previous best, and it fires at most
    /// once per respawn.
    /// </summary>
    void FixedUpdateDistance()
    {
        if (this.isGameover) return;
        float disp = this.mc_body.position.z - this.base_position.z;
        disp *= this.distance_to_score_ratio;
        this.distance = Mathf.Max(disp, this.distance);
        if (!this.recently_get_highscore)
        {
            if (this.distance > this.distance_highscore)
            {
                this.recently_get_highscore = true;
                if (this.hook_just_got_highscore != null) this.hook_just_got_highscore();
            }
        }
    }

    /// <summary>
    /// A takeoff is the switch from grounded to airborne with upward velocity, so rolling off an
    /// edge while falling is not a takeoff. A passed hill is a grounded step where y velocity turns
    /// negative while the recorded velocity, still from the previous step, was not negative. A 0.8
    /// s cooldown follows each passed hill.
    /// </summary>
    void FixedUpdateRecordAirbourneState()
    {
        if (!this.wasAirbourne && this.IsAirbourne && this.mc_body.velocity.y > 0f)
        {
            this.OnMCTakeoff();
        }

        if (this.passed_hill_trigger_delay > 0f)
        {
            this.passed_hill_trigger_delay -= Time.fixedDeltaTime;
        }
        else if (!this.wasAirbourne && !this.IsAirbourne && this.mc_body.velocity.y < 0f && this.recent_velocity.y >= 0f)
        {
            this.OnMCPassedHill();
            this.passed_hill_trigger_delay = PASSED_HILL_TRIGGER_DELAY;
        }

        this.wasAirbourne = this.IsAirbourne;
    }

    void FixedUpdateRecordContact()
    {
        this.has_contact = this.contact_colliders.Count > 0;
        if (this.has_contact)
        {
            this.time_since_last_contact = 0f;
        }
        else
        {
            this.time_since_last_contact += Time.fixedDeltaTime;
        }
    }

    void FixedUpdateRecordVelocity()
    {
        this.recent_velocity = this.mc_body.velocity;
        this.recent_velocity_magnitude = this.mc_body.velocity.magnitude;
        // The angle of travel in the y-z plane, measured from +z about the x axis.
        this.recent_velocity_angle = Vector3.SignedAngle(Vector3.forward, this.recent_velocity, Vector3.right);
    }

    /// <summary>
    /// The peak is marked on the first step the height offset stops rising, which is not
    /// necessarily the maximum. For example, offsets 3.0, 3.4, 3.3 mark the peak at 3.3.
    /// </summary>
    void FixedUpdateRecordFlyingInfo()
    {
        if (!this.IsFlying) return;
        float flight_offset_y = this.mc_body.position.y - this.recent_takeoff_position.y;
        if (!this.recent_flight_peaked && flight_offset_y <= this.recent_flying_offset_y)
        {
            this.recent_flight_peaked = true;
            this.recent_flight_peaked_height = flight_offset_y;
            if (this.hook_recent_flight_peaked != null) this.hook_recent_flight_peaked();
        }
        this.recent_flying_offset_y = flight_offset_y;
    }

    /// <summary>
    /// Only the first contact's normal is used. Rotating the normal 90° about the x axis gives a
    /// direction along the surface, which is +z on flat ground. The 80° rotation stops 10° short,
    /// tilting it toward the normal, so the ground angle is 10° in size on flat ground.
    /// </summary>
    void RecordDirections(Collision col)
    {
        Vector3 normal = col.contacts[0].normal;
        this.recent_reverse_normal_dir = -normal.normalized;
        this.recent_forward_dir = Quaternion.AngleAxis(-90f, Vector3.left) * normal;
        this.recent_quarter_normal_dir = Quaternion.AngleAxis(-80f, Vector3.left) * normal;
        this.recent_ground_angle = Vector3.SignedAngle(Vector3.forward, this.recent_quarter_normal_dir, Vector3.right);
    }

    /// <summary>
    /// The lane hook is invoked without a null check and fires only when the lane actually changes.
    /// </summary>
    public void SetCurrentLane(int lane)
    {
        if (lane == this.current_lane)
        {
            // already at same lane
            return;
        }

        this.current_lane = lane;

        this.hook_character_switched_lane(this.current_lane);
    }

    public void UpdateSyncWithStages()
    {
        this.stage.SyncWithMCPos(this.mc_body.position);
    }

    /// <summary>
    /// The respawn point is taken from the body's current level position before isGameover is set.
    /// Setting isGameover stops distance scoring and makes item collisions ignored.
    /// </summary>
    public void ForceGameover()
    {
        this.respawn_position = this.GetMCLevelPos(0f);
        this.isGameover = true;
        this.OnGameover();
    }

    /// <summary>
    /// The offset moves the sampled position along z before the stage maps it to a level position.
    /// </summary>
    public Vector3 GetMCLevelPos(float offset = 0f)
    {
        Vector3 pos = this.mc_body.position;
        pos += Vector3.forward * offset;
        return this.stage.GetLevelPos(pos);
    }
}
