// Stand-in for the Unity engine: Transform (hierarchy and local/world position, rotation, scale).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        [SerializeField]
        private Vector3 _localPosition;
        [SerializeField]
        private Quaternion _localRotation = Quaternion.identity;
        [SerializeField]
        private Vector3 _localScale = Vector3.one;

        private Transform _parent;
        private readonly List<Transform> _children = new List<Transform>();

        internal List<Transform> Children => _children;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public int childCount => _children.Count;

        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the list here, whereas
        /// Unity throws a UnityException ("Transform child out of bounds").
        /// </summary>
        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, _parent) || _destroyed)
            {
                return;
            }
            for (var p = parent; !(p is null); p = p._parent)
            {
                if (ReferenceEquals(p, this))
                {
                    Debug.LogError($"Cannot parent '{name}' under itself or one of its children.");
                    return;
                }
            }
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;

            _parent?._children.Remove(this);
            _parent = parent;
            _parent?._children.Add(this);

            if (worldPositionStays)
            {
                var parentScale = _parent is null ? Vector3.one : _parent.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y),
                    Divide(worldScale.z, parentScale.z));
                rotation = worldRotation;
                position = worldPosition;
            }
            bool isActive = gameObject.activeInHierarchy;
            if (isActive != wasActive)
            {
                EngineLoop.HierarchyActivationChanged(gameObject, isActive);
            }
        }

        /// <summary>Used when a RectTransform replaces this transform on its GameObject.</summary>
        internal void HandOver(Transform successor)
        {
            successor._localRotation = _localRotation;
            successor._localScale = _localScale;
            successor._parent = _parent;
            if (!(_parent is null))
            {
                _parent._children[_parent._children.IndexOf(this)] = successor;
            }
            foreach (var child in _children)
            {
                child._parent = successor;
                successor._children.Add(child);
            }
            _children.Clear();
            _parent = null;
            successor.localPosition = _localPosition;
        }

        /// <summary>Detaches from the parent without moving or activation callbacks (destruction).</summary>
        internal void DetachForDestroy()
        {
            _parent?._children.Remove(this);
            _parent = null;
        }

        internal virtual Vector3 GetLocalPosition() => _localPosition;

        internal virtual void SetLocalPosition(Vector3 value) => _localPosition = value;

        /// <summary>The stored local z (and x, y for a plain Transform).</summary>
        internal Vector3 StoredLocalPosition
        {
            get => _localPosition;
            set => _localPosition = value;
        }

        public Vector3 localPosition
        {
            get => GetLocalPosition();
            set => SetLocalPosition(value);
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set => _localRotation = value;
        }

        public Vector3 localScale
        {
            get => _localScale;
            set => _localScale = value;
        }

        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.LocalToWorld(localPosition);
            set => localPosition = _parent is null ? value : _parent.WorldToLocal(value);
        }

        public Quaternion rotation
        {
            get => _parent is null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        /// <summary>
        /// The scales are multiplied component by component, and rotations between levels are
        /// ignored, so under a rotated, non-uniformly scaled parent this can differ from Unity's
        /// value, which is taken from the full matrix.
        /// </summary>
        public Vector3 lossyScale => _parent is null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => _localRotation.eulerAngles;
            set => _localRotation = Quaternion.Euler(value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition, _localRotation, _localScale);
                return _parent is null ? local : _parent.localToWorldMatrix * local;
            }
        }

        /// <summary>Maps a point from this transform's local space to world space.</summary>
        internal Vector3 LocalToWorld(Vector3 point)
        {
            var inParent = localPosition + _localRotation * Vector3.Scale(_localScale, point);
            return _parent is null ? inParent : _parent.LocalToWorld(inParent);
        }

        /// <summary>Maps a world point into this transform's local space.</summary>
        internal Vector3 WorldToLocal(Vector3 point)
        {
            var inParent = _parent is null ? point : _parent.WorldToLocal(point);
            var unrotated = Quaternion.Inverse(_localRotation) * (inParent - localPosition);
            return new Vector3(Divide(unrotated.x, _localScale.x), Divide(unrotated.y, _localScale.y),
                Divide(unrotated.z, _localScale.z));
        }

        private static float Divide(float value, float by) => by == 0.0f ? 0.0f : value / by;
    }
}
