/*
 * Wraps an AudioSource so its volume is the product of the source's initial volume, a shared music
 * or SFX level, and a fade factor, applied every frame in Update. Play and PlayRepeat reset the
 * fade factor to 1 and cancel a pending fade-out. FadeVolume runs a coroutine on unscaled time,
 * and FadeToStop pairs a fade to zero with a delayed Stop.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class AudioWrapper : MonoBehaviour {
	public bool is_sfx;
	public bool scale_with_time;

	private AudioSource _src;
	private float base_volume;
	private float base_pitch;
	private float volume = 1;
	private bool fading_to_stop;
	
	public bool is_playing { get {return src.isPlaying; } }
	/// <summary>
	/// Looked up on first use and cached, and fetched again whenever the cached reference is null.
	/// </summary>
	AudioSource src { get { _src = _src == null? GetComponent<AudioSource>() : _src; return _src; } }

	public static float MUSIC_VOLUME = 1;
	public static float SFX_VOLUME = 1;

	void Awake() {
		base_volume = src.volume;
		base_pitch = src.pitch;
	}

	public void Play() {
		Play(false);
	}

	public void Replay() {
		Play(true);
	}

	public void Play(bool replay) {
		volume = 1;
		CancelFadeToStop();
		src.loop = false;
		
		if(!src.isPlaying || replay) {
			src.Play();
		}
	}

	public void PlayRepeat() {
		volume = 1;
		CancelFadeToStop();
		src.loop = true;
		if(!src.isPlaying) {
			src.Play();
		}
	}

	/// <summary>
	/// Only a pending fade-out is cancelled, but StopAllCoroutines also halts any fade started
	/// through FadeVolume.
	/// </summary>
	void CancelFadeToStop() {
		if (fading_to_stop) {
			CancelInvoke("Stop");
			StopAllCoroutines();
		}
		fading_to_stop = false;
	}

	public void Stop() {
		src.Stop();
	}

	public void FadeToStop(float duration) {
		// A second call during a fade-out is ignored, so the original Stop time stands.
		if (fading_to_stop) return;
		fading_to_stop = true;
		FadeVolume(0, duration);
		Invoke("Stop", duration);
	}

	public void FadeVolume(float to_volume, float duration) {
		FadeVolume(volume, to_volume, duration);
	}

	public void FadeVolume(float from_volume, float to_volume, float duration) {
		if (duration <= 0f) {
			volume = to_volume;
			return;
		}

		StopAllCoroutines();
		StartCoroutine(CoFadeVolume(from_volume, to_volume, duration));
	}

	private IEnumerator CoFadeVolume(float from_volume, float to_volume, float duration) {
		// Progress grows by unscaled frame time over duration, so fades keep running when
		// timeScale is 0 or slowed; e.g. duration 2 at 60 fps adds about 0.0083 per frame.
		for (float i = 0; i < 1f; i += Time.unscaledDeltaTime / duration) {
			volume = Mathf.Lerp(from_volume, to_volume, i);
			yield return null;
		}
		volume = to_volume;
	}

	void Update() {
		src.volume = base_volume * (is_sfx? SFX_VOLUME : MUSIC_VOLUME) * volume;

		if (scale_with_time)
			src.pitch = base_pitch * Time.timeScale;
	}
}
