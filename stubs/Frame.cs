// Stand-in for Unity's player loop (Time, Debug, Input, WaitForSeconds) and the game's
// CoroutineManager, not the engine: Frame.Run plays one frame as Unity would order it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Time.time here starts at 0 and moves on only in Frame.Run, by deltaTime each frame.
        /// </summary>
        public static float time;
        /// <summary>
        /// A fixed step that the host may overwrite, where Unity measures each frame and lets no
        /// code set deltaTime.
        /// </summary>
        public static float deltaTime = 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Input
    {
        /// <summary>
        /// Always zero here, where Unity gives the mouse's pixel position.
        /// </summary>
        public static Vector3 mousePosition => Vector3.zero;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Frame
    {
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new();

        // One frame: the clock moves on, teammates' packets arrive, then FixedUpdate and Update run
        // on active, enabled behaviours, then the coroutines resume.
        public static void Run(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                Time.time += Time.deltaTime;
                DebugDraw3D.cones.Clear();
                GTFO.API.NetworkAPI.Deliver();
                var coroutines = CoroutineManager.running.ToList();
                // FixedUpdate runs exactly once per frame, where Unity may run it zero or several
                // times at its fixed step, and no LateUpdate is called.
                foreach (var step in new[] { "FixedUpdate", "Update" })
                    foreach (var behaviour in GameObject.InScene().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>()).ToList())
                        if (behaviour.enabled && !behaviour.destroyed)
                            Call(behaviour, step);
                CoroutineManager.Resume(coroutines);
            }
        }

        internal static void Call(Component component, string name)
        {
            var type = component.GetType();
            if (!methods.TryGetValue((type, name), out var method))
            {
                for (var t = type; method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                methods[(type, name)] = method;
            }
            method?.Invoke(component, null);
        }
    }
}

public static class CoroutineManager
{
    internal class Routine
    {
        internal IEnumerator body;
        internal float resumeAt;
    }

    internal static readonly List<Routine> running = new();

    // Runs the coroutine to its first yield at once, as Unity does.
    public static void StartCoroutine(IEnumerator routine)
    {
        var r = new Routine { body = routine };
        if (Advance(r)) running.Add(r);
    }

    internal static void Resume(List<Routine> routines)
    {
        foreach (var r in routines)
            if (Time.time >= r.resumeAt && !Advance(r))
                running.Remove(r);
    }

    private static bool Advance(Routine r)
    {
        if (!r.body.MoveNext()) return false;
        // Only WaitForSeconds delays a coroutine here; any other yielded value, a nested
        // IEnumerator included, resumes it next frame, where Unity would run a yielded IEnumerator
        // to its end first.
        if (r.body.Current is WaitForSeconds wait) r.resumeAt = Time.time + wait.seconds;
        return true;
    }
}
