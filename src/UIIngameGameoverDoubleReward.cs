/*
 * Runs the gameover reward panel, started from hook_gameover. After a delay, short runs replay at
 * once; longer runs show the distance reward, plus a double-reward button when a video is ready.
 * Buttons are ignored until the Show animation finishes and input_enabled is set. Replay and the
 * ad callback each grant the reward once, doubled after an ad, then fade out and call main.Replay.
 * Update hides the no-ads offer for premium users and shows the ad button once a video loads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIIngameGameoverDoubleReward : MonoBehaviour {
    public GameplayMain main;
    public GameplayScoreControl score;
    public GameplayMCState state;
    public UIInAppPurchase ui_iap;

    public System.Action hook_replay_no_ads = () => { };

    public Text text_distance_reward;
    public Text text_distance_reward_2;
    public Animator anim;
    public Animator anim_fade;

    bool input_enabled;

    public GameObject marker_double_reward;
    public GameObject marker_no_ads;

    OpenadManager openad;
    bool waiting_for_ads;

    void Awake() {
        state.hook_gameover += () => {
            StartCoroutine(CoShowGameover());
        };
    }

    IEnumerator CoShowGameover() {
        yield return new WaitForSecondsRealtime(3.25f);

        // Runs under 100 distance skip the panel and, unlike InstantReplay, never call
        // RewardGameover.
        if (state.distance < 100f) {
            yield return CoInstantReplay();
            yield break;
        }

        marker_double_reward.gameObject.SetActive(false);
        marker_no_ads.gameObject.SetActive(false);

        openad = SingletonsContainer.Find<OpenadManager>();
        text_distance_reward_2.text =
        text_distance_reward.text = score.DistanceReward.ToCustomString();
        // Layouts are rebuilt immediately so the parent containers fit the new reward text before
        // the panel animates in.
        LayoutRebuilder.ForceRebuildLayoutImmediate(text_distance_reward.rectTransform.parent.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(text_distance_reward_2.rectTransform.parent.GetComponent<RectTransform>());

        // When no video is loaded yet, the button stays hidden and UpdateWaitForAds reveals it
        // once one arrives.
        waiting_for_ads = !openad.video_reward_loaded;
        marker_double_reward.SetActive(!waiting_for_ads);

        yield return anim.PlayAndWait("Show", 0, 0f);
        input_enabled = true;
    }

    void UpdateWaitForAds() {
        if (!waiting_for_ads) {
            return;
        }
        if (waiting_for_ads && openad.video_reward_loaded) {
            marker_double_reward.SetActive(true);
            waiting_for_ads = false;
        }
    }

    public void WatchAdsDoubleReward() {
        if (!input_enabled) {
            return;
        }
        var openad = SingletonsContainer.Find<OpenadManager>();
        if (openad == null) {
            return;
        }
        if (!openad.video_reward_loaded) {
            return;
        }
        openad.hook_video_confirm_rewarded = () => { Replay(true); };
        openad.ShowRewardAd();
    }

    public void Replay(bool extra_reward = false) {
        if (!input_enabled) {
            return;
        }
        StopAllCoroutines();
        StartCoroutine(CoReplay(extra_reward: extra_reward));
    }

    IEnumerator CoReplay(bool extra_reward = false) {
        if (!extra_reward) {
            hook_replay_no_ads();
        }

        // input_enabled is cleared before paying, so later taps are ignored; the multiplier is 2
        // after a watched ad, otherwise 1.
        input_enabled = false;
        score.RewardGameover(extra_reward ? 2 : 1);

        yield return new WaitForSeconds(1.2f);

        anim_fade.Play("Play", 0, 0f);
        yield return new WaitForSeconds(0.4f);

        anim.Play("Clear", 0, 0f);
        main.Replay();
    }

    public void InstantReplay() {
        StopAllCoroutines();
        score.RewardGameover(1);
        StartCoroutine(CoInstantReplay());
    }

    IEnumerator CoInstantReplay() {
        anim.Play("Clear", 0, 0f);
        // Realtime waits ignore Time.timeScale, unlike the scaled waits in CoReplay.
        yield return new WaitForSecondsRealtime(2.75f);
        anim_fade.Play("Play", 0, 0f);
        yield return new WaitForSecondsRealtime(0.5f);
        main.Replay();
    }

    public void PurchaseNoAds() {
        if (!input_enabled) {
            return;
        }
        ui_iap.PurchaseNoAds();
    }

    void Update() {
        if (marker_no_ads.activeSelf && UserData.Instance.isVersionPremium) {
            marker_no_ads.SetActive(false);
            marker_double_reward.SetActive(true);
        }

        UpdateWaitForAds();
    }
}
