// Stand-in for the Unity engine: Selectable and the controls built on it, Button and Toggle.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        [SerializeField]
        private bool _interactable = true;

        /// <summary>A control made non-interactable while selected loses the selection.</summary>
        public bool interactable
        {
            get => _interactable;
            set
            {
                if (_interactable == value)
                {
                    return;
                }
                _interactable = value;
                if (!value && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        /// <summary>Pressing an interactable control selects it.</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Unity's Selectable also returns for any button but the left one, and selects only
            // when the navigation mode is not None; this stub ignores eventData.
            if (IsActive() && _interactable)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        internal bool IsActiveAndInteractable()
        {
            return IsActive() && _interactable;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [SerializeField]
        private UnityEvent _onClick = new UnityEvent();

        public UnityEvent onClick
        {
            get => _onClick;
            set => _onClick = value;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Unity's Button also ignores clicks made with any button but the left one.
            if (IsActiveAndInteractable())
            {
                _onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [SerializeField]
        private bool _isOn;

        [SerializeField]
        private UnityEvent<bool> _onValueChanged = new UnityEvent<bool>();

        /// <summary>Setting a different value calls the onValueChanged listeners.</summary>
        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value)
                {
                    return;
                }
                _isOn = value;
                _onValueChanged.Invoke(value);
            }
        }

        public UnityEvent<bool> onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (IsActiveAndInteractable())
            {
                isOn = !isOn;
            }
        }
    }
}
