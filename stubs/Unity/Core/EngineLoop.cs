// Stand-in for the Unity engine: the player loop (lifecycle calls, coroutines, end-of-frame destroys and scene loads).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs frames at a fixed 60 frames a second: Start, FixedUpdate steps, Update, coroutines, LateUpdate,
    /// then the frame's pending destroys and scene load. Lifecycle methods are found by name on every
    /// component type, public or not.
    /// </summary>
    public static class EngineLoop
    {
        /// <summary>
        /// This loop calls only these eight messages; Unity's player loop also sends others, such
        /// as OnApplicationQuit and OnGUI.
        /// </summary>
        internal enum Hook
        {
            Awake,
            OnEnable,
            Start,
            FixedUpdate,
            Update,
            LateUpdate,
            OnDisable,
            OnDestroy
        }

        private static readonly string[] _hookNames = Enum.GetNames(typeof(Hook));
        private static readonly Dictionary<Type, MethodInfo[]> _hookMethods = new Dictionary<Type, MethodInfo[]>();
        private static readonly List<GameObject> _gameObjects = new List<GameObject>();
        private static readonly List<Component> _components = new List<Component>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Object> _pendingDestroy = new List<Object>();
        private static readonly List<Exception> _exceptions = new List<Exception>();
        private static bool _inFrame;
        private static List<MethodInfo> _resetMethods;

        /// <summary>Exceptions thrown by lifecycle methods and coroutines (each is also printed to standard error).</summary>
        public static IReadOnlyList<Exception> Exceptions => _exceptions;

        internal static List<Component> AllComponents => _components;

        internal static List<GameObject> AllGameObjects => _gameObjects;

        internal static bool InFrame => _inFrame;

        /// <summary>Runs one frame of 1/60 s.</summary>
        public static void RunFrame()
        {
            if (_inFrame)
            {
                throw new InvalidOperationException("RunFrame called from inside a frame.");
            }
            _inFrame = true;
            try
            {
                Time.BeginFrame();
                RunStarts();
                while (Time.NextFixedStepDue())
                {
                    Time.BeginFixedStep();
                    try
                    {
                        RunHook(Hook.FixedUpdate);
                    }
                    finally
                    {
                        Time.EndFixedStep();
                    }
                }
                RunHook(Hook.Update);
                // This is the only pass in which coroutines resume, once per frame after Update;
                // Unity also resumes coroutines waiting on WaitForFixedUpdate after each fixed
                // step and those waiting on WaitForEndOfFrame at the end of the frame.
                RunCoroutines();
                RunHook(Hook.LateUpdate);
                ProcessDestroys();
                SceneManager.ProcessPendingLoad();
            }
            finally
            {
                _inFrame = false;
            }
        }

        /// <summary>
        /// Destroys every object (calling OnDisable/OnDestroy), then resets time and the stand-in's static
        /// state (including registered scenes), so a test can start fresh in the same process.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in _gameObjects.ToArray())
            {
                if (!go._destroyed && go.transform.parent is null)
                {
                    DestroyNow(go);
                }
            }
            ProcessDestroys();
            _gameObjects.Clear();
            _components.Clear();
            _coroutines.Clear();
            _pendingDestroy.Clear();
            _exceptions.Clear();
            _inFrame = false;
            foreach (var reset in GetResetMethods())
            {
                reset.Invoke(null, null);
            }
        }

        /// <summary>
        /// Every static parameterless method named ResetState in this assembly, by type name: each area of
        /// the stand-in clears its static state there (Time, Screen, scenes, recorded draws, ...).
        /// </summary>
        private static List<MethodInfo> GetResetMethods()
        {
            if (_resetMethods != null)
            {
                return _resetMethods;
            }
            var types = typeof(EngineLoop).Assembly.GetTypes();
            Array.Sort(types, (a, b) => string.CompareOrdinal(a.FullName, b.FullName));
            _resetMethods = new List<MethodInfo>();
            foreach (var type in types)
            {
                var method = type.GetMethod("ResetState", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                    null, Type.EmptyTypes, null);
                if (method != null && !type.ContainsGenericParameters)
                {
                    _resetMethods.Add(method);
                }
            }
            return _resetMethods;
        }

        internal static void RegisterGameObject(GameObject go)
        {
            _gameObjects.Add(go);
        }

        internal static void RegisterComponent(Component component)
        {
            _components.Add(component);
        }

        internal static void ReplaceComponent(Component old, Component successor)
        {
            _components[_components.IndexOf(old)] = successor;
        }

        internal static void AddCoroutine(Coroutine coroutine)
        {
            _coroutines.Add(coroutine);
        }

        internal static void ReportException(Exception exception)
        {
            if (exception is TargetInvocationException target && target.InnerException != null)
            {
                exception = target.InnerException;
            }
            _exceptions.Add(exception);
            Console.Error.WriteLine("Exception: " + exception);
        }

        /// <summary>Awake and OnEnable for a component just added to an object.</summary>
        internal static void ComponentAdded(Component component)
        {
            if (component.gameObject.activeInHierarchy)
            {
                Activate(component);
            }
        }

        /// <summary>Called when a GameObject's activeInHierarchy flipped (SetActive or a new parent).</summary>
        internal static void HierarchyActivationChanged(GameObject root, bool nowActive)
        {
            var objects = new List<GameObject>();
            CollectActiveSubtree(root, objects);
            foreach (var go in objects)
            {
                foreach (var component in go.Components.ToArray())
                {
                    if (component._destroyed || go.activeInHierarchy != nowActive)
                    {
                        continue;
                    }
                    if (nowActive)
                    {
                        Activate(component);
                    }
                    else
                    {
                        CallOnDisable(component);
                        if (component is MonoBehaviour behaviour)
                        {
                            behaviour.StopAllRunning();
                        }
                    }
                }
            }
        }

        private static void CollectActiveSubtree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.Children)
            {
                if (child.gameObject.activeSelf)
                {
                    CollectActiveSubtree(child.gameObject, into);
                }
            }
        }

        private static void Activate(Component component)
        {
            if (!component._awoken)
            {
                component._awoken = true;
                Call(component, Hook.Awake);
            }
            if (component.LoopEnabled && !component._destroyed && component.gameObject.activeInHierarchy)
            {
                CallOnEnable(component);
            }
        }

        internal static void CallOnEnable(Component component)
        {
            if (!component._onEnableCalled)
            {
                component._onEnableCalled = true;
                Call(component, Hook.OnEnable);
            }
        }

        internal static void CallOnDisable(Component component)
        {
            if (component._onEnableCalled)
            {
                component._onEnableCalled = false;
                Call(component, Hook.OnDisable);
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!obj._destroyPending)
            {
                obj._destroyPending = true;
                _pendingDestroy.Add(obj);
            }
        }

        private static void ProcessDestroys()
        {
            while (_pendingDestroy.Count > 0)
            {
                var batch = _pendingDestroy.ToArray();
                _pendingDestroy.Clear();
                foreach (var obj in batch)
                {
                    DestroyNow(obj);
                }
            }
            _gameObjects.RemoveAll(go => go._destroyed);
            _components.RemoveAll(component => component._destroyed);
            _coroutines.RemoveAll(coroutine => coroutine.Done);
        }

        /// <summary>Destroys an object at once: OnDisable, then OnDestroy, for it and (a GameObject) its children.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed)
            {
                return;
            }
            if (obj is GameObject root)
            {
                var objects = new List<GameObject>();
                CollectSubtree(root, objects);
                foreach (var go in objects)
                {
                    foreach (var component in go.Components.ToArray())
                    {
                        CallOnDisable(component);
                        if (component is MonoBehaviour behaviour)
                        {
                            behaviour.StopAllRunning();
                        }
                    }
                }
                foreach (var go in objects)
                {
                    foreach (var component in go.Components.ToArray())
                    {
                        if (component._awoken && !component._destroyed)
                        {
                            Call(component, Hook.OnDestroy);
                        }
                    }
                }
                root.transform.DetachForDestroy();
                foreach (var go in objects)
                {
                    foreach (var component in go.Components)
                    {
                        component._destroyed = true;
                    }
                    go._destroyed = true;
                }
            }
            else if (obj is Component component)
            {
                CallOnDisable(component);
                if (component is MonoBehaviour behaviour)
                {
                    behaviour.StopAllRunning();
                }
                if (component._awoken)
                {
                    Call(component, Hook.OnDestroy);
                }
                component._destroyed = true;
                component.gameObject.DetachComponent(component);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        private static void CollectSubtree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.Children)
            {
                CollectSubtree(child.gameObject, into);
            }
        }

        private static void RunStarts()
        {
            foreach (var component in _components.ToArray())
            {
                if (!component._started && component._awoken && !component._destroyed && component.LoopEnabled
                    && component.gameObject.activeInHierarchy)
                {
                    component._started = true;
                    Call(component, Hook.Start);
                }
            }
        }

        private static void RunHook(Hook hook)
        {
            foreach (var component in _components.ToArray())
            {
                if (component._started && !component._destroyed && component.LoopEnabled
                    && component.gameObject.activeInHierarchy)
                {
                    Call(component, hook);
                }
            }
        }

        private static void RunCoroutines()
        {
            foreach (var coroutine in _coroutines.ToArray())
            {
                var owner = coroutine.Owner;
                if (!owner._destroyed && owner.gameObject.activeInHierarchy && coroutine.ReadyToResume())
                {
                    coroutine.Step();
                }
            }
            _coroutines.RemoveAll(coroutine => coroutine.Done);
        }

        private static void Call(Component component, Hook hook)
        {
            var hooks = component._hooks ??= CreateHooks(component);
            var action = hooks[(int)hook];
            if (action == null)
            {
                return;
            }
            try
            {
                action();
            }
            catch (Exception exception)
            {
                ReportException(exception);
            }
        }

        private static Action[] CreateHooks(Component component)
        {
            var methods = GetHookMethods(component.GetType());
            var hooks = new Action[methods.Length];
            for (int i = 0; i < methods.Length; i++)
            {
                var method = methods[i];
                if (method == null)
                {
                    continue;
                }
                if (method.ReturnType == typeof(void))
                {
                    hooks[i] = (Action)method.CreateDelegate(typeof(Action), component);
                }
                else
                {
                    // Any of the eight hooks with a non-void return is invoked here. If it returns
                    // an IEnumerator on a MonoBehaviour, that enumerator is started as a
                    // coroutine, so an IEnumerator Awake or Update also runs as one in this stub.
                    // Unity accepts a coroutine for Start but reports an error for Awake or Update
                    // declared that way.
                    hooks[i] = () =>
                    {
                        if (method.Invoke(component, null) is IEnumerator routine && component is MonoBehaviour behaviour)
                        {
                            behaviour.StartCoroutine(routine);
                        }
                    };
                }
            }
            return hooks;
        }

        private static MethodInfo[] GetHookMethods(Type type)
        {
            if (_hookMethods.TryGetValue(type, out var methods))
            {
                return methods;
            }
            methods = new MethodInfo[_hookNames.Length];
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                | BindingFlags.DeclaredOnly;
            for (int i = 0; i < _hookNames.Length; i++)
            {
                for (var t = type; t != null && t != typeof(Component); t = t.BaseType)
                {
                    var method = t.GetMethod(_hookNames[i], flags, null, Type.EmptyTypes, null);
                    if (method != null && !method.IsGenericMethodDefinition)
                    {
                        methods[i] = method;
                        break;
                    }
                }
            }
            _hookMethods[type] = methods;
            return methods;
        }
    }
}
