// The host example: a console program in the part of the Unity player. It registers the scenes
// built in code, loads scene 0 and turns typed commands, one a line, into touches, clicks and
// the application's messages, printing after each command what the screens show.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the game from standard input. Start sets the culture, resets the host, registers the
/// scenes and loads scene 0. Main then reads commands one line at a time, echoes each one, runs it
/// through Execute and prints a Status block afterward. Execute turns each command word into a host
/// call (time passing, touch, pause and focus, quit, frame rate) or into a click or slider change
/// on a control found by name. OnScreen and PopupShown check animator states and popups, so hidden
/// controls and covered touches are refused with a message. Status searches the loaded scene for
/// its components and prints what they show.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Start();
        Console.WriteLine(Status());
        string line;
        // The loop ends at end of input or after quit. The final status is still printed before
        // breaking.
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            var quit = !Execute(line);
            Console.WriteLine(Status());
            if (quit) break;
        }
    }

    public static void Start()
    {
        // Fixing the culture makes formatting done under the current culture, such as parsing the
        // fps argument, the same on any machine.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
        Host.Reset();
        GameScenes.Register();
        // Register must run before this load, so that a builder exists for scene 0.
        Host.LoadFirstScene();
    }

    // Runs one command; false once the application has quit.
    public static bool Execute(string line)
    {
        // Splits the line into at most two parts, the command word and the rest. For "slide Sound
        // 0.5", arg is "Sound 0.5". Main never passes an empty line, so words[0] exists.
        var words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        var arg = words.Length > 1 ? words[1].Trim() : "";
        float number;
        // A case whose argument does not parse breaks out to the unknown-command message, as an
        // unknown word does. Both still return true.
        switch (words[0])
        {
            case "wait":
                // The time uses '.' as the decimal point whatever the culture, as in "wait 1.5".
                if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) break;
                Host.Run(number);
                return true;
            case "hold":
                // While a popup covers the play area, the press is not sent at all; only a message
                // is printed.
                if (PopupShown()) Console.WriteLine("the touch landed on the popup");
                else Host.Press();
                return true;
            case "release":
                Host.Release();
                return true;
            case "click":
                Click(arg);
                return true;
            case "slide":
                var parts = arg.Split(' ');
                if (parts.Length != 2 || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out number)) break;
                Slide(parts[0], number);
                return true;
            case "pause":
                // Focus is lost before the pause begins, and resume undoes the two calls in
                // reverse order.
                Host.Focus(false);
                Host.Pause(true);
                return true;
            case "resume":
                Host.Pause(false);
                Host.Focus(true);
                return true;
            case "quit":
                Host.Quit();
                return false;
            case "fps":
                int fps;
                // Only a positive whole number is accepted.
                if (!int.TryParse(arg, out fps) || fps <= 0) break;
                Host.device_frame_rate = fps;
                return true;
        }
        Console.WriteLine("unknown command: " + line);
        return true;
    }

    static void Click(string name)
    {
        foreach (var button in UnityEngine.Object.FindObjectsOfType<Button>())
        {
            // Only the first button with this name that is active, interactable and not under a
            // Hide or Clear animator gets its listeners invoked.
            if (button.name != name || !button.IsInteractable() || !OnScreen(button)) continue;
            button.onClick.Invoke();
            return;
        }
        Console.WriteLine("no active, interactable button named " + name);
    }

    static void Slide(string name, float value)
    {
        foreach (var slider in UnityEngine.Object.FindObjectsOfType<Slider>())
        {
            if (slider.name != name || !slider.IsInteractable() || !OnScreen(slider)) continue;
            // Only the first matching slider that passes these checks gets the value.
            slider.value = value;
            return;
        }
        Console.WriteLine("no active slider named " + name);
    }

    // The offline earnings popup, the settings panel or the credits cover the play area.
    static bool PopupShown()
    {
        var offline = UnityEngine.Object.FindObjectOfType<UIOfflineEarning>();
        // Without the offline popup, Main is not built, as in the Loading scene, so nothing can
        // cover the play area.
        if (offline == null) return false;
        // Settings covers only in its Show state, while credits covers as soon as its panel object
        // is active.
        return offline.IsShowing || UnityEngine.Object.FindObjectOfType<UISetting>().anim.currentStateName == "Show"
            || UnityEngine.Object.FindObjectOfType<UICredit>().anim.gameObject.activeInHierarchy;
    }

    // A panel's Hide or Clear animation takes its controls off the screen.
    static bool OnScreen(Component control)
    {
        // Walks from the control itself up to the root. When the Mainmenu animator is in Hide, all
        // four upgrade buttons under it count as off screen.
        for (var t = control.transform; t != null; t = t.parent)
        {
            var anim = t.GetComponent<Animator>();
            if (anim != null && (anim.currentStateName == "Hide" || anim.currentStateName == "Clear")) return false;
        }
        return true;
    }

    static string Anim(string label, Animator anim)
    {
        if (anim == null || !anim.gameObject.activeInHierarchy) return "";
        // A missing or inactive animator adds nothing, and an empty state name prints as "-".
        return " " + label + "=" + (anim.currentStateName == "" ? "-" : anim.currentStateName);
    }

    static string Text(string label, Text text)
    {
        return text == null || !text.gameObject.activeInHierarchy ? "" : " " + label + "=\"" + text.text + "\"";
    }

    // One status block of what the screens show.
    public static string Status()
    {
        var s = new StringBuilder();
        s.AppendFormat(CultureInfo.InvariantCulture, "[t={0:F2}s]", Time.unscaledTime);
        var loading = UnityEngine.Object.FindObjectOfType<UILoading>();
        // While UILoading exists, only the progress and the terms flag are reported.
        if (loading != null)
        {
            s.Append(" loading" + Text("progress", loading.text_loading_percent));
            if (loading.ui_tos.anim.gameObject.activeInHierarchy) s.Append(" terms shown");
            return s.ToString();
        }
        var state = UnityEngine.Object.FindObjectOfType<GameplayMCState>();
        if (state == null) return s.Append(" no game").ToString();
        // Game over takes precedence over idle, and idle over flying. Anything else counts as
        // running.
        var run = state.isGameover ? "game over" : state.Idle ? "idle" : state.IsFlying ? "flying" : "running";
        s.Append(" run: " + run);
        s.Append(" | panels:");
        s.Append(Anim("menu", UnityEngine.Object.FindObjectOfType<UIMainmenu>()?.anim));
        s.Append(Anim("offline", UnityEngine.Object.FindObjectOfType<UIOfflineEarning>()?.anim));
        s.Append(Anim("settings", UnityEngine.Object.FindObjectOfType<UISetting>()?.anim));
        s.Append(Anim("credits", UnityEngine.Object.FindObjectOfType<UICredit>()?.anim));
        s.Append(Anim("reward", UnityEngine.Object.FindObjectOfType<UIIngameGameoverDoubleReward>()?.anim));
        s.Append(Anim("flip", UnityEngine.Object.FindObjectOfType<UIIngameFlip>()?.anim));
        s.Append(Anim("perfect", UnityEngine.Object.FindObjectOfType<UIIngamePerfect>()?.anim));
        s.Append(Anim("landing", UnityEngine.Object.FindObjectOfType<UIIngameLanding>()?.anim));
        s.Append(Anim("stamina", UnityEngine.Object.FindObjectOfType<UIIngameStamina>()?.anim));
        var tutorial = UnityEngine.Object.FindObjectOfType<UITutorial>();
        // The tutorial markers are listed only while the tutorial component is enabled.
        if (tutorial != null && tutorial.enabled)
        {
            s.Append(Anim("hold-to-run", tutorial.marker_hold_to_run));
            s.Append(Anim("hold-to-spin", tutorial.marker_hold_to_spin));
            s.Append(Anim("release", tutorial.marker_release_tap));
        }
        s.AppendLine();
        var score = UnityEngine.Object.FindObjectOfType<UIIngameScore>();
        var data = GameplayUserData.InstanceData;
        // The coin count is formatted with ToCustomString, while stamina is printed with no
        // decimals.
        s.AppendFormat(CultureInfo.InvariantCulture, "  score={0} best={1} coins={2} stamina={3:F0}/{4:F0}",
            score.text_score.text, score.text_highscore.text, data.coins.ToCustomString(), state.stamina, state.max_stamina);
        var flip = UnityEngine.Object.FindObjectOfType<UIIngameFlip>();
        s.Append(Text("flip", flip.text_flip) + Text("flip-reward", flip.text_flip_reward));
        s.Append(Text("perfect", UnityEngine.Object.FindObjectOfType<UIIngameLanding>().text_perfect_reward));
        var reward = UnityEngine.Object.FindObjectOfType<UIIngameGameoverDoubleReward>();
        s.Append(Text("reward", reward.text_distance_reward));
        var offline = UnityEngine.Object.FindObjectOfType<UIOfflineEarning>();
        if (offline.IsShowing) s.Append(Text("offline", offline.text_reward_amount) + Text("offline-ads", offline.text_ads_reward_amount));
        s.AppendLine();
        var lighting = UnityEngine.Object.FindObjectOfType<GameplayLighting>();
        // The last line reports sun intensity, the time left that UIDebug holds, the quality level
        // and the number of scheduled notifications.
        s.AppendFormat(CultureInfo.InvariantCulture, "  sun={0:F2} time_left={1:F1} quality={2} notifications={3}",
            lighting.dir_lighting.intensity, UIDebug.find.time_left, QualitySettings.GetQualityLevel(), LocalNotification.scheduled.Count);
        s.Append(Text("debug", UIDebug.find.text_debug));
        return s.ToString();
    }
}
