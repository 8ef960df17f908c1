/*
 * Waits for startup to settle, samples frame time for three unscaled seconds, and switches to
 * quality level 0 when the smoothed rate is below min_fps.
 */
using System.Collections;
using UnityEngine;

public class GameplayBenchmarker : MonoBehaviour {

	public float min_fps = 40;
	private const float BENCHMARK_DURATION = 3;

	IEnumerator Start() {
		// wait for everything to settle down
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return new WaitForSeconds(0.5f);

		float deltaTime = 0;
		for (float t = 0; t < BENCHMARK_DURATION; t += Time.unscaledDeltaTime) {
			// Moves the average 10% toward each new frame time.
			deltaTime += ((Time.unscaledDeltaTime - deltaTime) * 0.1f);
			yield return null;
		}

		if (1f / deltaTime < min_fps) {
			DowngradeSettings();
		}
	}

	void DowngradeSettings() {
		this.enabled = false;
		QualitySettings.SetQualityLevel(0);
	}

}
