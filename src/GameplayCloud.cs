/*
 * On a takeoff in fever mode or with takeoff rank 3 or higher, places this object
 * cloud_height_offset above the body and restarts a coroutine. One frame later, the coroutine
 * continues only if upward velocity has reached the threshold. It then clears both cloud systems
 * and, a frame after that, plays one of them depending on stage transition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameplayCloud : MonoBehaviour
{
	public GameplayMCState state;
	public ParticleSystem ps_cloud;
	public ParticleSystem ps_chasing_cloud;
	public float cloud_height_offset = 80f;
	public float vy_show_cloud_treshold = 68f;

	void Start()
	{
		state.hook_mc_takeoff += OnMCTakeoff;
	}

	void Update()
	{
		
	}

	public void OnMCTakeoff()
	{
		if (state.in_fever_mode || state.recent_takeoff_rank >= 3) {
			transform.position = state.mc_body.position + Vector3.up * cloud_height_offset;
			StopAllCoroutines();
			StartCoroutine(CoShowCloudTransition());
		}
	}

	IEnumerator CoShowCloudTransition()
	{
		yield return true;
		if (state.recent_velocity.y < vy_show_cloud_treshold) {
			yield break;
		}
		foreach (var ps in ps_cloud.GetComponentsInChildren<ParticleSystem>()) {
			ps.Stop();
			ps.Clear();
		}
		foreach (var ps in ps_chasing_cloud.GetComponentsInChildren<ParticleSystem>()) {
			ps.Stop();
			ps.Clear();
		}
		yield return true;
		if (state.transitioning_between_stages) {
			ps_cloud.Play();
		} else {
			ps_chasing_cloud.Play();
		}
	}
}
