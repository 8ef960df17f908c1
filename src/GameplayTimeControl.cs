/*
 * Runs the level countdown. time_left starts at initial_time and drains each frame, except during
 * game over, after a timeout, or while the state reports a stage transition. hook_level_timeout
 * fires once when the time runs out. ResetTimeout adds a per-level bonus that shrinks with each
 * call. Coroutines fade gameplay_lighting down on timeout and back up on reset, while Update
 * otherwise drives the lighting rate from the remaining time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;

public class GameplayTimeControl : MonoBehaviour
{
    public float time_left { get; private set; }

    public float initial_time = 180;
    public float time_per_level = 75;
    public float time_per_level_min = 25;
    public float time_per_level_decay = 10;

    public GameplayMCState state;
    public System.Action hook_level_timeout;

    public GameplayLighting gameplay_lighting;

    /// <summary>
    /// Bonus for the next ResetTimeout; restored to time_per_level on replay.
    /// </summary>
    float current_time_per_level;

    bool timed_out;

    bool manual;

    // Start is called before the first frame update
    void Start()
    {
        timed_out = false;
        time_left = initial_time;
        state.hook_restart += OnReplay;
        state.hook_mc_takeoff += OnMCTakeoff;
        state.hook_mc_respawned += ResetRespawn;

        current_time_per_level = time_per_level;
    }

    void OnReplay()
    {
        current_time_per_level = time_per_level;
        time_left = initial_time;
        timed_out = false;

        manual = false;
    }

    /// <summary>
    /// Bonuses shrink by the decay down to the floor; with 75, 10 and 25 they run 75, 65, 55, 45,
    /// 35, 25, 25 and so on. The running fades are stopped first so they never overlap.
    /// </summary>
    public void ResetTimeout()
    {
        time_left += current_time_per_level;
        current_time_per_level = Mathf.Max( current_time_per_level - time_per_level_decay, time_per_level_min );

        StopAllCoroutines();
        StartCoroutine( CoLightReset() );
    }

    /// <summary>
    /// Tops time up to at least initial_time and clears the timeout so the countdown resumes.
    /// </summary>
    public void ResetRespawn()
    {
        time_left = Mathf.Max( time_left, initial_time );
        timed_out = false;
    }



    /// <summary>
    /// Sets manual only for a takeoff made between stages while the game is still running.
    /// </summary>
    void OnMCTakeoff()
    {
        if ( state.isGameover )
            return;

        if ( state.transitioning_between_stages == false )
            return;

        manual = true;
    }



    // Update is called once per frame
    void Update()
    {
        if ( state.isGameover || timed_out || state.transitioning_between_stages )
            return;

        time_left -= Time.deltaTime;


        // timed_out makes this block run once, and Update returns early from then on, leaving the
        // fade coroutine in control of the lighting.
        if ( time_left < 0 )
        {
            time_left = 0;
            timed_out = true;

            if ( hook_level_timeout != null )
                hook_level_timeout();

            StopAllCoroutines();
            StartCoroutine( CoLightTimeout() );
        }

        UIDebug.find.time_left = time_left;

        // Maps the remaining time onto 0.2 to 1, then applies an exponent that brightens lower
        // values. time_left at or above time_per_level gives 1, and time_left 0 gives 0.2 raised
        // to 0.625, about 0.37.
        float lighting_rate = Mathf.InverseLerp( 0, time_per_level, time_left );
        lighting_rate = Mathf.Lerp( 0.2f, 1.0f, lighting_rate );
        lighting_rate = Mathf.Pow( lighting_rate, 0.625f ); //5/8

        gameplay_lighting.lighting_rate = lighting_rate;
    }

    /// <summary>
    /// Fades from the current rate to 0 over about 2 seconds, since r grows by half the frame time
    /// each frame.
    /// </summary>
    IEnumerator CoLightTimeout()
    {
        manual = true;
        float current_rate = gameplay_lighting.lighting_rate;
        for ( float r = 0; r < 1.0f; r += Time.deltaTime / 2 )
        {
            gameplay_lighting.lighting_rate = current_rate - current_rate * r;
            yield return true;
        }
        gameplay_lighting.lighting_rate = 0;
        yield return true;
        manual = false;
    }

    /// <summary>
    /// Fades from the current rate up to 1 over about 2 seconds, after an optional delay.
    /// </summary>
    IEnumerator CoLightReset( float delay = 0 )
    {
        manual = true;
        if ( delay > 0 )
            yield return new WaitForSeconds( delay );

        float current_rate = gameplay_lighting.lighting_rate;
        for ( float r = 0; r < 1.0f; r += Time.deltaTime / 2 )
        {
            gameplay_lighting.lighting_rate = current_rate + ( 1.0f - current_rate ) * r;
            yield return true;
        }
        gameplay_lighting.lighting_rate = 1;
        yield return true;
        manual = false;
    }
}
