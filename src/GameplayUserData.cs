/*
 * Holds the player's persistent progress in one serializable Data record, loaded in Awake and
 * written through FileUtils under save_name after each change. Static accessors find the component
 * in the scene on first use and run its Awake if data is requested before Awake has run. The
 * remaining methods compute rewards, costs and stats from upgrade levels, mostly growing by a
 * factor of 1.3 per level, and update coins or the high score.
 */
using UnityEngine;
using System;

public class GameplayUserData : MonoBehaviour
{
    private static GameplayUserData instance;
    public string save_name = "SAVE_DATA";

    [Serializable]
    public class Data
    {
        public float distance_highscore;

        public double coins;
        public long recent_active_timestamp;
        public int level_acceleration;
        public int level_fuel_tank;
        public int level_flip_earning;
        public int level_offline_earning;
    }

    private Data user_data;

    /// <summary>
    /// Cached after the first FindObjectOfType; it stays null when no instance exists in the scene.
    /// </summary>
    public static GameplayUserData Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<GameplayUserData>();

            return instance;
        }
    }

    public static Data InstanceData
    {
        get
        {
            // Calling Awake directly lets data be read before Unity has awakened the component.
            if ( Instance.user_data == null )
                Instance.Awake();

            return Instance.user_data;
        }
    }

    public static void InstanceSave()
    {
        Instance.Save();
    }

    public Data data { get { return user_data; } }


    public System.Action<double> hook_spent_coins;

    void Awake()
    {
        // A default record stamped with the current time is created first, then passed by ref to
        // LoadFromFile.
        if ( user_data == null )
        {
            user_data = new Data()
            {
                recent_active_timestamp = System.DateTime.Now.Ticks
            };
        }

        FileUtils.LoadFromFile<Data>( ref user_data, save_name );
    }

    public void Save()
    {
        FileUtils.SaveToFile<Data>( user_data, save_name );
    }

    public double RewardFlip()
    {
        double raw_money = GetFlipReward(user_data.level_flip_earning);
        user_data.coins += raw_money;
        Save();

        return raw_money;
    }

    public float TimeSinceLastTimestamp()
    {
        // DateTime ticks are 100 ns, so 36,000,000,000 ticks make one hour; 90 minutes gives 1.5.
        return ( System.DateTime.Now.Ticks - user_data.recent_active_timestamp ) / 36000000000.0f; //hour
    }

    public double CalculateOfflineReward()
    {
        float hours = TimeSinceLastTimestamp();
        return GetOfflineReward( hours, user_data.level_offline_earning );
    }

    public void RewardNormal( double amount )
    {
        user_data.coins += amount;
        Save();
    }



    public double GetFlipReward( int level = -1 )
    {
        if ( level < 0 )
            level = user_data.level_flip_earning;

        // Level 0 gives 10 and level 3 gives floor(21.97), which is 21; a negative level falls
        // back to the saved flip level.
        return Math.Floor( 10 * Math.Pow( 1.3, level ));
    }

    /// <summary>
    /// 시간당 추가 코인
    /// </summary>
    public double GetOfflineReward(float hours, int level)
    {
        // For example, level 2 over 2 hours gives floor(30 × 1.69 × 2), which is 101.
        return Math.Floor( 30 * Math.Pow( 1.3, level ) * hours );
    }

    public double GetUpgradeCost( int current_level )
    {
        // Level 0 costs 50 and level 1 costs 65.
        return Math.Floor( 50 * Math.Pow( 1.3, current_level ) );
    }

    public bool SpendCoins( double amount )
    {
        // When funds are short, nothing changes and false is returned; on success the coins are
        // saved before the hook is told the amount.
        if(amount > data.coins)
        {
            return false;
        }

        data.coins -= amount;
        Save();

        if ( hook_spent_coins != null )
            hook_spent_coins( amount );

        return true;
    }

    public int CalculateFuel()
    {
        // 100 plus 10 per fuel tank level, so level 3 gives 130.
        return user_data.level_fuel_tank * 10 + 100;
    }
    public float CalculateAccelerationRate()
    {
        // Level 0 gives log10(100)/4 = 0.5 and level 90 gives log10(1000)/4 = 0.75, so each step
        // adds less than the one before.
        return Mathf.Log10 (100 + user_data.level_acceleration * 10) / 4;
    }

    public void CheckSaveHighscore( float distance_highscore )
    {
        // Only a strictly higher distance replaces and saves the record.
        if ( distance_highscore <= data.distance_highscore )
            return;

        data.distance_highscore = distance_highscore;
        Save();
    }

    public void ResetData()
    {
        // A fresh record has every field zero, including the timestamp, and the tutorial is marked
        // as not completed.
        user_data = new Data();
        Save();
        UITutorial.TutorialCompleted = false;
    }
}
