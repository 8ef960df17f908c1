using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the example's game in a save folder of its own and drives it through the host's loop.
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Tests share static state: Host, the user data singletons, Console.Out and the data path
    /// variable. That is why the assembly turns off parallel runs.
    /// </summary>
    protected readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected GameTest()
    {
        // Each test gets a new, empty temporary folder before Program.Start, so no save file from
        // an earlier test is read.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("flip").FullName);
        // Printed lines are captured so tests can assert on them, such as the IAP, ad, analytics
        // and vibration messages.
        Console.SetOut(output);
        // Set before Program.Start so the terms screen lets loading go on. A test can still undo
        // this before its first Wait, as the terms test does.
        UserData.Instance.tosAccepted = true;
        UserData.Instance.isVersionPremium = false;
        Program.Start();
    }

    public void Dispose()
    {
        // Puts the real console back so the next test's capture starts clean.
        Console.SetOut(console);
    }

    protected static void Wait(float seconds) { Host.Run(seconds); }

    protected static void Do(params string[] commands)
    {
        foreach (var c in commands) Program.Execute(c);
    }

    protected static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

    protected static GameplayUserData.Data Data { get { return GameplayUserData.InstanceData; } }

    // Loads up to the main menu, with the tutorial already done unless asked for. GameplayMain
    // seeds Random from the clock; seeding again before the level's platforms are picked, half a
    // second after Main starts, makes the run repeatable. The level's platforms can be changed
    // before then.
    protected static void ToMenu(bool tutorial = false, int seed = 1, Action<GameplayPlatform[]> level = null)
    {
        UITutorial.TutorialCompleted = !tutorial;
        // Up to 6 seconds for loading to reach Main. The level's platforms exist once GameplayMain
        // can be found.
        Until(() => Find<GameplayMain>() != null, 6);
        if (level != null) level(Find<GameplayLevelDetail>().GetComponentsInChildren<GameplayPlatform>(true));
        UnityEngine.Random.InitState(seed);
        // The 5 seconds cover the half-second point where platforms are picked, and the menu
        // showing.
        Wait(5);
    }

    protected static void Restart()
    {
        Program.Start();
    }

    protected static GameplayMCState State { get { return Find<GameplayMCState>(); } }

    // Runs frame by frame until the condition holds, at most the given simulated seconds.
    protected static bool Until(Func<bool> condition, float seconds)
    {
        // The condition is checked before every frame, then once more after the limit. At 60
        // frames a second, 1 second gives about 60 checks.
        for (float t = 0f; t < seconds; t += 1f / Host.FrameRate)
        {
            if (condition()) return true;
            Host.Run(1f / Host.FrameRate);
        }
        return condition();
    }

    // Plays as a player would: holds to run, and in the air lets go once the runner has spun
    // the given flips, holding again after landing; until the condition holds.
    protected static bool Play(int flips, Func<bool> condition, float seconds = 60f)
    {
        var state = State;
        bool holding = false;
        return Until(() =>
        {
            if (condition()) return true;
            bool hold = !state.IsFlying || state.flip_combo < flips;
            // Only a change is sent, so one hold is followed by one release and not repeated every
            // frame.
            if (hold != holding) Do(hold ? "hold" : "release");
            holding = hold;
            return false;
        }, seconds);
    }
}
