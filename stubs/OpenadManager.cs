// Stand-in for the ad service (OpenadManager): no ad network here. A reward video loads for a
// few simulated seconds; a shown video plays for a few more and then reports its reward through
// whatever hook_video_confirm_rewarded holds at that moment; the banner only prints.
using System.Collections;
using UnityEngine;

public class OpenadManager : MonoBehaviour
{
    public float load_seconds = 2f;
    public float play_seconds = 3f;

    public bool video_reward_loaded { get; private set; }

    public System.Action hook_video_confirm_rewarded;

    void Start()
    {
        StartCoroutine(CoLoadVideo());
    }

    IEnumerator CoLoadVideo()
    {
        video_reward_loaded = false;
        yield return new WaitForSecondsRealtime(load_seconds);
        video_reward_loaded = true;
    }

    public void ShowRewardAd()
    {
        StartCoroutine(CoPlayVideo("reward video"));
    }

    public void ShowFullScreenVideoAd()
    {
        StartCoroutine(CoPlayVideo("full screen video"));
    }

    IEnumerator CoPlayVideo(string kind)
    {
        if (!video_reward_loaded) yield break;
        Debug.Log("Ad: " + kind + " playing");
        video_reward_loaded = false;
        yield return new WaitForSecondsRealtime(play_seconds);
        Debug.Log("Ad: " + kind + " watched");
        if (hook_video_confirm_rewarded != null) hook_video_confirm_rewarded();
        yield return CoLoadVideo();
    }

    public void ShowNativeBannerAd()
    {
        Debug.Log("Ad: native banner shown");
    }
}
