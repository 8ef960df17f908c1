/*
 * Holds a level's ambient and fog colours; editing them in the inspector applies them to the
 * render settings at once, while GameplayEndlessStage fades toward them during play.
 */
using UnityEngine;

public class GameplayLevelDetail : MonoBehaviour
{
    public Color ambient_color;
    public Color fog_color;
    public bool is_nighttime;

    private void Start()
    {
    }

    private void Update()
    {
    }

    private void OnValidate()
    {
        RenderSettings.ambientLight = this.ambient_color;
        RenderSettings.fogColor = this.fog_color;
    }
}
