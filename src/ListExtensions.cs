/*
 * Random helpers for List<T> built on UnityEngine.Random.
 */
using System;
using System.Collections.Generic;

public static class ListExtensions {
	public static T GetRandom<T>(this List<T> this_list) {
		if (this_list == null) return default(T);
		// Picks only among non-null items, from a filtered copy, so the caller's list is
		// unchanged; null, empty or all-null lists return default.
		this_list = this_list.FindAll(i => i != null);
		if (this_list.Count <= 0) return default(T);
		
		return this_list[UnityEngine.Random.Range(0, this_list.Count)];
	}

	public static void Shuffle<T>(this List<T> this_list) {
		// Each position swaps with a random index at or after it, since Random.Range's integer max
		// is exclusive.
		for (int i = 0; i < this_list.Count - 1; i++) {
			int j = UnityEngine.Random.Range(i, this_list.Count);
			T temp = this_list[i];
			this_list[i] = this_list[j];
			this_list[j] = temp;
		}
	}
}
