/*
 * Holds the score control, text fields and templates for a gameover summary; Report has an empty
 * body, so nothing is written here.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIIngameOverInfo : MonoBehaviour {
    public GameplayScoreControl score_control;

    public Text text_cloud;
    public string template_text_cloud;

    public Text text_fever;
    public string template_text_fever;

    public Text text_coin;
    public string template_text_coin;

    public Text text_distance;
    public string template_text_distance;

    public void Report() {
    }
}
