using UnityEngine;

/// <summary>
/// Asset holding one GameplayLighting.Setting for loading, saving or blending.
/// </summary>
public class GameplayLightingPreset : ScriptableObject
{
    public GameplayLighting.Setting setting;
}
