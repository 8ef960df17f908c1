/*
 * Mirrors the stamina rate into a fill bar each frame and switches between the Alert and Clear
 * animations as the rate crosses low_treshold.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIIngameStamina : MonoBehaviour {
    public GameplayMCState state;

    public SyncFillRect stamina_fill;

    public Animator anim;
    const string anim_name_clear = "Clear";
    const string anim_name_alert = "Alert";

    bool is_low;

    [Range(0f, 1f)] public float low_treshold = 0.2f;
    // Use this for initialization
    void Start() {
        if (state != null) {
            state.hook_restart += Restart;
        }
    }
    void Restart() {
        stamina_fill.amount = 1f;
        is_low = false;
        anim.Play(anim_name_clear, 0, 0f);
    }
    void Update() {
        if (state == null) {
            return;
        }
        var t = state.StaminaRate;
        stamina_fill.amount = t;

        // is_low makes each animation play only on a crossing, e.g. with 0.2 Alert starts once
        // when the rate reaches 0.2 and Clear plays once it rises above.
        if (t <= low_treshold && !is_low) {
            is_low = true;
            anim.Play(anim_name_alert, 0, 0f);
        }
        if (t > low_treshold && is_low) {
            is_low = false;
            anim.Play(anim_name_clear, 0, 0f);
        }
    }
}
