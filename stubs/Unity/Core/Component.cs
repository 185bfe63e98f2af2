// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;
        internal bool _awoken;
        internal bool _started;
        internal bool _onEnableCalled;
        internal Action[] _hooks;

        /// <summary>
        /// Neither gameObject nor transform checks _destroyed, so both still return values on a
        /// destroyed component, where Unity throws a MissingReferenceException.
        /// </summary>
        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject?.transform;

        internal override string GetName() => _gameObject is null ? "" : _gameObject.name;

        internal override void SetName(string value)
        {
            if (!(_gameObject is null))
            {
                _gameObject.name = value;
            }
        }

        /// <summary>Whether the player loop runs this component's Start/Update/OnEnable (Behaviour: enabled).</summary>
        internal virtual bool LoopEnabled => true;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField]
        private bool _enabled = true;

        internal override bool LoopEnabled => _enabled;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (!_destroyed && _awoken && _gameObject.activeInHierarchy)
                {
                    if (value)
                    {
                        EngineLoop.CallOnEnable(this);
                    }
                    else
                    {
                        EngineLoop.CallOnDisable(this);
                    }
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

        /// <summary>Runs the routine up to its first yield now, then resumes it each frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (_destroyed || !_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            _coroutines.Add(coroutine);
            EngineLoop.AddCoroutine(coroutine);
            coroutine.Step();
            return coroutine;
        }

        /// <summary>Stops the coroutine (also one another behaviour started, as World's score post handed to ScoreUI).</summary>
        public void StopCoroutine(Coroutine coroutine)
        {
            coroutine?.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var coroutine in _coroutines.ToArray())
            {
                if (coroutine.Routine == routine)
                {
                    coroutine.Stop();
                }
            }
        }

        internal void StopAllRunning()
        {
            foreach (var coroutine in _coroutines.ToArray())
            {
                coroutine.Stop();
            }
        }
    }
}
