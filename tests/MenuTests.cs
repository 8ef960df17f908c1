/*
 * Covers loading, level choice, upgrades, offline earnings, settings, purchases, reminders, ads,
 * quality and save files, plus the pure reward and formatting helpers. Each test starts in a fresh
 * temporary save folder; Restart runs Program.Start again in that folder, so files written earlier
 * in a test are what the next start reads. Console output captured by GameTest records link
 * openings, purchases, analytics events and ads, so assertions on it check that those calls were
 * made.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void Loading_shows_the_terms_once_then_loads_main_and_a_level_and_shows_the_menu()
    {
        // Cleared after the constructor's start but before any frame runs, so this load asks for
        // the terms.
        UserData.Instance.tosAccepted = false;
        Wait(1);
        var loading = Find<UILoading>();
        Assert.True(loading.ui_tos.anim.gameObject.activeInHierarchy);
        Assert.Equal("0%", loading.text_loading_percent.text);
        Do("click Link");
        Assert.Contains("OpenURL: https://www.example.com/terms", output.ToString());
        Wait(3);
        // The loading percent stays at 0% while the terms are unanswered, and reaches 100% within
        // 1.5 s of accepting.
        Assert.Equal("0%", loading.text_loading_percent.text);
        Do("click Accept");
        Wait(1.5f);
        Assert.Equal("100%", loading.text_loading_percent.text);
        Wait(3);
        Assert.Null(Find<UILoading>());
        Assert.Equal(2, SceneManager.sceneCount);
        Assert.Equal("Main", SceneManager.GetSceneAt(0).name);
        Assert.StartsWith("Level", SceneManager.GetSceneAt(1).name);
        Assert.Equal("Show", Find<UIMainmenu>().anim.currentStateName);
        Assert.True(UserData.Instance.tosAccepted);
    }

    [Fact]
    public void The_level_turns_hourly()
    {
        ToMenu();
        // A restart within the hour keeps the level; moving the stored timestamp two hours back
        // makes the next start pick the other one.
        Assert.Equal("Level2", SceneManager.GetSceneAt(1).name);
        Restart();
        ToMenu();
        Assert.Equal("Level2", SceneManager.GetSceneAt(1).name);
        PlayerPrefs.SetString("RECENT_LEVEL_TIMESTAMP", DateTime.Now.AddHours(-2).Ticks.ToString());
        Restart();
        ToMenu();
        Assert.Equal("Level1", SceneManager.GetSceneAt(1).name);
    }

    [Fact]
    public void An_upgrade_spends_coins_raises_the_level_saves_and_logs()
    {
        ToMenu();
        var fuel = Array.Find(Find<UIMainmenu>().upgrades, u => u.type == UIMainmenuUpgrade.Type.fuel);
        // With no coins the fuel upgrade's button is off and clicking it changes nothing.
        Assert.False(fuel.button.interactable);
        Do("click UpgradeFuel");
        Assert.Equal(0, Data.level_fuel_tank);

        GameplayUserData.Instance.RewardNormal(100);
        Find<UIMainmenu>().SyncUpgradeData();
        Assert.Equal("50", fuel.text_upgrade_cost.text);
        Do("click UpgradeFuel");
        Assert.Equal(1, Data.level_fuel_tank);
        Assert.Equal(50, Data.coins);
        // The label shows one above the stored level; with 50 coins left the button is off again,
        // so the next cost exceeds 50, as the 65 checked further down agrees.
        Assert.Equal("Lv.2", fuel.text_level.text);
        Assert.Equal("Fuel 110", fuel.text_description.text);
        Assert.Contains("GameAnalytics: design event Upgrade:fuel", output.ToString());
        Assert.False(fuel.button.interactable);

        var saved = new GameplayUserData.Data();
        FileUtils.LoadFromFile(ref saved, "SAVE_DATA");
        Assert.Equal(1, saved.level_fuel_tank);
        Assert.Equal(50, saved.coins);
    }

    [Fact]
    public void Offline_earnings_pay_once_on_confirm_and_twice_after_the_ad()
    {
        // A save whose last activity is two hours old makes the next start offer offline earnings:
        // 60 coins, or 120 after the ad.
        FileUtils.SaveToFile(new GameplayUserData.Data { recent_active_timestamp = DateTime.Now.AddHours(-2).Ticks }, "SAVE_DATA");
        Restart();
        ToMenu();
        var offline = Find<UIOfflineEarning>();
        Assert.True(offline.IsShowing);
        Assert.Equal("+60", offline.text_reward_amount.text);
        Assert.Equal("+120", offline.text_ads_reward_amount.text);
        Do("click OfflineAds");
        // The ad reward is not paid after 1 s but is after 4 s, and the popup then closes.
        Wait(1);
        Assert.Equal(0, Data.coins);
        Wait(3);
        Assert.Equal(120, Data.coins);
        Assert.False(offline.IsShowing);

        FileUtils.SaveToFile(new GameplayUserData.Data { recent_active_timestamp = DateTime.Now.AddHours(-2).Ticks }, "SAVE_DATA");
        Restart();
        ToMenu();
        Do("click OfflineConfirm");
        Assert.Equal(60, Data.coins);

        // the video loads only after the popup shows
        FileUtils.SaveToFile(new GameplayUserData.Data { recent_active_timestamp = DateTime.Now.AddHours(-2).Ticks }, "SAVE_DATA");
        Restart();
        // Set after Restart but before any frame, so the video takes 10 s; it is not ready when
        // the popup first shows, and clicking after six more seconds still pays double.
        Find<OpenadManager>().load_seconds = 10f;
        ToMenu();
        Assert.False(Find<UIOfflineEarning>().group_view_ads.activeSelf);
        Wait(6);
        Do("click OfflineAds");
        Wait(4);
        Assert.Equal(120, Data.coins);
    }

    [Fact]
    public void Settings_pause_the_game_keep_sound_and_vibration_and_show_credits()
    {
        ToMenu();
        Do("click Settings");
        // Opening settings sets timeScale to 0; Wait still steps frames, so credits open and close
        // while paused, and closing settings restores 1.
        Assert.Equal(0f, Time.timeScale);
        Do("slide Sound 0", "slide Vibrate 0");
        Assert.False(GameplaySound.Enabled);
        Assert.Equal(0f, AudioWrapper.MUSIC_VOLUME);
        Assert.False(VibrationFacade.Enabled);
        Do("click Credits");
        Wait(1);
        Assert.True(Find<UICredit>().anim.gameObject.activeInHierarchy);
        Do("click CreditsClose");
        Wait(1);
        Assert.False(Find<UICredit>().anim.gameObject.activeInHierarchy);
        Do("click SettingsPurchase", "click SettingsRestore");
        Assert.False(UserData.Instance.isVersionPremium);
        Do("click SettingsClose");
        Wait(1);
        Assert.Equal(1f, Time.timeScale);

        Restart();
        ToMenu();
        Do("click Settings");
        // Both sliders read 0 after a restart, so the settings were kept.
        Assert.Equal(0f, Find<UISetting>().slider_sound.value);
        Assert.Equal(0f, Find<UISetting>().slider_vibrate.value);
    }

    [Fact]
    public void A_paid_answer_from_the_store_makes_the_game_premium()
    {
        ToMenu();
        // The next purchase is answered as paid, so premium is set and saved to USER_DATA.
        Find<IAPFacade>().AnswerPaidForTest();
        Do("click Settings", "click SettingsPurchase");
        Assert.True(UserData.Instance.isVersionPremium);
        var saved = new UserData();
        FileUtils.LoadFromFile(ref saved, "USER_DATA");
        Assert.True(saved.isVersionPremium);
    }

    [Fact]
    public void Pause_and_quit_schedule_the_reminders_and_focus_clears_them()
    {
        ToMenu();
        Do("pause");
        // Pausing schedules two reminders, one hour and one day ahead; resuming clears them and
        // quitting schedules both again.
        Assert.Equal(2, LocalNotification.scheduled.Count);
        Assert.Contains("in 3600 s", LocalNotification.scheduled[0]);
        Assert.Contains("in 86400 s", LocalNotification.scheduled[1]);
        Do("resume");
        Assert.Empty(LocalNotification.scheduled);
        Do("quit");
        Assert.Equal(2, LocalNotification.scheduled.Count);
    }

    [Fact]
    public void The_banner_ad_shows_45_seconds_after_main_starts()
    {
        ToMenu();
        // Main is found within six seconds and ToMenu waits five more, so 40 s after Main is found
        // no banner has shown, and by 50 s it has.
        Wait(35);
        Assert.DoesNotContain("native banner", output.ToString());
        Wait(10);
        Assert.Contains("Ad: native banner shown", output.ToString());
    }

    [Fact]
    public void A_slow_device_drops_the_quality_level()
    {
        ToMenu();
        Wait(5);
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Restart();
        // At 20 frames per second the quality level drops to 0, against 2 at the default rate.
        Do("fps 20");
        ToMenu();
        Wait(5);
        Assert.Equal(0, QualitySettings.GetQualityLevel());
    }

    [Fact]
    public void Coins_and_settings_are_kept_in_the_save_files_across_runs()
    {
        ToMenu();
        GameplayUserData.Instance.RewardNormal(123);
        // A fresh GameplayUserData reads 123 coins, so RewardNormal has already saved.
        var reader = new GameObject("Reader").AddComponent<GameplayUserData>();
        Assert.Equal(123, reader.data.coins);
        GameplaySound.Enabled = false;
        Restart();
        ToMenu();
        Assert.Equal(123, Data.coins);
        Assert.False(GameplaySound.Enabled);
    }

    [Fact]
    public void Coin_amounts_read_with_thousands_prefixes()
    {
        // 1000 still prints in full, while 1500 and 2,500,000 get K and M with one decimal.
        Assert.Equal("999", 999d.ToCustomString());
        Assert.Equal("1000", 1000d.ToCustomString());
        Assert.Equal("1.5K", 1500d.ToCustomString());
        Assert.Equal("2.5M", 2500000d.ToCustomString());
    }

    [Fact]
    public void Rewards_and_costs_grow_with_the_level_and_spending_never_goes_below_zero()
    {
        ToMenu();
        var user = GameplayUserData.Instance;
        Assert.Equal(10, user.GetFlipReward(0));
        Assert.Equal(16, user.GetFlipReward(2));
        Assert.Equal(65, user.GetUpgradeCost(1));
        Assert.Equal(78, user.GetOfflineReward(2f, 1));
        user.RewardNormal(40);
        // SpendCoins refuses an amount above the balance and leaves it unchanged, but spending
        // exactly the balance succeeds and leaves 0.
        Assert.False(user.SpendCoins(50));
        Assert.Equal(40, Data.coins);
        Assert.True(user.SpendCoins(40));
        Assert.Equal(0, Data.coins);
    }
}
