/*
 * Runs a one-time guided first play. When the character starts moving and the tutorial is
 * unfinished, CoTutorial slows time to a near stop, then forces two flip steps needing 2 and then
 * 3 spins, pausing time at each prompt until the player makes a fresh press. Takeoff and landing
 * hooks clear the wait flags these steps poll. Game over clears the markers, stops the coroutines
 * and restores timeScale. Finishing restores the hidden interface and stores completion in
 * PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UITutorial : MonoBehaviour
{
    public GameplayMCState state;
    public GameplayMCControl control;
    public UIIngameInteraction ui_interaction;

    public Animator marker_hold_to_run;
    public Animator marker_hold_to_spin;
    public Animator marker_release_tap;
    /// <summary>
    /// Setter only: turns every cover object on or off together.
    /// </summary>
    private bool showing_covers { set 
        {
            foreach (var i in marker_covers)
            {
                i.gameObject.SetActive(value);
            }
        }
    }
    public GameObject[] marker_covers;
    private bool waiting_for_takeoff;
    private bool waiting_for_landing;
    public GameObject[] hidden_user_interfaces;

    public static bool TutorialCompleted { 
        get
        {
            return PlayerPrefs.GetInt("TUTORIAL_COMPLETED", 0) > 0;
        }
        set
        {
            PlayerPrefs.SetInt("TUTORIAL_COMPLETED", value ? 1 : 0);
        }
    }

    void Awake()
    {
        // A completed tutorial leaves the component disabled with no hooks attached; Start checks
        // enabled so it skips hiding the interface.
        if(TutorialCompleted)
        {
            enabled = false;
            return;
        }
        state.hook_mc_takeoff += () =>
        {
            waiting_for_takeoff = false;
        };
        state.hook_mc_landed += () =>
        {
            waiting_for_landing = false;
        };
        // Game over leaves TutorialCompleted false, so the next start runs the tutorial again.
        state.hook_gameover += () =>
        {
            marker_hold_to_run.Play("Clear", 0, 0f);
            marker_hold_to_spin.Play("Clear", 0, 0f);
            marker_release_tap.Play("Clear", 0, 0f);
            StopAllCoroutines();
            Time.timeScale = 1.0f;
        };
        state.hook_mc_start_moving += StartTutorial;
    }

    IEnumerator Start()
    {
        if (!enabled)
            yield break;
        yield return true;
        foreach (var i in hidden_user_interfaces)
        {
            i.gameObject.SetActive(false);
        }
    }

    void StartTutorial()
    {
        if (TutorialCompleted)
        {
            enabled = false;
            return;
        }
        StartCoroutine(CoTutorial());
    }

    void EndTutorial()
    {
        foreach (var i in hidden_user_interfaces)
        {
            i.gameObject.SetActive(true);
        }
        TutorialCompleted = true;
    }

    IEnumerator CoTutorial()
    {
        ui_interaction.enabled_hold = false;
        // Eases timeScale down as (1 - t)^3. Each fixed step adds fixedUnscaledDeltaTime / 0.6 to
        // t, so with a 0.02 s step the ramp takes 30 steps, and t = 0.5 gives 0.125. Hold input is
        // off meanwhile.
        for (var time = 0f; time < 1.0f; time += Time.fixedUnscaledDeltaTime / 0.6f)
        {
            yield return wait;
            Time.timeScale = Mathf.Pow(1f - time, 3f);
        }
        ui_interaction.enabled_hold = true;

        state.IncrementPerfectCombo();
        yield return ForceTutorialStep(2);
        yield return ForceTutorialStep(3);

        Time.timeScale = 1f;
        EndTutorial();
    }

    IEnumerator ForceTutorialStep(int spin_count)
    {
        showing_covers = true;
        Time.timeScale = 0.001f;
        marker_hold_to_run.Play("Show", 0, 0f);
        Time.timeScale = 0f;
        // Waits for a release and then a press, so only a fresh press continues, not a hold
        // carried over from before the prompt.
        while (ui_interaction.IsHolding)
        {
            yield return true;
        }
        while (!ui_interaction.IsHolding)
        {
            yield return true;
        }
        showing_covers = false;
        Time.timeScale = 1f;

        waiting_for_takeoff = true;
        while (waiting_for_takeoff)
        {
            yield return true;
        }
        marker_hold_to_run.Play("Hide", 0, 0f);
        // Slowed to 0.05 while the spin prompt animates in, then frozen at 0 until a fresh press.
        Time.timeScale = 0.05f;
        showing_covers = true;
        yield return marker_hold_to_spin.PlayAndWait("Show");
        Time.timeScale = 0f;
        while (ui_interaction.IsHolding)
        {
            yield return true;
        }
        while (!ui_interaction.IsHolding)
        {
            yield return true;
        }
        Time.timeScale = 1f;
        showing_covers = false;

        waiting_for_landing = true;
        // Runs at least one frame and ends when the combo reaches spin_count or the character
        // lands.
        do
        {
            yield return true;
        }
        while (state.flip_combo < spin_count && waiting_for_landing);
        marker_hold_to_spin.Play("Hide", 0, 0f);

        // Still airborne after enough spins: the release prompt appears, time crawls at 0.01 while
        // the hold lasts, and PerfectBias stays on until landing.
        if(waiting_for_landing)
        {
            showing_covers = true;
            marker_release_tap.Play("Show", 0, 0f);
            while (ui_interaction.IsHolding)
            {
                Time.timeScale = 0.01f;
                yield return true;
            }
            Time.timeScale = 1f;
            showing_covers = false;
            control.PerfectBias = true;
            while (waiting_for_landing)
            {
                yield return true;
            }
            marker_release_tap.Play("Hide", 0, 0f);
        }
        control.PerfectBias = false;
    }

    /// <summary>
    /// One shared instance, yielded at each step of the slowdown loop.
    /// </summary>
    static WaitForFixedUpdate wait = new WaitForFixedUpdate();

    private class CoroutineBlock
    {
        bool waiting = true;
        private static WaitForFixedUpdate fixedskip = new WaitForFixedUpdate();

        public void Unblock()
        {
            waiting = false;
        }

        public IEnumerator Start()
        {
            waiting = true;
            while (waiting)
            {
                yield return fixedskip;
            }
        }
    }
}
