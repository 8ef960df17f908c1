/*
 * Offers the player a reward for time spent away. Start checks once right away and skips the
 * visibility gate; after that, Update checks about once per second, but only while the main menu
 * is showing and this panel is not. A check shows the panel when a previous active timestamp
 * exists, the elapsed time reaches min_time_for_earning and the computed reward is at least 10.
 * Claiming grants the reward (or double the reward after a rewarded ad), fires
 * hook_offline_earning_received and hides the panel before the start title returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIOfflineEarning : MonoBehaviour
{
    public WidgetTapHoldToStart start_title;
    public UIMainmenu ui_mainmenu;
    private OpenadManager openad;
    public Button button_view_ads;
    public Animator anim;

    public float min_time_for_earning = 1f / 12;

    private const string anim_clear = "Clear";
    private const string anim_show = "Show";
    private const string anim_hide = "Hide";

    public GameObject group_view_ads;
    private const float UPDATE_DELTA = 1f;

    public bool IsShowing { get; private set; }

    private float update_delta = 0f;

    private double recent_offline_earning = 0f;

    public System.Action<double> hook_offline_earning_received;
    public Text text_reward_amount;
    public Text text_reward_amount_2;
    public Text text_ads_reward_amount;
    public string text_reward_amount_template;

    private IEnumerator Start()
    {
        anim.Play(anim_clear, 0, 0f);

        openad = SingletonsContainer.Find<OpenadManager>();
        start_title.Show();
        CheckOfflineEarning(true);
        yield return new WaitForSeconds(0.2f);

        yield return new WaitForSeconds(UPDATE_DELTA);
    }

    private void Update()
    {
        update_delta += Time.deltaTime;
        if (update_delta >= UPDATE_DELTA)
        {
            // Keeps the overshoot, e.g. 1.03 becomes 0.03, so checks stay close to one per second.
            update_delta %= UPDATE_DELTA;
            CheckOfflineEarning();
        }

        // Restamps recent_active_timestamp with the current time every frame, after any check made
        // in the same frame.
        SyncLastPlayTime();

        CheckEnableViewAds();
    }

    void CheckOfflineEarning(bool on_init = false)
    {
        if (!on_init)
        {
            if (IsShowing || !ui_mainmenu.IsShowing)
            {
                return;
            }
        }

        var time = GameplayUserData.Instance.TimeSinceLastTimestamp();
        // A timestamp below 10 means none was recorded, so no reward is offered.
        if(GameplayUserData.InstanceData.recent_active_timestamp < 10L)
        {
            return;
        }
        if(time < min_time_for_earning)
        {
            return;
        }
        var reward = GameplayUserData.Instance.CalculateOfflineReward();

        if(reward < 10)
        {
            return;
        }

        recent_offline_earning = reward;
        // The start title is hidden while the panel is up and comes back in CoHideInterface.
        start_title.gameObject.SetActive(false);
        ShowInterface();
    }

    void SyncLastPlayTime()
    {
        var time = DateTime.Now.Ticks;
        GameplayUserData.InstanceData.recent_active_timestamp = time;
    }

    void ShowInterface()
    {
        openad = SingletonsContainer.Find<OpenadManager>();
        IsShowing = true;
        anim.Play(anim_show, 0, 0f);
        text_reward_amount.text = text_reward_amount_2.text = string.Format(text_reward_amount_template, recent_offline_earning.ToCustomString());
        text_ads_reward_amount.text = string.Format(text_reward_amount_template, (recent_offline_earning * 2).ToCustomString());
        // The ad option is offered only if the ad manager was found and a rewarded video is
        // loaded; CheckEnableViewAds turns it on later once a video loads.
        button_view_ads.interactable = openad != null && openad.video_reward_loaded;
        var active = openad != null && openad.video_reward_loaded;
        group_view_ads.SetActive(active);
    }

    void CheckEnableViewAds()
    {
        if (openad == null)
        {
            return;
        }
        if (!group_view_ads.activeSelf && openad.video_reward_loaded)
        {
            group_view_ads.SetActive(true);
            button_view_ads.interactable = true;
        }
    }

    public void ConfirmReceiveOfflineEarning()
    {
        var reward = recent_offline_earning;
        GameplayUserData.Instance.RewardNormal(reward);
        hook_offline_earning_received?.Invoke(reward);

        HideInterface();
    }

    /// <summary>
    /// Registers ConfirmViewAdsEarning as the completion callback, so the doubled reward is granted
    /// only through that hook.
    /// </summary>
    public void InitViewAdsEarning()
    {
        openad.ShowRewardAd();
        openad.hook_video_confirm_rewarded = ConfirmViewAdsEarning;
    }

    void ConfirmViewAdsEarning()
    {
        var reward = recent_offline_earning * 2;
        GameplayUserData.Instance.RewardNormal(reward);
        hook_offline_earning_received?.Invoke(reward);

        HideInterface();
    }

    void HideInterface()
    {
        StartCoroutine(CoHideInterface());
    }

    IEnumerator CoHideInterface()
    {
        // IsShowing drops before the hide animation plays, so the gate in CheckOfflineEarning
        // opens immediately.
        IsShowing = false;
        yield return anim.PlayAndWait(anim_hide);
        start_title.Show();
    }
}
