/*
 * Turns run events into coin rewards through GameplayUserData: each flip-combo step pays a flip
 * reward. At game over it pays the distance reward minus what was already granted this run, so
 * repeated calls do not pay the same distance twice. Restart clears that tally.
 */
using System;
using UnityEngine;

public class GameplayScoreControl : MonoBehaviour
{
    public GameplayMCState state;
    public GameplayUserData userdata;
    public Action<double> hook_flip_coin_earned;
    public Action<double> hook_distance_coin_earned;
    private double received_gameover_reward;

    void Start()
    {
        this.state.hook_restart += this.ClearReceivedGameoverReward;
        this.state.hook_flip_combo_incremented += this.RewardFlip;
    }

    void ClearReceivedGameoverReward()
    {
        this.received_gameover_reward = 0d;
    }

    void RewardFlip()
    {
        var reward = this.userdata.RewardFlip();
        if (this.hook_flip_coin_earned != null)
        {
            this.hook_flip_coin_earned(reward);
        }
    }

    /// <summary>
    /// floor(distance / 100 × the first-flip reward). For example, distance 250 with a flip reward
    /// of 4 gives 10.
    /// </summary>
    public double DistanceReward
    {
        get
        {
            float distance = this.state.distance;
            double incentive_flip = GameplayUserData.Instance.GetFlipReward(-1); //the first flip
            return Math.Floor(distance / 100 * incentive_flip);
        }
    }

    /// <summary>
    /// The ratio scales only the payout, while the full amount is added to the tally. For example,
    /// a reward of 10 with ratio 0.5 pays 5 and records 10, so a second call at the same distance
    /// pays 0.
    /// </summary>
    public void RewardGameover(float ratio = 1f)
    {
        double eligible_reward = this.DistanceReward;
        eligible_reward -= this.received_gameover_reward;
        this.received_gameover_reward += eligible_reward;
        eligible_reward *= ratio;
        GameplayUserData.Instance.RewardNormal(eligible_reward);
        if (this.hook_distance_coin_earned != null)
        {
            this.hook_distance_coin_earned(eligible_reward);
        }

        GameplayUserData.Instance.CheckSaveHighscore(this.state.distance_highscore);
    }
}
