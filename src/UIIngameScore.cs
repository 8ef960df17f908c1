/*
 * Shows the floored current distance and the larger of highscore and distance, refreshed every
 * frame and on restart or respawn. The best marker shows on restart and hides once movement
 * starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIIngameScore : MonoBehaviour {
    public GameplayMCState state;

    public Text text_score;
    public Text text_highscore;

    public GameObject marker_best;

    void Start() {
        state.hook_restart += ResetScore;
        state.hook_restart += () => { marker_best.SetActive(true); };
        state.hook_mc_respawned += ResetScore;
        state.hook_mc_start_moving += () => { marker_best.SetActive(false); };
    }
    void ResetScore() {
        text_score.text = Mathf.FloorToInt(state.distance).ToString();
        text_highscore.text =
            Mathf.FloorToInt(Mathf.Max(state.distance_highscore, state.distance)).ToString();
    }
    void Update() {
        ResetScore();
    }
}
