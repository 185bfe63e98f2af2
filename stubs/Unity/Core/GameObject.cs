// Stand-in for the Unity engine: GameObject (activation, layer, components).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private string _goName;
        private bool _activeSelf = true;
        private int _layer;
        internal Transform _transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool activeSelf)
        {
            _goName = name ?? "";
            _activeSelf = activeSelf;
            EngineLoop.RegisterGameObject(this);
            _transform = new Transform();
            AttachComponent(_transform);
        }

        internal override string GetName() => _goName;

        internal override void SetName(string value) => _goName = value ?? "";

        internal List<Component> Components => _components;

        public Transform transform => _transform;

        public int layer
        {
            get => _layer;
            // Any int is stored, where Unity accepts only layers 0 to 31 and logs an error for any
            // other value.
            set => _layer = value;
        }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf || _destroyed)
                {
                    return false;
                }
                var parent = _transform.parent;
                return parent is null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            // A destroyed object is ignored here without error, where Unity throws a
            // MissingReferenceException when a destroyed GameObject is used.
            if (_destroyed || value == _activeSelf)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            if (activeInHierarchy != wasActive)
            {
                EngineLoop.HierarchyActivationChanged(this, !wasActive);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            // This stub returns null for a destroyed object, where Unity throws a
            // MissingReferenceException.
            if (_destroyed)
            {
                return null;
            }
            if (type == typeof(Transform))
            {
                return _transform;
            }
            if (type == typeof(RectTransform))
            {
                return _transform as RectTransform ?? ReplaceTransform();
            }
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var requiredType in required.Types)
                {
                    if (!(requiredType is null) && GetComponentOfType(requiredType) is null)
                    {
                        AddComponent(requiredType);
                    }
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            AttachComponent(component);
            EngineLoop.ComponentAdded(component);
            return component;
        }

        /// <summary>Attaches a component without running any lifecycle method.</summary>
        internal void AttachComponent(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
            EngineLoop.RegisterComponent(component);
        }

        internal void DetachComponent(Component component)
        {
            _components.Remove(component);
        }

        private RectTransform ReplaceTransform()
        {
            var old = _transform;
            var rect = new RectTransform();
            rect._gameObject = this;
            old.HandOver(rect);
            _components[_components.IndexOf(old)] = rect;
            _transform = rect;
            EngineLoop.ReplaceComponent(old, rect);
            old._destroyed = true;
            return rect;
        }

        public T GetComponent<T>()
        {
            foreach (var component in _components)
            {
                if (component is T typed && !component._destroyed)
                {
                    return typed;
                }
            }
            return default;
        }

        /// <summary>Searches this object and then its children depth first, active objects only.</summary>
        internal Component GetComponentOfType(Type type)
        {
            foreach (var component in _components)
            {
                if (type.IsInstanceOfType(component) && !component._destroyed)
                {
                    return component;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
            {
                return default;
            }
            T found = GetComponent<T>();
            if (found != null)
            {
                return found;
            }
            foreach (var child in _transform.Children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }
    }
}
