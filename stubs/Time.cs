// A stand-in for the Unity engine, written for this project; not Unity's code.
// Time, yield instructions and the coroutine scheduler.

using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps game time as doubles that only Host advances, through BeginFrame. CoroutineRunner
    /// below resumes coroutines against that clock.
    /// </summary>
    public static class Time
    {
        internal static double s_Time;
        internal static double s_UnscaledTime;
        internal static double s_TimeSinceLevelLoad;
        private static float s_DeltaTime;
        private static float s_UnscaledDeltaTime;
        private static float s_TimeScale = 1f;

        public static float time => (float)s_Time;

        public static float unscaledTime => (float)s_UnscaledTime;

        public static float timeSinceLevelLoad => (float)s_TimeSinceLevelLoad;

        public static float deltaTime => s_DeltaTime;

        public static float unscaledDeltaTime => s_UnscaledDeltaTime;

        public static float timeScale
        {
            get => s_TimeScale;
            set
            {
                // Only negative and NaN values are refused here, unlike Unity, which also refuses
                // a scale above 100.
                if (value < 0f || float.IsNaN(value))
                {
                    Debug.LogError("Time.timeScale is out of range. The value must be zero or positive.");
                    return;
                }
                s_TimeScale = value;
            }
        }

        /// <summary>
        /// The frame's dt is used as given, unlike Unity, which caps deltaTime at
        /// Time.maximumDeltaTime.
        /// </summary>
        internal static void BeginFrame(float dt)
        {
            s_UnscaledDeltaTime = dt;
            s_DeltaTime = dt * s_TimeScale;
            s_Time += s_DeltaTime;
            s_UnscaledTime += dt;
            s_TimeSinceLevelLoad += s_DeltaTime;
        }

        internal static void ResetLevelTime()
        {
            s_TimeSinceLevelLoad = 0.0;
        }

        internal static void ResetState()
        {
            s_Time = 0.0;
            s_UnscaledTime = 0.0;
            s_TimeSinceLevelLoad = 0.0;
            s_DeltaTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_TimeScale = 1f;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        /// <summary>
        /// Progress here is only 0 or 1. In Unity, loads report partial progress, which stops at
        /// 0.9 while activation is held.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal bool m_Done;
        internal int m_LastStepFrame;
        internal object m_Wait;
        internal double m_ResumeAt;
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();

        internal Coroutine()
        {
        }

        internal void Stop()
        {
            m_Done = true;
        }
    }

    // Runs coroutines: at once up to their first yield, then once a frame (after Update) when what
    // they wait for is over. A coroutine waiting on another resumes as soon as that one ends.
    internal static class CoroutineRunner
    {
        private static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine
            {
                m_Owner = owner,
                m_Routine = routine,
                m_LastStepFrame = Host.Frame,
            };
            s_All.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_All)
            {
                if (ReferenceEquals(co.m_Owner, owner))
                {
                    co.m_Done = true;
                }
            }
        }

        internal static void Reset()
        {
            s_All.Clear();
        }

        private static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                bool more;
                try
                {
                    more = co.m_Routine.MoveNext();
                }
                catch
                {
                    // The exception is rethrown to whoever advanced the coroutine. From Tick, this
                    // ends the pass over the rest of that frame's coroutines and skips the
                    // cleanup, unlike Unity, which logs the exception and keeps running the other
                    // coroutines.
                    co.m_Done = true;
                    throw;
                }
                if (co.m_Done)
                {
                    return;
                }
                if (!more)
                {
                    Finish(co);
                    return;
                }
                object current = co.m_Routine.Current;
                co.m_Wait = current;
                switch (current)
                {
                    case null:
                        return;
                    case WaitForSeconds wait:
                        co.m_ResumeAt = Time.s_Time + wait.m_Seconds;
                        return;
                    case Coroutine child:
                        if (child.m_Done)
                        {
                            continue;
                        }
                        child.m_Waiters.Add(co);
                        return;
                    case CustomYieldInstruction custom:
                        if (!custom.keepWaiting)
                        {
                            continue;
                        }
                        return;
                    case AsyncOperation _:
                        return;
                    case IEnumerator nested:
                        Coroutine nestedCo = co.m_Owner.StartCoroutine(nested);
                        if (nestedCo == null || nestedCo.m_Done)
                        {
                            continue;
                        }
                        co.m_Wait = nestedCo;
                        nestedCo.m_Waiters.Add(co);
                        return;
                    default:
                        return;
                }
            }
        }

        private static void Finish(Coroutine co)
        {
            co.m_Done = true;
            foreach (Coroutine waiter in co.m_Waiters.ToArray())
            {
                if (!waiter.m_Done && ReferenceEquals(waiter.m_Wait, co) && !waiter.m_Owner.m_Destroyed)
                {
                    waiter.m_LastStepFrame = Host.Frame;
                    Advance(waiter);
                }
            }
            co.m_Waiters.Clear();
        }

        private static bool IsReady(Coroutine co)
        {
            switch (co.m_Wait)
            {
                case null:
                    return true;
                case WaitForSeconds _:
                    return Time.s_Time + 1e-5 >= co.m_ResumeAt;
                case Coroutine child:
                    return child.m_Done;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return true;
            }
        }

        internal static void Tick()
        {
            int frame = Host.Frame;
            foreach (Coroutine co in s_All.ToArray())
            {
                if (co.m_Done || co.m_LastStepFrame == frame)
                {
                    continue;
                }
                if (co.m_Owner.m_Destroyed)
                {
                    co.m_Done = true;
                    continue;
                }
                if (!IsReady(co))
                {
                    continue;
                }
                co.m_LastStepFrame = frame;
                Advance(co);
            }
            s_All.RemoveAll(c => c.m_Done);
        }
    }
}
