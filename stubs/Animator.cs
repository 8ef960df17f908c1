// Stand-in for Unity's Animator (UnityEngine.Animator, AnimatorStateInfo, AnimatorUpdateMode).
// The game's art is a blank placeholder, so there is no controller: a state is only a name and
// a normalized time that runs over a placeholder clip of fixed length and holds at its end.
// Parameters (bools, floats, triggers) are kept but drive nothing. Own code, written from what
// the scripts call.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal,
        UnscaledTime
    }

    public struct AnimatorStateInfo
    {
        internal int short_hash;
        internal int full_hash;
        internal float normalized_time;
        internal float clip_length;

        // True for the state's short name or its full path ("Base Layer.Name").
        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == short_hash || h == full_hash;
        }

        public float normalizedTime { get { return normalized_time; } }
        public int shortNameHash { get { return short_hash; } }
    }

    public class Animator : Behaviour
    {
        // Every placeholder clip lasts this many seconds (at speed 1).
        public const float placeholderClipLength = 0.5f;

        const string base_layer = "Base Layer.";

        static readonly Dictionary<int, string> hash_names = new Dictionary<int, string>();

        [SerializeField] AnimatorUpdateMode m_UpdateMode = AnimatorUpdateMode.Normal;

        // Run-time state, not serialized: a clone starts at the default state.
        float speed_value = 1f;
        string state_name = "";
        float state_time;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        // FNV-1a over the name's characters: stable from run to run.
        public static int StringToHash(string name)
        {
            if (name == null) name = "";
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) { h ^= c; h *= 16777619; }
                int hash = (int)h;
                if (!hash_names.ContainsKey(hash)) hash_names[hash] = name;
                return hash;
            }
        }

        public float speed { get { return speed_value; } set { speed_value = value; } }

        public AnimatorUpdateMode updateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }

        // The name of the state playing now ("" before any Play); for the host's status print.
        public string currentStateName { get { return state_name; } }

        // Playing the state already playing without a normalizedTime leaves it running;
        // otherwise the state starts at normalizedTime (0 when not given).
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (stateName == null) stateName = "";
            StringToHash(stateName);
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (stateName == state_name) return;
                normalizedTime = 0f;
            }
            state_name = stateName;
            state_time = Mathf.Clamp01(normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string n;
            if (!hash_names.TryGetValue(stateNameHash, out n))
            {
                Debug.LogWarning("Animator.Play: state could not be found (hash " + stateNameHash + ")");
                return;
            }
            Play(n, layer, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo
            {
                short_hash = StringToHash(state_name),
                full_hash = StringToHash(base_layer + state_name),
                normalized_time = state_time,
                clip_length = placeholderClipLength
            };
        }

        public void SetBool(string name, bool value) { bools[name] = value; }

        public void SetFloat(string name, float value) { floats[name] = value; }

        // No controller consumes triggers here, so a set trigger stays set.
        public void SetTrigger(string name) { bools[name] = true; }

        void Advance()
        {
            float dt = m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            state_time = Mathf.Clamp01(state_time + dt * speed_value / placeholderClipLength);
        }

        // Called by the frame loop once per frame, after Update and coroutines, before LateUpdate.
        internal static void AdvanceAll()
        {
            foreach (var go in World.objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components)
                    if (c is Animator a && !a.destroyed && a.enabled) a.Advance();
            }
        }
    }
}
