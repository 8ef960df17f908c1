// Stand-in for Unity's rendering-side classes the scripts touch: Material, Shader.PropertyToID,
// Light, Camera (Camera.main), Canvas and RenderMode, TextMesh, ParticleSystem, AudioSource,
// RenderSettings and QualitySettings. Nothing is drawn, simulated or heard: each keeps the state
// it is given so that the host and tests can read it. Own code, written from what the scripts call.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        Shader() { }

        // The same id (> 0) for the same property name, for the whole run.
        public static int PropertyToID(string name)
        {
            int id;
            if (!ids.TryGetValue(name, out id)) { id = ids.Count + 1; ids[name] = id; }
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material() { }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }

        public void SetColor(int nameID, Color value) { colors[nameID] = value; }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
    }

    public class Light : Behaviour
    {
        [SerializeField] float m_Intensity = 1f;
        [SerializeField] Color m_Color = Color.white;

        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }

        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }

        // The first enabled camera on an active object tagged "MainCamera", else null.
        public static Camera main
        {
            get
            {
                foreach (var o in World.FindAll(typeof(Camera)))
                {
                    var cam = (Camera)o;
                    if (cam.enabled && cam.gameObject.tag == "MainCamera") return cam;
                }
                return null;
            }
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] Camera m_Camera;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }

        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
    }

    public class TextMesh : Component
    {
        [SerializeField] string m_Text = "";

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    // No particles are simulated: only whether the system has been played or stopped.
    public class ParticleSystem : Component
    {
        bool playing;

        public bool isPlaying { get { return playing; } }

        public void Play() { playing = true; }

        public void Stop() { playing = false; }

        // Removes the particles alive now; with none simulated, the playing state is unchanged.
        public void Clear() { }
    }

    // Nothing is heard: the source keeps its settings and whether it is playing.
    public class AudioSource : Behaviour
    {
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        bool playing;

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }

        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }

        public bool loop { get { return m_Loop; } set { m_Loop = value; } }

        public bool isPlaying { get { return playing; } }

        public void Play() { playing = true; }

        public void Stop() { playing = false; }
    }

    public static class RenderSettings
    {
        static readonly Color default_ambient = new Color(0.212f, 0.227f, 0.259f, 1f);
        static readonly Color default_fog = new Color(0.5f, 0.5f, 0.5f, 1f);

        public static Color ambientLight { get; set; } = default_ambient;

        public static Color ambientSkyColor { get; set; } = default_ambient;

        public static Color fogColor { get; set; } = default_fog;

        public static Material skybox { get; set; }

        internal static void Reset()
        {
            ambientLight = ambientSkyColor = default_ambient;
            fogColor = default_fog;
            skybox = null;
        }
    }

    public static class QualitySettings
    {
        const int default_level = 2;

        static int level = default_level;

        public static int GetQualityLevel() { return level; }

        public static void SetQualityLevel(int index)
        {
            level = index;
            Debug.Log("QualitySettings.SetQualityLevel " + index);
        }

        internal static void Reset() { level = default_level; }
    }
}
