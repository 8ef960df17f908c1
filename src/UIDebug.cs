/*
 * Every frame writes template_text_debug into text_debug, with the three counters, time_left and
 * the static Text value filling slots 0 to 4. find caches the first UIDebug a scene search
 * returns, and it searches again while the cache is null.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDebug : MonoBehaviour
{
    static UIDebug instance;
    public static UIDebug find { get {
        instance = instance != null ? instance : GameObject.FindObjectOfType<UIDebug>();
        return instance;
    } }

    static float text_value;
    public static float Text { set { text_value = value; } }

    public Text text_debug;
    public string template_text_debug;

    public int value_tookoff_count;
    public int value_tookoff_speed;
    public int value_hill_walked_count;
    public float time_left;

    void Update()
    {
        text_debug.text = string.Format(template_text_debug, value_tookoff_count, value_tookoff_speed, value_hill_walked_count, time_left, text_value);
    }
}
