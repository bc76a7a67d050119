// Stand-in for the Unity engine's player loop: engine messages sent by name (Awake, OnEnable,
// Start, OnTriggerEnter ...), coroutines and the clock. Engine.Advance is the host's driver that
// lets time pass; nothing here is part of the engine's own API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace StandIn
{
    public static class Engine
    {
        /// <summary>Length of one frame on the stand-in clock, in seconds.</summary>
        public const float FrameTime = 0.02f;

        static readonly List<Coroutine> running = new List<Coroutine>();
        internal static double now;

        /// <summary>Lets the given time pass frame by frame, resuming coroutines as they fall due.</summary>
        public static void Advance(float seconds)
        {
            var end = now + seconds;
            while (now < end - 1e-9)
            {
                now = Math.Min(now + FrameTime, end);
                foreach (var coroutine in running.ToList())
                {
                    if (coroutine.wakeAt <= now + 1e-6) Step(coroutine);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        static void Step(Coroutine coroutine)
        {
            if (coroutine.stopped || coroutine.owner == null || !coroutine.owner.gameObject.activeInHierarchy || !coroutine.routine.MoveNext())
            {
                running.Remove(coroutine);
                return;
            }
            coroutine.wakeAt = coroutine.routine.Current is WaitForSeconds wait ? now + wait.seconds : now + FrameTime;
        }

        /// <summary>Awake (once) and OnEnable for every component of an object that became active.</summary>
        internal static void Wake(GameObject go)
        {
            foreach (var component in go.GetComponentsInChildren<Component>()) Wake(component);
        }

        internal static void Wake(Component component)
        {
            if (component.gameObject.asset) return;
            if (!component.awoken)
            {
                component.awoken = true;
                Message(component, "Awake");
            }
            if (component is Behaviour { enabled: true }) Message(component, "OnEnable");
        }

        /// <summary>OnDestroy for a component that is going away, then it compares equal to null.</summary>
        internal static void Drop(Component component)
        {
            if (component.destroyed) return;
            if (component.awoken) Message(component, "OnDestroy");
            component.destroyed = true;
            UnityEngine.Object.live.Remove(component);
        }

        /// <summary>Calls the most derived method of that name, public or not, as the engine does.</summary>
        public static void Message(Component target, string methodName, params object[] args)
        {
            for (var type = target.GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
                if (method == null) continue;
                try
                {
                    method.Invoke(target, args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                return;
            }
        }
    }
}

namespace UnityEngine
{
    public static class Time
    {
        public static float realtimeSinceStartup => (float)StandIn.Engine.now;
        public static float time => (float)StandIn.Engine.now;
    }

    public static class Random
    {
        static System.Random generator = new System.Random(0);

        public static void InitState(int seed) => generator = new System.Random(seed);

        /// <summary>A whole number from min up to, but not including, max.</summary>
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : generator.Next(minInclusive, maxExclusive);

        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>The engine's logger type; the plug-in only names it in a using alias.</summary>
    public class Logger
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute
    {
    }
}
