// Stand-in for the Unity engine: UnityEngine.Object (names, null checks for destroyed objects, Destroy, Instantiate).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private string _name = "";
        internal bool _destroyed;
        internal bool _destroyPending;

        public string name
        {
            // The name of a destroyed object is still returned, where Unity throws a
            // MissingReferenceException.
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => _name;

        internal virtual void SetName(string value) => _name = value ?? "";

        public static implicit operator bool(Object obj) => !(obj is null) && !obj._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (a is null && b is null)
            {
                return true;
            }
            if (b is null)
            {
                return a._destroyed;
            }
            if (a is null)
            {
                return b._destroyed;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other)
        {
            if (other is null)
            {
                return _destroyed;
            }
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// This stub uses the short type name, as "Player (Transform)", where Unity prints the full
        /// type name, as "Player (UnityEngine.Transform)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        /// <summary>Destroys a GameObject (with its children) or a component at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj._destroyed)
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
                return;
            }
            EngineLoop.QueueDestroy(obj);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, true, position, rotation);
        }

        /// <summary>
        /// Every not-destroyed component of type T (or assignable to it) whose GameObject is active in
        /// the hierarchy, in creation order. Callers check enabled themselves where it matters.
        /// </summary>
        internal static List<T> LiveComponents<T>() where T : Component
        {
            var list = new List<T>();
            foreach (var component in EngineLoop.AllComponents)
            {
                if (component is T typed && !component._destroyed && component.gameObject.activeInHierarchy)
                {
                    list.Add(typed);
                }
            }
            return list;
        }
    }
}
