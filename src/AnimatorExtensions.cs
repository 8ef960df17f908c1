using UnityEngine;
using System.Collections;

public static class AnimatorExtensions {
	/// <summary>
	/// Coroutine that starts the state and ends once the layer leaves that state or one pass of it
	/// has played.
	/// </summary>
	public static IEnumerator PlayAndWait(this Animator anim, string animName, int layer = 0, float normalizedTime = 0) {
		anim.Play(animName, layer, normalizedTime);
		yield return null; 			// loop is not entered for an extra frame, state isn't changed instantly
		AnimatorStateInfo state;
		while(	(state = anim.GetCurrentAnimatorStateInfo(layer)).IsName(animName) 		// when the animation is over, this state expires
				&& state.normalizedTime < 1f) {		// some animations are one-shot, they hold on the last frame until ordered to change, we mustn't block here forever
			yield return null;							// wait for the current state to change
		}
	}
}
