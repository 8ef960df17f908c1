/*
 * Brightens the scene as a perfect combo grows, mapping each combo count to a Tier of light
 * intensity, emission, ground and ambient colours. UpdateCombo, hooked to the combo events, only
 * picks the tier and resets a countdown. Update then smooths material emission, light intensities,
 * ambient and fog colour and the skybox ground colour toward that tier or the base values, and
 * snaps them to the targets when the countdown expires.
 */
using System;
using UnityEngine;

public class GameplayComboHighlight : MonoBehaviour
{
	[Serializable]
	public class Tier
	{
		public float intensity;
		public Color emission;
		public Color ground_color;
		public Color ambient_color;
	}

	public GameplayMCState state;
	public Light[] lights;
	float[] base_intensities;
	float[] smoothdampp_intensities;

	public Material[] shared_platform_materials;
	Color emission_color;
	Color smoothdamp_emission_color;
	public Color base_emission_color;

	public Material skybox_material;
	Color current_ground_color;
	public Color base_ground_color;
	Color smoothdamp_ground_color;
	Color current_ambient_color;
	Color base_ambient_color;
	Color smoothdamp_ambient_color;
	Color current_fog_color;
	Color smoothdamp_fog_color;
	public Tier[] lighting_tiers;
	Tier current_tier;

	public float transition_time = 0.6f;
	public float revert_time = 0.3f;
	/// <summary>
	/// Update runs only while this is non-negative, and it falls at half real time, so a
	/// transition_time of 0.6 gives about 1.2 s of updates.
	/// </summary>
	float transition_delta = 0.6f;

	int emmission_id;

	void Awake()
	{
		foreach (var mat in shared_platform_materials) {
			// Enabling the keyword lets the _EmissionColor value set in Update show on the shared
			// materials.
			mat.EnableKeyword("_EMISSION");
		}
		emmission_id = Shader.PropertyToID("_EmissionColor");

		state.hook_perfect_combo_cleared += UpdateCombo;
		state.hook_perfect_combo_incremented += UpdateCombo;

		UpdateRenderSettings();
		state.hook_reload += UpdateRenderSettings;
	}

	public void UpdateRenderSettings()
	{
		RenderSettings.skybox = skybox_material;
	}

	void UpdateCombo()
	{
		if (lighting_tiers.Length == 0) {
			return;
		}
		Tier last_tier = current_tier;
		if (state.perfect_combo <= 0) {
			current_tier = null;
		} else {
			// Combo 1 uses the first tier, and combos beyond the array keep the last one; for
			// example, combo 7 with 3 tiers uses index 2.
			current_tier = lighting_tiers[Mathf.Min(lighting_tiers.Length - 1, state.perfect_combo - 1)];
		}

		// The countdown restarts only on an actual tier change; returning to no tier uses
		// revert_time.
		if (current_tier != last_tier) {
			transition_delta = current_tier == null ? revert_time : transition_time;
		}

		if (RenderSettings.skybox != skybox_material) {
			RenderSettings.skybox = skybox_material;
		}
	}

	void Start()
	{
		base_intensities = new float[lights.Length];
		smoothdampp_intensities = new float[lights.Length];
		for (int i = 0; i < lights.Length; i++) {
			base_intensities[i] = lights[i].intensity;
		}
		emission_color = base_emission_color;
		// Ambient and fog base values come from RenderSettings at Start, while the emission and
		// ground bases come from the inspector.
		current_ambient_color = base_ambient_color = RenderSettings.ambientLight;
		current_fog_color = RenderSettings.fogColor;
		current_ground_color = base_ground_color;

		transition_delta = transition_time;
	}

	void Update()
	{
		if (transition_delta < 0) {
			return;
		}
		transition_delta -= Time.deltaTime / 2;

		Color target_color = current_tier == null ? base_emission_color : current_tier.emission;
		emission_color = emission_color.SmoothDamp(target_color, ref smoothdamp_emission_color, transition_time);
		// Snapping on the final frame guarantees the exact target is reached.
		if (transition_delta < 0) {
			emission_color = target_color;
		}

		foreach (var mat in shared_platform_materials) {
			mat.SetColor(emmission_id, emission_color);
		}

		for (int i = 0; i < lights.Length; i++) {
			float target_intensity = current_tier == null ? base_intensities[i] : current_tier.intensity;
			lights[i].intensity = Mathf.SmoothDamp(lights[i].intensity, target_intensity, ref smoothdampp_intensities[i], transition_time * 2 / 3);
			if (transition_delta < 0) {
				lights[i].intensity = target_intensity;
			}
		}

		UpdateLighting();
	}

	void UpdateLighting()
	{
		Color target_ambient_color = current_tier == null ? base_ambient_color : current_tier.ambient_color;
		Color target_ground_color = current_tier == null ? base_ground_color : current_tier.ground_color;
		// Fog uses the square root of each ground channel, which lightens it (0.25 becomes 0.5)
		// and leaves alpha unchanged.
		Color target_fog_color = SqrtColor(target_ground_color);

		current_ambient_color = current_ambient_color.SmoothDamp(target_ambient_color, ref smoothdamp_ambient_color, transition_time * 2 / 3);
		current_ground_color = current_ground_color.SmoothDamp(target_ground_color, ref smoothdamp_ground_color, transition_time * 2 / 3);
		current_fog_color = current_fog_color.SmoothDamp(target_fog_color, ref smoothdamp_fog_color, transition_time * 2 / 3);

		if (transition_delta < 0) {
			current_ambient_color = target_ambient_color;
			current_ground_color = target_ground_color;
			current_fog_color = target_fog_color;
		}

		RenderSettings.ambientLight = current_ambient_color;
		RenderSettings.fogColor = current_fog_color;
		skybox_material.SetColor("_GroundColor", current_ground_color);
	}

	Color SqrtColor(Color c)
	{
		c.r = Mathf.Sqrt(c.r);
		c.g = Mathf.Sqrt(c.g);
		c.b = Mathf.Sqrt(c.b);
		return c;
	}
}
