/*
 * Subscribes in Start to the state's landing and game-over hooks, shaking the camera set with
 * identical parameters for both.
 */
using UnityEngine;

public class GameplayCameraShaker : MonoBehaviour {

	public GameplayMCState state;
	public GameplayCameraSet camera_set;

	void Start() {
		state.hook_mc_landed += ShakeLand;
		state.hook_gameover += ShakeGameover;
	}

	void ShakeLand() {
		camera_set.Shake(0.3f, 0.3f, 1.8f);
	}

	void ShakeGameover() {
		camera_set.Shake(0.3f, 0.3f, 1.8f);
	}

}
