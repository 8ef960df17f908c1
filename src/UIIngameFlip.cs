/*
 * Shows the flip combo popup: restart plays Clear, and each combo increase replays Reset and fills
 * both templates.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIIngameFlip : MonoBehaviour {
    public GameplayMCState state;
    public Animator anim;
    public Text text_flip;
    public Text text_flip_reward;

    public string template_text_flip;
    public string template_text_flip_reward;

    void Awake() {
        state.hook_restart += ClearFlipCount;
        state.hook_flip_combo_incremented += ResetFlipCount;
    }
    void ClearFlipCount() {
        anim.Play("Clear", 0, 0f);
    }
    void ResetFlipCount() {
        anim.Play("Reset", 0, 0f);
        // Reward is the base flip reward times the combo, e.g. combo 3 gives three times the base;
        // the "S" suffix is added only above one.
        var reward = GameplayUserData.Instance.GetFlipReward(-1) * state.flip_combo;
        text_flip.text = string.Format(template_text_flip, state.flip_combo, state.flip_combo > 1 ? "S" : "");
        text_flip_reward.text = string.Format(template_text_flip_reward, reward.ToCustomString());
    }
}
