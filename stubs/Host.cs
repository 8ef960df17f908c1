// Stand-in for the Unity player's own part (no Unity class of this name): the host registers
// the scenes it builds in code, loads scene 0, steps the simulated clock by seconds at the
// device's frame rate, presses and lifts the pointer on the play area, and sends the
// application's pause, focus and quit messages. Own code, written for the example and tests.
using System;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        public static int device_frame_rate = 60;
        static double clock;

        public static int FrameRate
        {
            get { return Application.targetFrameRate > 0 ? Mathf.Min(Application.targetFrameRate, device_frame_rate) : device_frame_rate; }
        }

        // Starts a fresh world: no objects, no scenes, the clock and engine settings at their defaults.
        public static void Reset()
        {
            World.Clear();
            SceneManager.Reset();
            Time.Reset();
            Physics.Reset();
            RenderSettings.Reset();
            QualitySettings.Reset();
            Input.SetPointer(false, Vector3.zero);
            Application.targetFrameRate = -1;
            device_frame_rate = 60;
            clock = 0;
        }

        public static void RegisterScene(string path, Action build)
        {
            var name = path.Substring(path.LastIndexOf('/') + 1);
            SceneData.registered.Add(new SceneData { name = name, path = path, build_index = SceneData.registered.Count, build = build });
        }

        public static void LoadFirstScene() { SceneManager.LoadScene(0); }

        // Runs frames until the simulated clock has moved on by the given seconds.
        public static void Run(float seconds)
        {
            double end = clock + seconds;
            while (clock + 0.5 / FrameRate < end)
            {
                float dt = 1f / FrameRate;
                clock += dt;
                World.RunFrame(dt);
            }
        }

        public static void Press()
        {
            Input.SetPointer(true, new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
            var e = new PointerEventData { pointerId = -1, position = Input.mousePosition, pressPosition = Input.mousePosition };
            foreach (var h in Object.FindObjectsOfType<MonoBehaviour>())
                if (h is IPointerDownHandler d && h.enabled) d.OnPointerDown(e);
        }

        public static void Release()
        {
            var e = new PointerEventData { pointerId = -1, position = Input.mousePosition, pressPosition = Input.mousePosition };
            Input.SetPointer(false, Input.mousePosition);
            foreach (var h in Object.FindObjectsOfType<MonoBehaviour>())
                if (h is IPointerUpHandler u && h.enabled) u.OnPointerUp(e);
        }

        public static void Pause(bool paused) { World.Broadcast("OnApplicationPause", paused); }

        public static void Focus(bool focused) { World.Broadcast("OnApplicationFocus", focused); }

        public static void Quit() { World.Broadcast("OnApplicationQuit", null); }
    }
}
