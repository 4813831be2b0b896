// A stand-in for the Unity engine, written for this project; not Unity's code.
// Host is stand-in only: it does the engine's part (scenes, frames, messages, destruction), driven
// by the example and the tests.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_DeferredAwake = new List<MonoBehaviour>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<KeyValuePair<Object, double>> s_TimedDestroy = new List<KeyValuePair<Object, double>>();
        private static bool s_Building;
        private static SceneData s_BuildingScene;
        private static bool s_InFrame;
        private static int s_Frame;
        private static int s_NextId;

        // The code that builds each scene, by scene name (standing in for the scene files).
        // A scene without a builder loads empty.
        public static Dictionary<string, Action> Scenes { get; } = new Dictionary<string, Action>();

        // Set by Application.Quit().
        public static bool IsQuitting { get; internal set; }

        internal static int Frame => s_Frame;

        // One frame: scene loads/unloads, input edges, Start, Update, coroutines, LateUpdate,
        // trigger overlaps, then the destructions requested during the frame.
        public static void Step(float dt = 1f / 60f)
        {
            if (s_InFrame)
            {
                throw new InvalidOperationException("Host.Step was called from inside a frame.");
            }
            s_InFrame = true;
            try
            {
                s_Frame++;
                Time.BeginFrame(dt);
                SceneManager.ApplyPending();
                InputSystem.InputState.BeginFrame();
                RunStart();
                // Only Update and LateUpdate run here, with no FixedUpdate phase, and trigger
                // overlaps are checked after LateUpdate; Unity instead steps physics and sends
                // trigger messages in its fixed-update loop, before Update.
                RunUpdate(false);
                CoroutineRunner.Tick();
                RunUpdate(true);
                Physics.UpdateTriggers();
                ProcessDestroys();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        // Runs frames of dt until `seconds` of unscaled time have passed.
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            if (dt <= 0f)
            {
                throw new ArgumentOutOfRangeException(nameof(dt));
            }
            double elapsed = 0.0;
            while (elapsed < seconds - 1e-6)
            {
                Step(dt);
                elapsed += dt;
            }
        }

        // Destroys everything (without sending messages) and clears the scene builders, the loaded
        // scenes, time, input, cursor, audio listener volume, quitting flag and achievements.
        public static void Reset()
        {
            foreach (GameObject go in s_Objects)
            {
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                }
                go.m_Destroyed = true;
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_DeferredAwake.Clear();
            s_PendingDestroy.Clear();
            s_TimedDestroy.Clear();
            s_Building = false;
            s_BuildingScene = null;
            s_InFrame = false;
            s_Frame = 0;
            Scenes.Clear();
            IsQuitting = false;
            CoroutineRunner.Reset();
            SceneManager.ResetState();
            Physics.ResetState();
            Time.ResetState();
            InputSystem.InputState.Reset();
            Cursor.ResetState();
            AudioListener.volume = 1f;
            RenderSettings.ResetState();
            Gizmos.ResetState();
            Random.InitState(0);
            Steamworks.SteamUserStats.Reset();
        }

        internal static int NextId()
        {
            return ++s_NextId;
        }

        internal static int RegisterGameObject(GameObject go)
        {
            s_Objects.Add(go);
            go.m_Scene = s_Building ? s_BuildingScene : SceneManager.ActiveSceneData();
            return NextId();
        }

        internal static List<GameObject> AllObjects()
        {
            return s_Objects;
        }

        internal static void MoveToScene(GameObject go, SceneData scene)
        {
            go.m_Scene = scene;
            foreach (Transform child in go.m_Transform.m_Children)
            {
                MoveToScene(child.m_GameObject, scene);
            }
        }

        // ---- scene building ----

        internal static void BuildScene(SceneData scene)
        {
            s_BuildingScene = scene;
            s_Building = true;
            s_DeferredAwake.Clear();
            try
            {
                if (Scenes.TryGetValue(scene.name, out Action builder) && builder != null)
                {
                    builder();
                }
            }
            catch
            {
                s_DeferredAwake.Clear();
                s_BuildingScene = null;
                throw;
            }
            finally
            {
                s_Building = false;
            }
            try
            {
                MonoBehaviour[] deferred = s_DeferredAwake.ToArray();
                s_DeferredAwake.Clear();
                foreach (MonoBehaviour mb in deferred)
                {
                    if (!mb.m_Destroyed && !mb.m_Awoken && mb.m_GameObject.activeInHierarchy)
                    {
                        CallAwake(mb);
                    }
                }
            }
            finally
            {
                s_BuildingScene = null;
            }
        }

        internal static void DestroySceneObjects(SceneData scene)
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (!go.m_Destroyed && ReferenceEquals(go.m_Scene, scene) && ReferenceEquals(go.m_Transform.m_Parent, null))
                {
                    DestroyGameObject(go);
                }
            }
            Cleanup();
        }

        // ---- components, activation, enabling ----

        internal static void OnComponentAdded(Component component)
        {
            if (component is Collider collider)
            {
                Physics.Register(collider);
            }
            if (component is MonoBehaviour mb)
            {
                s_Behaviours.Add(mb);
                if (s_Building)
                {
                    s_DeferredAwake.Add(mb);
                }
                else if (mb.m_GameObject.activeInHierarchy)
                {
                    CallAwake(mb);
                }
            }
        }

        private static void CallAwake(MonoBehaviour mb)
        {
            if (mb.m_Awoken)
            {
                return;
            }
            mb.m_Awoken = true;
            Messages.Send(mb, Messages.Get(mb).Awake);
            if (!mb.m_Destroyed && mb.enabled && mb.m_GameObject.activeInHierarchy)
            {
                Messages.Send(mb, Messages.Get(mb).OnEnable);
            }
        }

        internal static void OnActiveInHierarchyChanged(GameObject go, bool active)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed)
                {
                    continue;
                }
                if (active)
                {
                    if (!go.activeInHierarchy)
                    {
                        break;
                    }
                    if (!mb.m_Awoken)
                    {
                        if (s_Building)
                        {
                            if (!s_DeferredAwake.Contains(mb))
                            {
                                s_DeferredAwake.Add(mb);
                            }
                        }
                        else
                        {
                            CallAwake(mb);
                        }
                    }
                    else if (mb.enabled)
                    {
                        Messages.Send(mb, Messages.Get(mb).OnEnable);
                    }
                }
                else
                {
                    if (mb.m_Awoken && mb.enabled)
                    {
                        Messages.Send(mb, Messages.Get(mb).OnDisable);
                    }
                    CoroutineRunner.StopAll(mb);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.activeSelf)
                {
                    OnActiveInHierarchyChanged(child.m_GameObject, active);
                }
            }
        }

        internal static void OnBehaviourEnabledChanged(MonoBehaviour mb, bool enabled)
        {
            if (!mb.m_Awoken || !mb.m_GameObject.activeInHierarchy)
            {
                return;
            }
            Messages.Send(mb, enabled ? Messages.Get(mb).OnEnable : Messages.Get(mb).OnDisable);
        }

        // Behaviours that are enabled, on an active object and awoken receive messages.
        internal static bool IsLive(MonoBehaviour mb)
        {
            return !mb.m_Destroyed && mb.m_Awoken && mb.enabled && mb.m_GameObject.activeInHierarchy;
        }

        // ---- frame phases ----

        private static void RunStart()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Started || !IsLive(mb))
                {
                    continue;
                }
                mb.m_Started = true;
                object result = Messages.Send(mb, Messages.Get(mb).Start);
                if (result is IEnumerator routine && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
                {
                    mb.StartCoroutine(routine);
                }
            }
        }

        private static void RunUpdate(bool late)
        {
            // Behaviours are visited in the order they were added, so Update order is fixed here;
            // Unity gives no such guarantee unless a script execution order is set.
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Started || !IsLive(mb))
                {
                    continue;
                }
                Messages.TypeMessages m = Messages.Get(mb);
                Messages.Send(mb, late ? m.LateUpdate : m.Update);
            }
        }

        // Sends a message with one argument to the live behaviours of a GameObject.
        internal static void SendToObject(GameObject go, Func<Messages.TypeMessages, MethodInfo> pick, object arg)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && IsLive(mb))
                {
                    Messages.Send(mb, pick(Messages.Get(mb)), arg);
                }
            }
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f)
            {
                s_TimedDestroy.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + t));
            }
            else if (!s_PendingDestroy.Contains(obj))
            {
                s_PendingDestroy.Add(obj);
            }
        }

        private static void ProcessDestroys()
        {
            for (int i = s_TimedDestroy.Count - 1; i >= 0; i--)
            {
                if (Time.s_Time + 1e-6 >= s_TimedDestroy[i].Value)
                {
                    ScheduleDestroy(s_TimedDestroy[i].Key, 0f);
                    s_TimedDestroy.RemoveAt(i);
                }
            }
            while (s_PendingDestroy.Count > 0)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    if (obj is GameObject go)
                    {
                        DestroyGameObject(go);
                    }
                    else if (obj is Component c)
                    {
                        DestroyComponent(c);
                    }
                }
            }
            Cleanup();
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            Component[] components = go.m_Components.ToArray();
            if (go.activeInHierarchy)
            {
                foreach (Component c in components)
                {
                    if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken && mb.enabled)
                    {
                        Messages.Send(mb, Messages.Get(mb).OnDisable);
                    }
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                DestroyGameObject(child.m_GameObject);
            }
            foreach (Component c in components)
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken)
                {
                    Messages.Send(mb, Messages.Get(mb).OnDestroy);
                }
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                c.m_Destroyed = true;
                if (c is MonoBehaviour mb)
                {
                    CoroutineRunner.StopAll(mb);
                }
            }
            go.m_Destroyed = true;
            Transform parent = go.m_Transform.m_Parent;
            if (!ReferenceEquals(parent, null))
            {
                parent.m_Children.Remove(go.m_Transform);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed)
            {
                return;
            }
            if (c is MonoBehaviour mb)
            {
                if (mb.m_Awoken && mb.enabled && mb.m_GameObject.activeInHierarchy)
                {
                    Messages.Send(mb, Messages.Get(mb).OnDisable);
                }
                if (mb.m_Awoken && !mb.m_Destroyed)
                {
                    Messages.Send(mb, Messages.Get(mb).OnDestroy);
                }
                CoroutineRunner.StopAll(mb);
            }
            c.m_Destroyed = true;
            c.m_GameObject.m_Components.Remove(c);
        }

        private static void Cleanup()
        {
            s_Objects.RemoveAll(go => go.m_Destroyed);
            s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
            Physics.Cleanup();
        }
    }

    // Finds Unity's messages by name on the most-derived type that declares them (any visibility)
    // and calls them. Exceptions thrown by a message propagate to the caller of Host.Step.
    internal static class Messages
    {
        /// <summary>
        /// Only these nine messages are ever sent here. Others that Unity sends, such as
        /// FixedUpdate, OnTriggerStay, OnCollisionEnter or OnApplicationQuit, are never called,
        /// even when a behaviour declares them.
        /// </summary>
        internal sealed class TypeMessages
        {
            public MethodInfo Awake;
            public MethodInfo Start;
            public MethodInfo Update;
            public MethodInfo LateUpdate;
            public MethodInfo OnEnable;
            public MethodInfo OnDisable;
            public MethodInfo OnDestroy;
            public MethodInfo OnTriggerEnter;
            public MethodInfo OnTriggerExit;
        }

        private static readonly Dictionary<Type, TypeMessages> s_Cache = new Dictionary<Type, TypeMessages>();

        internal static TypeMessages Get(MonoBehaviour mb)
        {
            Type type = mb.GetType();
            if (!s_Cache.TryGetValue(type, out TypeMessages messages))
            {
                messages = new TypeMessages
                {
                    Awake = Find(type, "Awake", false),
                    Start = Find(type, "Start", false),
                    Update = Find(type, "Update", false),
                    LateUpdate = Find(type, "LateUpdate", false),
                    OnEnable = Find(type, "OnEnable", false),
                    OnDisable = Find(type, "OnDisable", false),
                    OnDestroy = Find(type, "OnDestroy", false),
                    OnTriggerEnter = Find(type, "OnTriggerEnter", true),
                    OnTriggerExit = Find(type, "OnTriggerExit", true),
                };
                s_Cache[type] = messages;
            }
            return messages;
        }

        private static MethodInfo Find(Type type, string name, bool takesCollider)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo withoutArgument = null;
                foreach (MethodInfo method in t.GetMethods(flags))
                {
                    if (method.Name != name || method.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] parameters = method.GetParameters();
                    if (takesCollider && parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(typeof(Collider)))
                    {
                        return method;
                    }
                    if (parameters.Length == 0)
                    {
                        withoutArgument = method;
                    }
                }
                if (withoutArgument != null)
                {
                    return withoutArgument;
                }
            }
            return null;
        }

        internal static object Send(MonoBehaviour mb, MethodInfo method, object argument = null)
        {
            if (method == null)
            {
                return null;
            }
            object[] args = argument != null && method.GetParameters().Length == 1 ? new[] { argument } : null;
            // An exception from the message ends the whole frame at this point. Unity instead logs
            // it and goes on with the remaining behaviours and phases.
            return method.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }
}
