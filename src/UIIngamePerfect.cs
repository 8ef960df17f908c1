/*
 * Animates the perfect-combo indicator: each combo increase replays Reset from the start, while
 * restart or a cleared combo plays Clear.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIIngamePerfect : MonoBehaviour {
    public GameplayMCState state;

    public Animator anim;

    public Text text_count;

    void Awake() {
        state.hook_restart += ClearPerfect;
        state.hook_perfect_combo_incremented += ResetPerfect;
        state.hook_perfect_combo_cleared += ClearPerfect;
    }

    void ClearPerfect() {
        anim.Play("Clear");
    }

    void ResetPerfect() {
        anim.Play("Reset", 0, 0f);
    }
}
