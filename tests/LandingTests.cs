/*
 * Plays whole runs to check what landings do: the rewards and effects of a perfect landing, an
 * off-angle landing, running dry, the game-over slow motion and result rewards, the light dimming
 * with the timer, and the tutorial's pauses. Each test fixes its own seed in ToMenu, and its
 * claims about which landing is perfect and which one crashes hold for the run that seed produces.
 * Play polls its condition once per simulated frame, so hooks subscribed beforehand record values
 * at the moment an event fires.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class LandingTests : GameTest
{
    [Fact]
    public void A_perfect_landing_rewards_and_a_bad_angle_crashes()
    {
        ToMenu(seed: 13);
        var state = State;
        var combo_light = Find<GameplayComboHighlight>().lights[0];
        float stamina_before = 0f;
        // Stamina is read when the flight peaks, before the landing pays out, so the comparison
        // after the landing shows the fuel reward.
        state.hook_recent_flight_peaked += () => stamina_before = state.stamina;
        Assert.True(Play(1, () => state.perfect_combo == 1));
        Assert.Equal("Reset", Find<UIIngamePerfect>().anim.currentStateName);
        Assert.True(state.in_fever_mode);
        Assert.Equal("+5 FUEL", Find<UIIngameLanding>().text_perfect_reward.text);
        Assert.True(state.stamina > stamina_before);
        Assert.Contains("Vibrate", output.ToString());
        Assert.NotEqual(Vector3.zero, Find<GameplayCameraSet>().cam.transform.localPosition);
        var tier = Find<GameplayComboHighlight>().lighting_tiers[0];
        // Only the green channel is compared, within 0.01, so the check passes once the ambient
        // light has nearly reached the first tier's colour, allowing up to 1.5 s of blending.
        Assert.True(Until(() => Mathf.Abs(RenderSettings.ambientLight.g - tier.ambient_color.g) < 0.01f, 1.5f));
        Wait(1.5f);
        Assert.Equal(1.5f, combo_light.intensity, 2);

        // The next one-flip landing with this seed crashes; stamina still left shows the crash did
        // not come from running dry, and the perfect combo is reset.
        Assert.True(Play(1, () => state.isGameover));
        Assert.True(state.HaveStamina);
        Assert.Equal(0, state.perfect_combo);
    }

    [Fact]
    public void A_landing_off_the_perfect_angle_clears_the_fever_and_running_dry_ends_the_run()
    {
        ToMenu(seed: 5);
        var state = State;
        Assert.True(Play(1, () => state.perfect_combo == 1));
        Assert.True(state.in_fever_mode);
        bool landed = false;
        // Subscribed only after the first perfect landing, so landed reports the following landing
        // and not that one.
        state.hook_mc_landed += () => landed = true;
        Assert.True(Play(1, () => landed));
        Assert.False(state.isGameover);
        Assert.False(state.in_fever_mode);
        Assert.Equal(0, state.perfect_combo);
        // Waiting until the runner is grounded keeps a landing from ending the run, so the game
        // over that follows is the one OutOfStamina accounts for.
        Assert.True(Until(() => !state.IsAirbourne, 1));
        state.stamina = 0.1f;
        Assert.True(Until(() => state.isGameover, 0.5f));
        Assert.True(state.OutOfStamina);
    }

    [Fact]
    public void Game_over_slows_down_shows_the_reward_and_replay_pays_it()
    {
        ToMenu(seed: 8);
        var state = State;
        Assert.True(Play(1, () => state.isGameover));
        Do("release");
        Wait(0.3f);
        Assert.True(Time.timeScale < 1f);
        var ragdoll = Assert.Single(UnityEngine.Object.FindObjectsOfType<GameplayRagdoll>()).root_body;
        var fall_from = ragdoll.position.y;
        // Over the next 2.5 s the single ragdoll's root body drops below where it was, while its
        // vertical speed stays within 5 units either way.
        Wait(2.5f);
        Assert.True(ragdoll.position.y < fall_from);
        Assert.InRange(ragdoll.velocity.y, -5f, 5f);
        Assert.StartsWith("popup_result_show", Find<GameplayMarkerGameover>().anim.currentStateName);
        var reward = Find<UIIngameGameoverDoubleReward>();
        // At 2.8 s after the release the double-reward panel is not yet shown; one second later it
        // is, with the distance reward in ToCustomString format.
        Assert.NotEqual("Show", reward.anim.currentStateName);
        Wait(1);
        Assert.Equal("Show", reward.anim.currentStateName);
        var distance_reward = Find<GameplayScoreControl>().DistanceReward;
        Assert.Equal(distance_reward.ToCustomString(), reward.text_distance_reward.text);

        Do("click NoAds");
        Assert.Contains("IAP: purchase no_ads not paid", output.ToString());
        Assert.False(UserData.Instance.isVersionPremium);

        var coins = Data.coins;
        // Replay pays the distance reward once and at once, and the saved file already holds the
        // new high score.
        Do("click Replay");
        Assert.Equal(coins + distance_reward, Data.coins);
        var saved = new GameplayUserData.Data();
        FileUtils.LoadFromFile(ref saved, "SAVE_DATA");
        Assert.Equal(state.distance_highscore, saved.distance_highscore);
        Wait(2);
        Assert.True(state.Idle);
        Assert.Equal("Show", Find<UIMainmenu>().anim.currentStateName);

        Assert.True(Play(1, () => state.isGameover));
        Do("release");
        Wait(4);
        distance_reward = Find<GameplayScoreControl>().DistanceReward;
        coins = Data.coins;
        // DoubleReward pays nothing for the first two seconds; two seconds later the balance has
        // grown by twice the distance reward.
        Do("click DoubleReward");
        Wait(2);
        Assert.Equal(coins, Data.coins);
        Wait(2);
        Assert.Equal(coins + 2 * distance_reward, Data.coins);
    }

    [Fact]
    public void The_light_dims_with_the_timer_and_a_short_run_that_times_out_restarts_by_itself()
    {
        ToMenu();
        var state = State;
        var sun = Find<GameplayLighting>().dir_lighting;
        Assert.Equal(1.5f, sun.intensity, 2);
        var fog = RenderSettings.fogColor;
        Wait(150);
        Assert.True(sun.intensity < 1.3f);
        Assert.True(RenderSettings.fogColor.g < fog.g);
        // Within 40 s more the timer ends the run, the light falls below 0.11, no double reward is
        // offered, and within 10 s the game returns to idle by itself.
        Assert.True(Until(() => state.isGameover, 40));
        Assert.True(Until(() => sun.intensity < 0.11f, 5));
        Assert.NotEqual("Show", Find<UIIngameGameoverDoubleReward>().anim.currentStateName);
        Assert.True(Until(() => !state.isGameover, 10));
        Assert.True(state.Idle);
    }

    [Fact]
    public void The_first_run_teaches_hold_spin_and_release_once()
    {
        ToMenu(tutorial: true);
        var state = State;
        var tutorial = Find<UITutorial>();
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>(), b => b.name == "Settings");
        Do("hold");
        // The tutorial freezes time to show the hold-to-run marker; Until and Wait keep stepping
        // frames while timeScale is 0.
        Assert.True(Until(() => Time.timeScale == 0f, 3));
        Assert.Equal("Show", tutorial.marker_hold_to_run.currentStateName);
        Do("release");
        Wait(0.05f);
        Do("hold");
        Wait(0.05f);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Until(() => Time.timeScale == 0f, 10));
        Assert.True(state.IsFlying);
        Assert.Equal("Show", tutorial.marker_hold_to_spin.currentStateName);
        Do("release");
        Wait(0.05f);
        Do("hold");
        Assert.True(Until(() => tutorial.marker_release_tap.currentStateName == "Show", 10));
        Assert.True(state.flip_combo >= 2);
        Do("release");
        Assert.True(Until(() => !state.IsFlying, 10));
        Assert.False(state.isGameover);
        Assert.False(UITutorial.TutorialCompleted);

        bool holding = false;
        Assert.True(Until(() =>
        {
            // While time is frozen the hold flips every frame, giving a release then a press as in
            // the steps above; otherwise it holds, except in flight once the release-tap marker
            // shows.
            bool hold = Time.timeScale == 0f ? !holding : tutorial.marker_release_tap.currentStateName != "Show" || !state.IsFlying;
            if (hold != holding) Do(hold ? "hold" : "release");
            holding = hold;
            return UITutorial.TutorialCompleted;
        }, 20));
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>(), b => b.name == "Settings");

        Restart();
        Wait(6);
        // After a restart the tutorial component is disabled, so completion outlasts
        // Program.Start.
        Assert.False(Find<UITutorial>().enabled);
    }
}
