/*
 * Follows the runner over the endless stage: platforms queued from the level's pool and recycled,
 * ground contact, camera limits, lip takeoffs, flip rewards, debug counters, items and boosts.
 * Tests subscribe to the stage's and state's hooks before the first hold, collect what each event
 * reports, and assert on the record after the run. ToMenu's level callback edits the level's
 * platforms before the stage picks them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RunTests : GameTest
{
    [Fact]
    public void Holding_runs_the_runner_over_platforms_from_the_level_pool()
    {
        ToMenu();
        var state = State;
        var marker = Find<GameplayMarkerHighscore>();
        var stage = Find<GameplayEndlessStage>();
        var queued = new List<GameplayPlatform>();
        // Records the platform the stage has just queued each time the hook fires.
        stage.hook_new_playform_queued += () => queued.Add(stage.last_platform);
        Do("hold");
        Wait(1);
        // a moment off the ground fades the footsteps out; running on keeps them playing
        var footstep = Find<GameplaySound>().sfx_footstep;
        footstep.FadeToStop(0.2f);
        // Until returns false only if is_playing held on every frame, so the footsteps never
        // stopped within the half second.
        Assert.False(Until(() => !footstep.is_playing, 0.5f));
        Wait(0.5f);
        Assert.Equal("Hide", Find<UIMainmenu>().anim.currentStateName);
        Assert.True(Find<GameplaySound>().bmg.is_playing);
        Assert.True(state.stamina < state.max_stamina);
        Assert.True(state.distance > 50);
        Assert.Equal(Mathf.FloorToInt(state.distance).ToString(), Find<UIIngameScore>().text_score.text);
        RaycastHit ground;
        // A ray down from the runner's body hits the ground at the height GetMCLevelPos reports,
        // to two decimals.
        Assert.True(Physics.Raycast(state.mc_body.position, Vector3.down, out ground));
        Assert.Equal(ground.point.y, state.GetMCLevelPos().y, 2);
        var level = UnityEngine.SceneManagement.SceneManager.GetSceneAt(1);
        var detail = level.GetRootGameObjects()[0].GetComponent<GameplayLevelDetail>();
        var ambient = RenderSettings.ambientLight;
        Assert.InRange(ambient.r, detail.ambient_color.r - 0.02f, detail.ambient_color.r + 0.02f);
        Assert.InRange(ambient.b, detail.ambient_color.b - 0.02f, detail.ambient_color.b + 0.02f);
        // the camera is kept above the level's ground: dropped far under it, the next frames raise it
        var camera = Find<GameplayCameraControl>().target_camera_transform_control;
        // Moves the camera to 100 below the ground under it: at y 20 over ground 5 it drops by 115
        // to -95; within 0.2 s it must be back above ground minus 10.
        camera.position += Vector3.down * (camera.position.y - stage.GetLevelPos(camera.position).y + 100f);
        Assert.True(Until(() => camera.position.y > stage.GetLevelPos(camera.position).y - 10f, 0.2f));

        Assert.True(Play(1, () => state.isGameover));
        Assert.NotEmpty(queued);
        Assert.All(queued, p => Assert.Equal(level.name, p.gameObject.scene.name));
        // Every queued platform belongs to the level scene, and after the first run the high-score
        // marker still sits behind z 0.
        Assert.True(marker.transform.position.z < 0);
        Wait(4);
        Do("click Replay");
        // During the replay the marker moves to the high score divided by distance_to_score_ratio,
        // so Play ends once it passes z 0; its text is the floored high score.
        Assert.True(Play(1, () => marker.transform.position.z > 0));
        Assert.Equal(state.distance_highscore / state.distance_to_score_ratio, marker.transform.position.z, 0);
        Assert.Equal(Mathf.FloorToInt(state.distance_highscore).ToString(), marker.score_texts[0].text);
    }

    [Fact]
    public void Old_platforms_go_back_to_the_pool_and_come_again()
    {
        ToMenu();
        var stage = Find<GameplayEndlessStage>();
        // Six pool platforms are generated, each the direct parent of its ground mesh.
        Assert.Equal(6, stage.gen_platforms.Count);
        Assert.All(stage.gen_platforms, p => Assert.Same(p.transform, p.mesh_ground.transform.parent));
        var queued = new List<GameplayPlatform>();
        stage.hook_new_playform_queued += () => queued.Add(stage.last_platform);
        Assert.True(Play(1, () => State.isGameover));
        Wait(4);
        Do("click Replay");
        Wait(3);
        Assert.True(Play(1, () => queued.Count > 7));
        // More than seven queued but fewer distinct platforms means a platform was queued again,
        // and between one and four non-start platforms are active.
        Assert.True(queued.Count > new HashSet<GameplayPlatform>(queued).Count);
        var active = Array.FindAll(UnityEngine.Object.FindObjectsOfType<GameplayPlatform>(), p => !p.is_start_platform);
        Assert.InRange(active.Length, 1, 4);
    }

    [Fact]
    public void A_level_without_a_start_platform_or_without_pool_platforms_still_runs()
    {
        // With the first platform's start flag cleared, the stage still queues platforms from the
        // level.
        ToMenu(level: platforms => platforms[0].is_start_platform = false);
        var level = Find<GameplayLevelDetail>().gameObject.scene;
        var stage = Find<GameplayEndlessStage>();
        var queued = new List<GameplayPlatform>();
        stage.hook_new_playform_queued += () => queued.Add(stage.last_platform);
        Do("hold");
        Wait(3);
        Assert.Contains(queued, p => p.gameObject.scene.name == level.name);

        Restart();
        // Destroying every non-start platform before the stage picks them leaves a run that still
        // covers 50 and logs no exception.
        ToMenu(level: platforms => Array.ForEach(platforms, p => { if (!p.is_start_platform) UnityEngine.Object.Destroy(p.gameObject); }));
        Do("hold");
        Wait(3);
        Assert.True(State.distance > 50);
        Assert.DoesNotContain("Exception", output.ToString());
    }

    [Fact]
    public void A_lip_launches_the_runner_and_holding_spins_it_for_flip_coins()
    {
        ToMenu();
        var state = State;
        var presets = new List<GameplayCameraControl.Preset>();
        var camera = Find<GameplayCameraControl>();
        camera.hook_camera_preset_change += presets.Add;
        Do("hold");
        Assert.True(Until(() => state.IsFlying, 10));
        // Holding from the menu leads onto a lip: the takeoff ranks 3 with vertical speed at or
        // above the third threshold, and the flying-up camera preset follows within 0.1 s.
        Assert.Equal(3, state.recent_takeoff_rank);
        Assert.True(state.recent_takeoff_velocity.y >= state.vy_takeoff_rank_tresholds[2]);
        Wait(0.1f);
        Assert.Contains(camera.flyingup_cam, presets);
        Assert.True(Until(() => state.flip_combo == 1, 2));
        Assert.True(state.IsFlying);
        // The first flip pays 10 coins, the GetFlipReward(0) value checked in MenuTests.
        Assert.Equal("1 FLIP!", Find<UIIngameFlip>().text_flip.text);
        Assert.Equal("+10", Find<UIIngameFlip>().text_flip_reward.text);
        Assert.Equal(10, Data.coins);
    }

    [Fact]
    public void The_debug_panel_counts_takeoffs_and_hills()
    {
        ToMenu();
        var state = State;
        Do("hold");
        Assert.True(Until(() => state.IsFlying, 10));
        Wait(0.1f);
        var debug = Find<UIDebug>();
        Assert.Equal(1, debug.value_tookoff_count);
        Assert.Equal(3, debug.value_tookoff_speed);
        // The debug text starts with the takeoff count, rank, hills walked and the time left to
        // one decimal.
        Assert.StartsWith("takeoffs 1 rank 3 hills " + debug.value_hill_walked_count + " time " + debug.time_left.ToString("F1"), debug.text_debug.text);
    }

    [Fact]
    public void Touching_items_collects_them_and_a_boost_pushes_the_runner_on()
    {
        ToMenu();
        var state = State;
        var collected = new List<GameplayItem>();
        float boost_speed = 0f;
        state.hook_item_collected += collected.Add;
        state.hook_mc_boosted += () => boost_speed = state.mc_body.velocity.magnitude;
        Do("hold");
        Assert.True(Until(() => boost_speed > 0f, 10));
        // Before the boost four items are collected, all flagged, the fourth being the boost; 0.05
        // s later speed exceeds the boost-time speed by more than 20.
        Assert.Equal(4, collected.Count);
        Assert.All(collected, i => Assert.True(i.collected));
        Assert.Equal(collected[3], collected.Find(i => i.feature_boost));
        Wait(0.05f);
        Assert.True(state.mc_body.velocity.magnitude > boost_speed + 20f);
    }
}
