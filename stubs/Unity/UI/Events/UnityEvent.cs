// Stand-in for the Unity engine: UnityAction and UnityEvent (listeners added in code, called in order).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Listeners are runtime state: they are not serialized, so a clone made by Instantiate starts
    /// with none (the list is created on first use, as a clone is built without constructors).
    /// </summary>
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized]
        private List<UnityAction> _listeners;

        public void AddListener(UnityAction call)
        {
            if (_listeners == null)
            {
                _listeners = new List<UnityAction>();
            }
            _listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            _listeners?.Remove(call);
        }

        public void RemoveAllListeners()
        {
            _listeners?.Clear();
        }

        public void Invoke()
        {
            if (_listeners == null)
            {
                return;
            }
            // A copy, so listeners may add or remove listeners while being called.
            foreach (var listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized]
        private List<UnityAction<T0>> _listeners;

        public void AddListener(UnityAction<T0> call)
        {
            if (_listeners == null)
            {
                _listeners = new List<UnityAction<T0>>();
            }
            _listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            _listeners?.Remove(call);
        }

        public void RemoveAllListeners()
        {
            _listeners?.Clear();
        }

        public void Invoke(T0 arg0)
        {
            if (_listeners == null)
            {
                return;
            }
            foreach (var listener in _listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}
