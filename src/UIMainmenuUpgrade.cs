/*
 * Drives one upgrade row in the menu for one of four stats. SyncData reads the stat's stored
 * level, asks GameplayUserData for the cost and a per-type description value, and enables the
 * button only when coins cover the cost. Upgrade spends the coins, raises the level, saves and
 * resyncs. Every row also resyncs whenever coins are spent, since spending changes which rows are
 * affordable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIMainmenuUpgrade : MonoBehaviour
{
    public Type type;
    public Text text_level;
    public Text text_upgrade_cost;
    public Text text_description;
    public string level_template;
    public string description_template;
    public Button button;

    public AudioWrapper sfx_coin_paid;

    void Start()
    {
        GameplayUserData.Instance.hook_spent_coins += amount =>
        {
            SyncData();
        };
        button.onClick.AddListener(Upgrade);
    }

    /// <summary>
    /// Unknown types fall back to level 0.
    /// </summary>
    int GetLevel()
    {
        return type == Type.acceleration
                    ? GameplayUserData.InstanceData.level_acceleration
                    : type == Type.fuel
                        ? GameplayUserData.InstanceData.level_fuel_tank
                        : type == Type.flip_earning
                            ? GameplayUserData.InstanceData.level_flip_earning
                            : type == Type.offline_earning
                                ? GameplayUserData.InstanceData.level_offline_earning
                                : 0;
    }

    public void SyncData()
    {
        var level_i = GetLevel();
        var cost = GameplayUserData.Instance.GetUpgradeCost(level_i);
        text_upgrade_cost.text = cost.ToCustomString();
        // Acceleration shows 100 + 10 × level, e.g. level 3 gives "130"; the other types format
        // values from GameplayUserData, and anything else gives an empty string.
        var description_value = type == Type.acceleration
            ? (100 + 10 * level_i).ToString()
            : type == Type.fuel
                ? GameplayUserData.Instance.CalculateFuel().ToString()
                : type == Type.flip_earning
                    ? GameplayUserData.Instance.GetFlipReward(level_i).ToCustomString()
                    : type == Type.offline_earning
                        ? GameplayUserData.Instance.GetOfflineReward(1.0f, level_i).ToCustomString()
                        : "";
        text_description.text = string.Format(description_template, description_value);

        // Stored levels count from 0, so the label shows one more; e.g. a stored 0 reads as level
        // 1.
        level_i++;
        if (text_level != null)
        {
            text_level.text = string.Format(level_template, level_i.ToString());
        }
        button.interactable = cost <= GameplayUserData.InstanceData.coins;
    }

    public void Upgrade()
    {
        var level_i = GetLevel();
        var cost = GameplayUserData.Instance.GetUpgradeCost(level_i);
        // Nothing changes when SpendCoins refuses, so the level and the save stay untouched.
        if (!GameplayUserData.Instance.SpendCoins(cost))
        {
            return;
        }
        sfx_coin_paid.Replay();
        
        if (type == Type.acceleration)
        {
            GameplayUserData.InstanceData.level_acceleration++;
        }
        else if (type == Type.fuel)
        {
            GameplayUserData.InstanceData.level_fuel_tank++;
        }
        else if (type == Type.flip_earning)
        {
            GameplayUserData.InstanceData.level_flip_earning++;
        }
        else if (type == Type.offline_earning)
        {
            GameplayUserData.InstanceData.level_offline_earning++;
        }
        
        // Saved after the increment so the new level persists; SyncData then shows the cost for
        // the next level.
        GameplayUserData.Instance.Save();

        SyncData();

        // Logging is wrapped so that a failure there cannot interrupt the completed upgrade.
        try
        {
            GALog.instance.LogUpgradeItem(type);
        }
        catch
        {
        }
    }

    public enum Type
    {
        acceleration,
        fuel,
        flip_earning,
        offline_earning,
    }
}
