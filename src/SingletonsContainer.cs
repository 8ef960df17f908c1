/*
 * Keeps the first instance across scene loads and destroys any later copy; Find searches that
 * instance's children, inactive ones included, and returns null before one has woken.
 */
using UnityEngine;

public class SingletonsContainer : MonoBehaviour
{
    static SingletonsContainer instance;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static T Find<T>() where T : Component
    {
        if (instance == null)
            return null;
        return instance.GetComponentInChildren<T>(true);
    }
}
