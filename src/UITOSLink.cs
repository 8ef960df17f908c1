using UnityEngine;

// A simple component to open URL on clicked
public class UITOSLink : MonoBehaviour
{
    public string url;

    /// <summary>
    /// Hands url to Application.OpenURL, which leaves the app for the system handler.
    /// </summary>
    public void FuncOpen()
    {
        Application.OpenURL(url);
    }
}
