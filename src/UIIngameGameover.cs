/*
 * Drives a respawn-or-replay gameover panel. ShowGameover waits, shows the panel and drains a
 * countdown; when the countdown ends, Replay fades out and raises hook_replay. Respawning by
 * rewarded video or directly stops the countdown and raises hook_reward_respawn_success instead.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIIngameGameover : MonoBehaviour {
    public GameplayMCState state;
    public float respawn_wait_time = 6f;

    public System.Action hook_reward_respawn_success;
    public System.Action hook_replay;

    public Image image_respawn_countdown;

    public GameObject marker_replay;

    public Animator anim;
    public Animator anim_fade;

    public void ClearGameover() {
        anim.Play("Clear");
    }

    public void ShowGameover() {
        StartCoroutine(CoShowGameover());
        marker_replay.gameObject.SetActive(false);
    }

    public void ShowRespawn() {
        StopAllCoroutines();
        anim.Play("Hide");
    }

    IEnumerator CoShowGameover() {
        marker_replay.SetActive(false);
        yield return new WaitForSeconds(2f);
        image_respawn_countdown.fillAmount = 1f;
        anim.Play("Show");
        yield return new WaitForSeconds(0.8f);
        // Fill drops from 1 to 0 quadratically over respawn_wait_time; with 6 s, at 3 s
        // InverseLerp gives 0.5 and the fill is 0.25. The replay button appears after 2 s.
        for (float i = 0f; i < respawn_wait_time; i += Time.deltaTime) {
            float p = Mathf.InverseLerp(respawn_wait_time, 0f, i);
            p = Mathf.Pow(p, 2f);
            image_respawn_countdown.fillAmount = p;

            if(!marker_replay.activeSelf && i > 2f) {
                marker_replay.SetActive(true);
            }

            yield return true;
        }
        image_respawn_countdown.fillAmount = 0f;
        Replay();
    }
    public void WatchAdsToRespawn() {
        var openad = SingletonsContainer.Find<OpenadManager>();
        if (openad == null) {
            return;
        }
        if (!openad.video_reward_loaded) {
            return;
        }
        // Respawn runs only when the ad manager confirms the reward; with no manager or no loaded
        // video the tap does nothing.
        openad.hook_video_confirm_rewarded = Respawn;
        openad.ShowFullScreenVideoAd();
    }

    public void RespawnWithoutAds() {
        Respawn();
    }

    public void Replay() {
        // Stopping coroutines first keeps a running countdown from reaching its own Replay call a
        // second time.
        StopAllCoroutines();
        StartCoroutine(CoReplay());
    }
    void Respawn() {
        StopAllCoroutines();

        if (hook_reward_respawn_success != null) {
            hook_reward_respawn_success();
        }
    }

    IEnumerator CoReplay() {
        anim_fade.Play("Play", 0, 0f);
        yield return new WaitForSeconds(0.4f);
        if (hook_replay != null) {
            hook_replay();
        }
    }

}
