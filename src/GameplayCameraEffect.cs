/*
 * Declares references to the player state and camera set plus three float tuning values, with no
 * behaviour of its own.
 */
using UnityEngine;

public class GameplayCameraEffect : MonoBehaviour
{
	public GameplayMCState state;
	public GameplayCameraSet camera_set;
	Coroutine effect_coroutine;

	public float min_fps = 30;
	public float takeoff_effect_timescale = 0.8f;
	public float takeoff_effect_duration = 0.33f;
}
