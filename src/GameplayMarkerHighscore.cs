/*
 * Places a highscore marker on the track. Each time the endless stage queues a platform, it checks
 * whether the stored best lies on the newest platform; if so, it moves the marker there and writes
 * the best score on its texts.
 */
using UnityEngine;

public class GameplayMarkerHighscore : MonoBehaviour
{
    public GameplayMCState state;

    public TextMesh[] score_texts;

    public GameplayEndlessStage stage;

    private void Awake()
    {
        this.state.hook_restart += this.ClearPosition;

        this.stage.hook_new_playform_queued += CheckSpawn;

        this.ClearPosition();
    }

    private void ClearPosition()
    {
        this.transform.position = Vector3.back * 100;
        this.StopAllCoroutines();
    }

    private void CheckSpawn()
    {
        var last_platform = this.stage.last_platform;
        // Goes on only when the best is at least 10 ahead of the current distance; for example, a
        // best of 500 with a distance of 495 is skipped.
        if (this.state.distance_highscore < this.state.distance + 10)
            return;

        // Converts the best to a track z by dividing by distance_to_score_ratio: a best of 500
        // with a ratio of 2 gives 250.
        var dist = this.state.distance_highscore / this.state.distance_to_score_ratio;
        // Nothing is placed for a z under 200.
        if (dist < 200)
            return;

        if (last_platform == null)
            return;

        if (!last_platform.ContainDistance(dist))
            return;

        foreach (var tm in this.score_texts)
            tm.text = Mathf.FloorToInt(state.distance_highscore).ToString();

        // GetLevelPos gives the ground point at that z with x 0.
        var pos = stage.GetLevelPos(Vector3.forward * dist);
        this.transform.position = pos;
    }
}
