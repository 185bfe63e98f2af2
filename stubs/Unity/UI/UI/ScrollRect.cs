// Stand-in for the Unity engine: ScrollRect, kept to the settings the game makes (movement type, wheel speed).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped,
        }

        [SerializeField]
        private MovementType _movementType = MovementType.Elastic;

        [SerializeField]
        private float _scrollSensitivity = 1.0f;

        public MovementType movementType
        {
            get => _movementType;
            set => _movementType = value;
        }

        public float scrollSensitivity
        {
            get => _scrollSensitivity;
            set => _scrollSensitivity = value;
        }
    }
}
