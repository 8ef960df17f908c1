/*
 * Keeps the course running as a chain of pooled GameplayStage objects. At start it pads the stage
 * lists, builds pools, initializes every stage and lays out one starting stage. When the player
 * state reports landing on a new stage, GenNextStage takes a pooled stage, restarts it and places
 * it after the landed one. A two-entry queue deactivates the oldest stage. The public queries
 * answer landing, respawn and completion questions by choosing current_stage or next_stage,
 * depending on whether the player is inside current_stage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameplayStagesControl : MonoBehaviour, InterfaceStagesToControl
{
    /// <summary>
    /// Holds at most two stages; when a third is enqueued, the oldest is dequeued and deactivated
    /// unless it is the stage just chosen.
    /// </summary>
    Queue<GameplayStage> stage_queue = new Queue<GameplayStage>();

    public GameObject base_level_marker;

    /// <summary>
    /// Invoked from GenNextStage only once the level has run for 2 seconds.
    /// </summary>
    public System.Action hook_stage_advanced;

    public GameplayStage current_stage { get; private set; }

    public GameplayStage next_stage { get; private set; }

    /// <summary>
    /// Extra z gap handed to ContinueFromStage when a new stage is placed.
    /// </summary>
    public float stage_z_offset = 150;
    /// <summary>
    /// Margin trimmed from both ends of the gap between stages in MCOnLaneChangeArea.
    /// </summary>
    public float inbetween_change_lane_area_buffer = 30;


    public GameplayMCState state;
    public GameplayStage base_stage;

    public GameplayLighting gameplay_lighting;

    public List<GameplayStage> starting_stages = new List<GameplayStage>();
    ObjectPool<GameplayStage> starting_stages_pool;
    
    public List<GameplayStage> intermediate_stages = new List<GameplayStage>();
    ObjectPool<GameplayStage> intermediate_stages_pool;

    public List<GameplayStage> hard_stages = new List<GameplayStage>();
    ObjectPool<GameplayStage> hard_stages_pool;

    List<GameplayStage> stages;

    /// <summary>
    /// Stages generated by the latest GenNextStage; they are synced each physics step and included
    /// in landing queries.
    /// </summary>
    List<GameplayStage> new_stage_candidates = new List<GameplayStage>();

    /// <summary>
    /// Padding runs in Awake so the lists are full before Start builds the pools; starting_stages
    /// must hold at least one stage.
    /// </summary>
    void Awake()
    {
        CheckMinimumStageCount();
    }

    /// <summary>
    /// Every stage, including the padded clones, gets a marker instance and an Init call before
    /// OnReplay lays out the first stage. The landed hook is assigned rather than added, so it
    /// replaces any earlier handler.
    /// </summary>
    void Start()
    {
        stages = new List<GameplayStage>();
        stages.AddRange( starting_stages );
        stages.AddRange( intermediate_stages );
        stages.AddRange( hard_stages );
        foreach(var stage in stages)
        {
            Instantiate(base_level_marker, stage.transform);
        }
        
        starting_stages_pool = new ObjectPool<GameplayStage>( starting_stages, true );
        intermediate_stages_pool = new ObjectPool<GameplayStage>( intermediate_stages, false );
        hard_stages_pool = new ObjectPool<GameplayStage>( hard_stages, true );

        state.hook_restart += OnReplay;
        state.hook_landed_on_new_stage = OnMCReachNewStage;

        foreach(var stage in starting_stages)
        {
            stage.Init();
        }
        foreach(var stage in intermediate_stages)
        {
            stage.Init();
        }
        foreach(var stage in hard_stages)
        {
            stage.Init();
        }

        OnReplay();
    }

    /// <summary>
    /// Each list is padded to three entries with clones of starting_stages[0] placed beside it; for
    /// example, an empty hard_stages list receives three such clones.
    /// </summary>
    void CheckMinimumStageCount()
    {
        if(starting_stages.Count < 3)
        {
            while(starting_stages.Count < 3)
            {
                var clone = Instantiate(starting_stages[0], starting_stages[0].transform.parent);
                starting_stages.Add(clone);
            }
        }

        if ( intermediate_stages.Count < 3 )
        {
            while ( intermediate_stages.Count < 3 )
            {
                var clone = Instantiate( starting_stages[0], starting_stages[0].transform.parent );
                intermediate_stages.Add( clone );
            }
        }

        if ( hard_stages.Count < 3 )
        {
            while ( hard_stages.Count < 3 )
            {
                var clone = Instantiate( starting_stages[0], starting_stages[0].transform.parent );
                hard_stages.Add( clone );
            }
        }
    }

    /// <summary>
    /// Deactivates every stage, shuffles, and makes one starting stage both current and next at the
    /// local origin, with the queue holding only that stage.
    /// </summary>
    void OnReplay()
    {
        new_stage_candidates.Clear();

        foreach ( var starting_stage in starting_stages )
            starting_stage.gameObject.SetActive( false );

        foreach ( var intermediate_stage in intermediate_stages )
            intermediate_stage.gameObject.SetActive( false );

        foreach ( var hard_stage in hard_stages )
            hard_stage.gameObject.SetActive( false );

        starting_stages_pool.Shuffle();
        intermediate_stages.Shuffle();
        hard_stages.Shuffle();

        stage_number = 0;
        current_stage = next_stage = starting_stages_pool.Next();
        next_stage.gameObject.SetActive(true);
        next_stage.Restart();        
        next_stage.transform.localPosition = Vector3.zero;

        stage_queue.Clear();
        stage_queue.Enqueue( next_stage );
    }



    /// <summary>
    /// The landed stage becomes next_stage first, so GenNextStage shifts it into current_stage and
    /// places the new stage after it.
    /// </summary>
    void OnMCReachNewStage( GameplayStage stage )
    {
        stage.ScrollInBackground();

        next_stage = stage;
        GenNextStage();
    }


    /// <summary>
    /// Reset to 0 by OnReplay and increased once for each generated stage.
    /// </summary>
    public int stage_number { get; private set; }
    GameplayStage GetNextStage()
    {
        stage_number++;

        if ( stage_number < 1 )
        {
            return starting_stages_pool.Next();
        }
        
        return intermediate_stages_pool.Next();
    }

    /// <summary>
    /// Each stage is activated so Restart can reset its children, placed after next_stage, then
    /// left inactive here.
    /// </summary>
    void GenNextStage()
    {        
        new_stage_candidates.Clear();
        for ( int stage_index = 0; stage_index < 1; stage_index++ )
        {
            GameplayStage stage = GetNextStage();
            stage.gameObject.SetActive( true );
            stage.Restart();
            stage.ContinueFromStage( next_stage, stage_z_offset );
            stage.gameObject.SetActive( false );

            new_stage_candidates.Add( stage );
        }
        GameplayStage chosen_stage = new_stage_candidates[0];


        current_stage = next_stage;
        next_stage = chosen_stage;

        stage_queue.Enqueue( chosen_stage );
        if ( stage_queue.Count > 2 )
        {
            var invalid_stage = stage_queue.Dequeue();
            if ( invalid_stage != chosen_stage )
                invalid_stage.gameObject.SetActive( false );
        }

        // During the first 2 seconds after level load, the advance hook is skipped.
        if ( Time.timeSinceLevelLoad < 2.0f )
            return;

        OnStageAdvanced();
    }

    void SyncPlatformsAppearance()
    {

        current_stage.SyncPlatformAndItemAppearance( state.mc_body.position );

        foreach ( var stage in new_stage_candidates )
            stage.SyncPlatformAndItemAppearance( state.mc_body.position );
    }

    /// <summary>
    /// Appearance syncing stops once the game is over.
    /// </summary>
    private void FixedUpdate()
    {
        if ( state.isGameover )
            return;

        SyncPlatformsAppearance();
    }

    void OnStageAdvanced()
    {
        if ( hook_stage_advanced != null )
            hook_stage_advanced();
    }

    public void TransitionLighting()
    {
    }


    /// <summary>
    /// Re-anchors each candidate after current_stage using the state's recent transition distance.
    /// Candidate k is shifted right by k lane offsets, so candidate 0 is not shifted, and all are
    /// pushed forward by z_offset.
    /// </summary>
    public void SyncNewStagesPosition(float z_offset = 0)
    {
        for(int k = 0; k < new_stage_candidates.Count; k++)
        {
            GameplayStage stage = new_stage_candidates[k];
            stage.ContinueFromStage(current_stage, state.recent_transition_distance);
            stage.transform.position += Vector3.right * k * state.horizontal_lane_offset;
            stage.transform.position += Vector3.forward * z_offset;
        }
    }

    /// <summary>
    /// x and z come from next_stage's next landing point; y becomes the lowest y found among
    /// next_stage and every candidate, checking both the next and clamped landing points.
    /// </summary>
    public void GetCandidateMinLandingPoint(ref Vector3 landing_point)
    {
        Vector3 temp_candidate_landing_point = Vector3.zero;
        next_stage.GetNextLandingPoint(state.mc_body.position, ref landing_point);
        next_stage.GetLandingPoint(state.mc_body.position, ref temp_candidate_landing_point, true);
        landing_point.y = Mathf.Min(landing_point.y, temp_candidate_landing_point.y);

        foreach ( var stage in new_stage_candidates)
        {
            stage.GetNextLandingPoint(state.mc_body.position, ref temp_candidate_landing_point);
            landing_point.y = Mathf.Min(landing_point.y, temp_candidate_landing_point.y);
            stage.GetLandingPoint(state.mc_body.position, ref temp_candidate_landing_point, true);
            landing_point.y = Mathf.Min(landing_point.y, temp_candidate_landing_point.y);

        }
    }

    /// <summary>
    /// Scatters 10 coins along the flight path, starting 0.6 s ahead and spaced every 0.12 s.
    /// </summary>
    public void PrepareAirItems( Rigidbody mc_body )
    {
        GameplayStage first = current_stage;


        if ( current_stage == null)
            return;

        first.PrepareAirItems( mc_body, 10, 0.6f, 0.12f );
    }

    public Vector3 GetMCLandingPoint( Rigidbody body )
    {
        return GetMCLandingPoint( body.position );
    }

    /// <summary>
    /// Inside the current stage, it takes the clamped landing point but lowers y to the next
    /// landing point's y if that is lower; outside, it falls back to the minimum over the
    /// candidates.
    /// </summary>
    public Vector3 GetMCLandingPoint( Vector3 ref_pos )
    {
        Vector3 landing_point = Vector3.zero;

        if ( current_stage.IsInStage( ref_pos ) )
        {
            Vector3 candidate_landing_point = Vector3.zero;

            current_stage.GetNextLandingPoint( ref_pos, ref candidate_landing_point );
            current_stage.GetLandingPoint( ref_pos, ref landing_point, true );
            landing_point.y = Mathf.Min( landing_point.y, candidate_landing_point.y );
        }
        else
        {
            GetCandidateMinLandingPoint( ref landing_point );
        }

        return landing_point;
    }

    public bool MCCompletedCurrentStage( Rigidbody body )
    {
        return current_stage.IsInStage( body.position ) && current_stage.IsCompleted( body.position );
    }

    /// <summary>
    /// Outside the current stage, the answer comes from next_stage.
    /// </summary>
    public bool MCOnNoPlatform( Rigidbody body )
    {
        if ( current_stage.IsInStage( body.position ) == false )
            return next_stage.OnNoPlatform( body.position );

        return current_stage.OnNoPlatform( body.position );
    }

    /// <summary>
    /// True only strictly inside the gap minus the buffer; with current end z 1000, next start z
    /// 1400 and buffer 30, this means z between 1030 and 1370.
    /// </summary>
    public bool MCOnLaneChangeArea( Rigidbody body )
    {
        return ( body.position.z > current_stage.end_pos.z + inbetween_change_lane_area_buffer )
            && ( body.position.z < next_stage.start_pos.z - inbetween_change_lane_area_buffer );
    }

    public Vector3 GetMCRespawnPos( Rigidbody body )
    {
        Vector3 spawn_position = Vector3.zero;

        // When the player is outside the current stage, respawn uses next_stage.
        GameplayStage stage_to_behave = current_stage.IsInStage( body.position ) ? current_stage : next_stage;

        stage_to_behave.GetNextLandingPoint( body.position, ref spawn_position );

        return spawn_position;
    }
}
