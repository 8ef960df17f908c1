/*
 * Runs the startup loading screen as one coroutine. It waits for terms acceptance, then preloads
 * the main scene and one chosen level scene additively with activation held back, moving the
 * percent text and fill bar through fixed bands. When loading finishes, the overlay covers the
 * screen, the level scenes activate, then the main scene activates, and the scene at build index 0
 * is unloaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UILoading : MonoBehaviour
{
    public GameCenter game_center;
    public UITOS ui_tos;

    [Header("Layer loading")]
    public Animator anim_layer_loading;
    public Text text_loading_percent;
    public SyncFillRect loading_fill;

    [Header("Layer loading complete")]
    public Animator anim_layer_complete;

    [Header("Layer overlay")]
    public Animator anim_layer_overlay;

    [ScenePicker]
    public string[] level_scenes;

    private bool waiting_for_input = false;

    void Awake()
    {

    }

    void Start()
    {
        Time.timeScale = 1.0f;
        StartCoroutine(CoLoading());
    }

    public void Continue()
    {
        waiting_for_input = false;
    }

    IEnumerator CoLoading()
    {
        set_progress_text = loading_fill.amount = 0.0f;
        anim_layer_overlay.Play("Hide");

        yield return true;

        try
        {
            var instance_data = UserData.Instance;
        }
        catch
        {

        }

        if (!UserData.Instance.tosAccepted)
        {
            yield return ui_tos.CoShow();
            UserData.Instance.tosAccepted = true;
            UserData.Instance.Save();
        }

        yield return new WaitForSeconds(0.5f);

        set_progress_text = loading_fill.amount = 0.1f;

        set_progress_text = loading_fill.amount = 0.3f;

        PatchAdmobManagerRemoteConfig();

        set_progress_text = loading_fill.amount = 0.3f;

        set_progress_text = loading_fill.amount = 0.5f;

        var prog = SceneManager.LoadSceneAsync("Scenes/Main", LoadSceneMode.Additive);
        // Unity halts progress at 0.9 while activation is disabled, so the loop stops there and
        // maps 0 to 0.9 onto the bar's 0.5 to 0.7 band; e.g. progress 0.45 shows 0.6.
        prog.allowSceneActivation = false;
        while (prog.progress < 0.9f)
        {
            yield return true;
            set_progress_text = loading_fill.amount = Mathf.Lerp(0.5f, 0.7f, Mathf.InverseLerp(0f, 0.9f, prog.progress));
        }

        // Must run before the level loop, because it shrinks level_scenes to a single entry.
        CheckForCurentLoadingLevel();

        var level_progs = new AsyncOperation[level_scenes.Length];
        if (level_scenes.Length > 0)
        {
            // Splits the 0.7 to 1.0 band evenly among the scenes; with three scenes, scene i = 1
            // at progress 0.45 shows 0.85.
            var progress_ratio = 0.3f / level_scenes.Length;

            for (int i = 0; i < level_scenes.Length; i++)
            {
                level_progs[i] = SceneManager.LoadSceneAsync(level_scenes[i], LoadSceneMode.Additive);
                level_progs[i].allowSceneActivation = false;

                while (level_progs[i].progress < 0.9f)
                {
                    yield return true;
                    set_progress_text = loading_fill.amount = Mathf.Lerp(0.7f + progress_ratio * i, 0.7f + progress_ratio * (i + 1), Mathf.InverseLerp(0f, 0.9f, level_progs[i].progress));
                }
            }
        }

        set_progress_text = loading_fill.amount = 1.0f;

        yield return new WaitForSeconds(0.5f);

        // The overlay must be fully shown before activation so that the scene swap happens behind
        // it.
        yield return anim_layer_overlay.PlayAndWait("Show");

        foreach (var prog_level in level_progs)
        {
            prog_level.allowSceneActivation = true;
        }

        yield return new WaitForSeconds(0.5f);

        prog.allowSceneActivation = true;

        yield return true;

        SceneManager.UnloadSceneAsync(0);
    }

    float set_progress_text
    {
        set
        {
            // P0 gives a whole percent, e.g. 0.5 shows as 50 percent, with spacing and sign
            // placement set by the culture.
            var str = value.ToString("P0");
            text_loading_percent.text = str;
        }
    }

    void PatchAdmobManagerRemoteConfig()
    {
    }

    /// <summary>
    /// Picks the one level scene to preload. The stored index advances when no timestamp exists
    /// (value below 100) or when the timestamp is more than 36000000000 ticks (one hour) old; e.g.
    /// index 2 of 3 scenes becomes 0. Within the hour, the same level repeats.
    /// </summary>
    void CheckForCurentLoadingLevel()
    {
        var index = PlayerPrefs.GetInt("RECENT_LEVEL_INDEX", 0);

        try
        {
            var recent_timestamp = long.Parse(PlayerPrefs.GetString("RECENT_LEVEL_TIMESTAMP", "0"));
            if (recent_timestamp < 100L || System.DateTime.Now.Ticks - recent_timestamp > 36000000000L)
            {
                index++;
                index %= level_scenes.Length;
                PlayerPrefs.SetInt("RECENT_LEVEL_INDEX", index);
                PlayerPrefs.SetString("RECENT_LEVEL_TIMESTAMP", System.DateTime.Now.Ticks.ToString());
            }
        }
        catch
        {
            // An unparsable timestamp is replaced with the current time, and the stored index is
            // kept.
            PlayerPrefs.SetString("RECENT_LEVEL_TIMESTAMP", System.DateTime.Now.Ticks.ToString());
        }

        level_scenes = new string[] { level_scenes[index % level_scenes.Length] };
    }
}
