/*
 * Drives the directional light, ambient colour, fog colour, a mesh fog material and the skybox
 * tint from a Setting and a single lighting_rate between 0 (set) and 1 (noon), recomputed every
 * frame. Settings can be copied to and from a GameplayLightingPreset asset. They can also be
 * blended toward a preset over time by a coroutine that rewrites this.setting field by field, and
 * the per-frame sync picks up those values.
 */
using System;
using System.Collections;
using UnityEngine;

public class GameplayLighting : MonoBehaviour
{
    [Serializable]
    public class Setting
    {
        [Header("Directional lighting")]
        public Color set_color;

        [Header("Directional lighting")]
        public Color noon_color;

        [Header("Render settings")]
        public Color noon_ambient_color;
        public Color set_ambient_color;
        public Color noon_fog_color;
        public Color set_fog_color;

        [Header("Skybox Material settings")]
        public Color sky_color;
        public Color ground_color;

        public Color noon_mesh_fog_color = Color.white;
        public Color set_mesh_fog_color = Color.black;

        public float min_skybox_exposure = 1.3f;
        public float max_skybox_exposure = 2.5f;
        public float max_bonus_exposure_rate = 0.4f;
    }

    private static string tag_float_exposure = "_Exposure";

    public GameplayLightingPreset preset;

    [EditorFunc("LoadFromPreset")]
    public string loadFromPreset;

    [EditorFunc("SaveToPreset")]
    public string saveToPreset;

    [Range(0, 1)]
    public float lighting_rate = 1f;
    [Range(0, 1)]
    public float bonus_exposure_rate = 1f;

    [Header("Mapping components")]
    public Light dir_lighting;

    public Vector3 set_pos;
    public Vector3 noon_pos;

    public Material skybox_material;
    public Material mesh_fog_material;

    public Setting setting;

    private float target_bonus_exposure_rate;
    private float v_bonus_exposure_rate;

    /// <summary>
    /// Shader property ids cached in Awake; they stay 0 until then.
    /// </summary>
    private int sky_tint_id;
    private int ground_color_id;

    private void Awake()
    {
        this.sky_tint_id = Shader.PropertyToID("_SkyTint");
        this.ground_color_id = Shader.PropertyToID("_GroundColor");
    }

    private void Start()
    {
    }

    private void OnValidate()
    {
    }

    private Color CalculateGroundColor()
    {
        var color = this.setting.ground_color;
        // The exponent keeps the ground dark for most of the range: at lighting_rate 0.5 the
        // factor is about 0.095, so the ground gets under a tenth of its full colour.
        color = Color.Lerp(Color.black, color, Mathf.Pow(this.lighting_rate, 3.4f));
        return color;
    }

    private void SyncLighting()
    {
        // direction lighting
        this.dir_lighting.transform.localEulerAngles = Vector3.Lerp(this.set_pos, this.noon_pos, lighting_rate);
        // The fourth power keeps the light near set_color until late: at lighting_rate 0.5 the
        // blend is 0.0625.
        this.dir_lighting.color = Color.Lerp(setting.set_color, setting.noon_color, Mathf.Pow(this.lighting_rate, 4f));
        // At lighting_rate 0.5 the intensity is 0.8.
        this.dir_lighting.intensity = Mathf.Lerp(0.1f, 1.5f, this.lighting_rate);

        // ambient lighting
        var ground_color = CalculateGroundColor();
        var ground_color_sqrt = SqrtColor(ground_color);
        // The blend factor runs from -0.5 to 1, and Color.Lerp clamps it to 0..1. The ambient
        // colour therefore stays at set_ambient_color up to lighting_rate 1/3 and then moves
        // linearly to noon.
        RenderSettings.ambientSkyColor = Color.Lerp(setting.set_ambient_color, setting.noon_ambient_color, -0.5f + 1.5f * Mathf.Pow(this.lighting_rate, 1));
        // The square root brightens the ground colour for the fog: a channel of 0.25 becomes 0.5.
        RenderSettings.fogColor = ground_color_sqrt;
        
        if (this.mesh_fog_material != null)
            this.mesh_fog_material.SetColor("_EmisColor", Color.Lerp(setting.set_mesh_fog_color, setting.noon_mesh_fog_color, -0.5f + 1.5f * Mathf.Pow(this.lighting_rate, 1)));

        // Uses the cached ids once Awake has set them, and the property names otherwise.
        if (this.sky_tint_id > 0)
        {
            this.skybox_material.SetColor(this.sky_tint_id, this.setting.sky_color);
            this.skybox_material.SetColor(this.ground_color_id, ground_color);
        }
        else
        {
            this.skybox_material.SetColor("_SkyTint", this.setting.sky_color);
            this.skybox_material.SetColor("_GroundColor", ground_color);
        }
    }

    private void Update()
    {
        this.SyncLighting();
    }

    public void SetBonusExposure(bool bonus_exposure)
    {
        // Stores max_bonus_exposure_rate as the target when switched on, and 0 when switched off.
        this.target_bonus_exposure_rate = bonus_exposure ? this.setting.max_bonus_exposure_rate : 0;
    }

    public void LoadFromPreset()
    {
        if (this.preset == null)
            return;

        // The JSON round trip makes a separate Setting, so later edits here do not change the
        // preset asset.
        this.setting = JsonUtility.FromJson<Setting>(JsonUtility.ToJson(preset.setting));

        this.OnValidate();
    }

    public void SaveToPreset()
    {
        if (this.preset == null)
            return;

        // Likewise stores a separate copy in the preset.
        this.preset.setting = JsonUtility.FromJson<Setting>(JsonUtility.ToJson(setting));
    }

    private Coroutine co_lerp_to_setting;

    public void ApplyPreset(GameplayLightingPreset preset, float duration = 0f)
    {
        if (preset == null)
            return;

        var target_setting = preset.setting;

        // Only one blend runs at a time; a new request cancels the old one and starts from
        // whatever values it had reached.
        if (this.co_lerp_to_setting != null)
            StopCoroutine(this.co_lerp_to_setting);

        // A zero or negative duration applies the preset at once and syncs the lighting in the
        // same call.
        if (duration <= 0)
        {
            this.setting = JsonUtility.FromJson<Setting>(JsonUtility.ToJson(target_setting));

            this.SyncLighting();
            return;
        }

        this.co_lerp_to_setting = StartCoroutine(this.CoLerpToPreset(target_setting, duration));
    }

    private IEnumerator CoLerpToPreset(Setting to_setting, float duration)
    {
        // Copies the starting values so the blend's origin stays fixed while this.setting changes.
        var from_setting = JsonUtility.FromJson<Setting>(JsonUtility.ToJson(this.setting));

        float timer = 0f;

        while (timer < 1)
        {
            // Example: a duration of 2 seconds at 60 frames per second adds about 0.0083 per
            // frame, so the blend takes about 120 frames; Lerp clamps the last, overshooting step
            // to the target.
            timer += Time.deltaTime / duration;

            this.setting.set_color = Color.Lerp(from_setting.set_color, to_setting.set_color, timer);
            this.setting.noon_color = Color.Lerp(from_setting.noon_color, to_setting.noon_color, timer);
            this.setting.noon_ambient_color = Color.Lerp(from_setting.noon_ambient_color, to_setting.noon_ambient_color, timer);
            this.setting.set_ambient_color = Color.Lerp(from_setting.set_ambient_color, to_setting.set_ambient_color, timer);
            this.setting.noon_fog_color = Color.Lerp(from_setting.noon_fog_color, to_setting.noon_fog_color, timer);
            this.setting.set_fog_color = Color.Lerp(from_setting.set_fog_color, to_setting.set_fog_color, timer);
            this.setting.noon_mesh_fog_color = Color.Lerp(from_setting.noon_mesh_fog_color, to_setting.noon_mesh_fog_color, timer);
            this.setting.set_mesh_fog_color = Color.Lerp(from_setting.set_mesh_fog_color, to_setting.set_mesh_fog_color, timer);
            this.setting.sky_color = Color.Lerp(from_setting.sky_color, to_setting.sky_color, timer);
            this.setting.ground_color = Color.Lerp(from_setting.ground_color, to_setting.ground_color, timer);

            this.setting.min_skybox_exposure = Mathf.Lerp(from_setting.min_skybox_exposure, to_setting.min_skybox_exposure, timer);
            this.setting.max_skybox_exposure = Mathf.Lerp(from_setting.max_skybox_exposure, to_setting.max_skybox_exposure, timer);
            this.setting.max_bonus_exposure_rate = Mathf.Lerp(from_setting.max_bonus_exposure_rate, to_setting.max_bonus_exposure_rate, timer);

            yield return true;
        }

        // Cleared when the blend finishes so ApplyPreset does not try to stop a finished
        // coroutine.
        this.co_lerp_to_setting = null;
    }

    private Color SqrtColor(Color c)
    {
        // Alpha is left unchanged.
        c.r = Mathf.Sqrt(c.r);
        c.g = Mathf.Sqrt(c.g);
        c.b = Mathf.Sqrt(c.b);
        return c;
    }
}
