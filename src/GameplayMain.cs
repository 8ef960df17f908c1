/*
 * Central scene setup. Awake links the character state, control, animation, camera, endless stage
 * and UI objects to one another and routes takeoff and hill events into the debug UI. It also
 * connects three separate game-over signals to one guarded Gameover. Respawn, Replay and Reload
 * forward to the character state.
 */
using System.Collections;
using UnityEngine;

public class GameplayMain : MonoBehaviour
{
    public GameplayMCState state;

    public GameplayMCControl mc_control;

    public GameplayMCAnim mc_anim;

    public GameplayLighting lighting_control;

    public GameplayCameraControl camera_control;

    public GameplayEndlessStage endless_stage_control;

    public GameplayTimeControl time_control;

    public GameplayScoreControl score_control;

    public UIDebug ui_ingame_debug;

    public UIIngameInteraction ui_ingame_interaction;

    private void Awake()
    {
        Application.targetFrameRate = 60;
        // Seeds Unity's random generator with the current tick count modulo 20000, giving one of
        // 20000 possible seeds.
        Random.InitState((int)(System.DateTime.Now.Ticks % 20000));

        this.mc_anim.camera_control = this.camera_control;
        this.camera_control.SetupMC(this.state);

        this.camera_control.endless_stage_control = this.endless_stage_control;
        this.mc_control.ui_ingame_interaction = this.ui_ingame_interaction;

        this.state.stage = this.endless_stage_control;

        // These two hooks only update debug counters.
        this.state.hook_mc_takeoff += () =>
            {
                this.ui_ingame_debug.value_tookoff_count++;
                this.ui_ingame_debug.value_tookoff_speed = this.state.recent_takeoff_rank;
            };
        this.state.hook_mc_passed_hill += () =>
            {
                this.ui_ingame_debug.value_hill_walked_count++;
            };
        // The state, the timer and a crash landing can each end the run, and all three go through
        // Gameover.
        this.state.hook_gameover += this.Gameover;
        this.time_control.hook_level_timeout += this.Gameover;
        this.mc_control.hook_crash_landed_gameover += this.Gameover;
    }

    private IEnumerator Start()
    {
        // Shows a native banner ad 45 seconds after the scene starts, through the shared singleton
        // container.
        yield return new WaitForSeconds(45);
        SingletonsContainer.Find<OpenadManager>().ShowNativeBannerAd();
    }

    private void Gameover()
    {
        // Returns early while the state already reports game over, so repeated signals do not call
        // ForceGameover again.
        if (this.state.isGameover)
            return;

        this.state.ForceGameover();

        StartCoroutine(CoGameover());
    }

    private IEnumerator CoGameover()
    {
        yield break;
    }

    public void Respawn()
    {
        this.state.RestartRespawn();
    }

    public void Replay()
    {
        this.state.Restart();
    }

    public void Reload()
    {
        // Called by GameplayEndlessStage after it rebuilds its pools from level scenes.
        this.state.Reload();
    }
}
