/*
 * Result marker that appears at the player's position after game over. On game over it waits delay
 * seconds, moves to the body, writes the floored distance into every text and plays either the
 * highscore or the normal result animation. Respawn and restart reset the animation, move the
 * marker out of view and cancel any pending reveal.
 */
using System.Collections;
using UnityEngine;

public class GameplayMarkerGameover : MonoBehaviour
{
    const string anim_clear = "popup_result_init";
    const string anim_show = "popup_result_show";
    const string anim_show_highscore = "popup_result_show_Best";

    public Animator anim;
    public AudioWrapper sfx_highscore;
    public AudioWrapper sfx_coin;
    public GameplayMCState state;

    public TextMesh[] score_texts;

    public float delay = 2f;

    private void Awake()
    {
        this.ClearPosition();

        this.state.hook_mc_respawned += this.ClearPosition;
        this.state.hook_restart += this.ClearPosition;
        this.state.hook_gameover += this.ShowGameover;
    }

    private void ClearPosition()
    {
        this.anim.Play(anim_clear);
        // Parks the marker at z -100, away from the track.
        this.transform.position = Vector3.back * 100;
        this.StopAllCoroutines();
    }

    private void ShowGameover()
    {
        // Restarts the reveal if game over fires again.
        StopAllCoroutines();
        StartCoroutine(CoShowGameover());
    }

    private IEnumerator CoShowGameover()
    {
        yield return new WaitForSeconds(delay);

        this.transform.position = this.state.mc_body.position;

        // Rounds down, so a distance of 123.9 shows as 123.
        var score = Mathf.FloorToInt(state.distance);
        foreach (var tm in score_texts)
            tm.text = score.ToString();

        if (this.state.recently_get_highscore)
        {
            this.sfx_highscore.Play();
            this.anim.Play(anim_show_highscore, 0, 0);
        }
        else
        {
            this.anim.Play(anim_show, 0, 0);
        }

        yield return new WaitForSeconds(0.3f);
    }
}
