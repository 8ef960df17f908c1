/*
 * Shows the perfect-landing stamina popup: each perfect stamina reward replays Reset and writes
 * the recently rewarded stamina, rounded down, into the template.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIIngameLanding : MonoBehaviour {
    public GameplayMCState state;

    public Animator anim;

    public string template_text_perfect_reward;

    public Text text_perfect_reward;

    void Awake() {
        state.hook_perfect_reward_stamina += ResetPerfectCount;
    }

    void ClearPerfectCount() {
        anim.Play("Clear", 0, 0f);
    }

    void ResetPerfectCount() {
        anim.Play("Reset", 0, 0f);
        var reward = Mathf.FloorToInt(state.recent_rewarded_stamina);

        text_perfect_reward.text = string.Format(template_text_perfect_reward, reward);
    }
}
