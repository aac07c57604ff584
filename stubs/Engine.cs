// Stand-in for the Unity engine (namespace UnityEngine): only what the plug-in calls, plus the
// frame step, clock and key state that the host drives. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        static readonly List<(IEnumerator routine, float until)> running = new();

        /// <summary>How many coroutines wait to be resumed.</summary>
        public static int Running => running.Count;

        /// <summary>Runs the routine at once up to its first yield, as the engine does.</summary>
        public void StartCoroutine(IEnumerator routine) => Resume(routine);

        /// <summary>One frame: advances the clock by 1/60 s and resumes each coroutine that is due.</summary>
        public static void Step()
        {
            Time.time += 1f / 60;
            var due = running.Where(c => c.until <= Time.time).ToList();
            running.RemoveAll(due.Contains);
            foreach (var c in due)
                Resume(c.routine);
        }

        static void Resume(IEnumerator routine)
        {
            try
            {
                if (routine.MoveNext())
                    running.Add((routine, routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0));
            }
            catch (Exception ex) { Debug.LogException(ex); }
        }
    }

    public class WaitForSeconds
    {
        public readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public enum KeyCode { Space, Tab }

    public static class Input
    {
        /// <summary>Keys pressed this frame and keys held during it; the host sets both each frame.</summary>
        public static readonly HashSet<KeyCode> pressed = new(), held = new();
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception exception) => Console.WriteLine(exception);
    }

    public static class Application
    {
        /// <summary>Set by Quit; the host stops after the frame that set it.</summary>
        public static bool quitRequested { get; private set; }
        public static void Quit() => quitRequested = true;
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Max(0, Math.Min(1, t));
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }
}
