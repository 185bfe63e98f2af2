// Stand-in for the Unity engine: RectTransform (anchors, pivot and size inside the parent's rectangle).
namespace UnityEngine
{
    /// <summary>
    /// Derives a UI rectangle from its anchors, pivot and sizeDelta together with the parent
    /// RectTransform's own rectangle, reached through RectSize and RectMin up the hierarchy; a
    /// parent that is not a RectTransform counts as zero size at the origin. The local position is
    /// the anchor reference point plus anchoredPosition, with z kept apart, and setting offsetMin
    /// or offsetMax rewrites size and position together so that the opposite corner stays where it
    /// was.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        [SerializeField]
        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField]
        private Vector2 _anchoredPosition;
        [SerializeField]
        private Vector2 _sizeDelta = new Vector2(100.0f, 100.0f);
        [SerializeField]
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin
        {
            get => _anchorMin;
            set => _anchorMin = value;
        }

        public Vector2 anchorMax
        {
            get => _anchorMax;
            set => _anchorMax = value;
        }

        /// <summary>The pivot's position relative to the anchors' reference point.</summary>
        public Vector2 anchoredPosition
        {
            get => _anchoredPosition;
            set => _anchoredPosition = value;
        }

        /// <summary>The rectangle's size minus the distance between the anchors.</summary>
        public Vector2 sizeDelta
        {
            get => _sizeDelta;
            set => _sizeDelta = value;
        }

        public Vector2 pivot
        {
            get => _pivot;
            set => _pivot = value;
        }

        /// <summary>The lower left corner relative to the lower left anchor.</summary>
        public Vector2 offsetMin
        {
            get => new Vector2(_anchoredPosition.x - _sizeDelta.x * _pivot.x, _anchoredPosition.y - _sizeDelta.y * _pivot.y);
            set
            {
                var max = offsetMax;
                _sizeDelta = max - value;
                _anchoredPosition = new Vector2(value.x + _sizeDelta.x * _pivot.x, value.y + _sizeDelta.y * _pivot.y);
            }
        }

        /// <summary>The upper right corner relative to the upper right anchor.</summary>
        public Vector2 offsetMax
        {
            get => new Vector2(_anchoredPosition.x + _sizeDelta.x * (1.0f - _pivot.x),
                _anchoredPosition.y + _sizeDelta.y * (1.0f - _pivot.y));
            set
            {
                var min = offsetMin;
                _sizeDelta = value - min;
                _anchoredPosition = new Vector2(min.x + _sizeDelta.x * _pivot.x, min.y + _sizeDelta.y * _pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var parentSize = ParentRectSize;
            int i = (int)axis;
            float anchorSpan = i == 0 ? _anchorMax.x - _anchorMin.x : _anchorMax.y - _anchorMin.y;
            float parentSpan = i == 0 ? parentSize.x : parentSize.y;
            if (i == 0)
            {
                _sizeDelta.x = size - parentSpan * anchorSpan;
            }
            else
            {
                _sizeDelta.y = size - parentSpan * anchorSpan;
            }
        }

        /// <summary>Fills the array with the rectangle's four corners in world space (bottom left first, clockwise).</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var min = RectMin;
            var max = min + RectSize;
            corners[0] = LocalToWorld(new Vector3(min.x, min.y, 0.0f));
            corners[1] = LocalToWorld(new Vector3(min.x, max.y, 0.0f));
            corners[2] = LocalToWorld(new Vector3(max.x, max.y, 0.0f));
            corners[3] = LocalToWorld(new Vector3(max.x, min.y, 0.0f));
        }

        /// <summary>The rectangle's size in its own local space.</summary>
        internal Vector2 RectSize
        {
            get
            {
                var parentSize = ParentRectSize;
                return new Vector2(parentSize.x * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x,
                    parentSize.y * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y);
            }
        }

        /// <summary>The rectangle's lower left corner in its own local space (the pivot is the origin).</summary>
        internal Vector2 RectMin
        {
            get
            {
                var size = RectSize;
                return new Vector2(-_pivot.x * size.x, -_pivot.y * size.y);
            }
        }

        private Vector2 ParentRectSize => parent is RectTransform rect ? rect.RectSize : Vector2.zero;

        private Vector2 ParentRectMin => parent is RectTransform rect ? rect.RectMin : Vector2.zero;

        /// <summary>Where the pivot sits in the parent's space when anchoredPosition is zero.</summary>
        private Vector2 AnchorReference
        {
            get
            {
                var size = ParentRectSize;
                var min = ParentRectMin;
                float ax = _anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x;
                float ay = _anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y;
                return new Vector2(min.x + size.x * ax, min.y + size.y * ay);
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            var reference = AnchorReference;
            return new Vector3(reference.x + _anchoredPosition.x, reference.y + _anchoredPosition.y, StoredLocalPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            var reference = AnchorReference;
            _anchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
            StoredLocalPosition = new Vector3(0.0f, 0.0f, value.z);
        }
    }
}
