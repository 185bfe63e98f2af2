// Stand-in for the Unity engine: EventSystem (selection, pointer hover, press and click on UI objects).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// One event system for the whole run, created on first use (scenes need not add one). Events go
    /// to every enabled component, on an active object, that implements the handler. The pointer is
    /// driven by the host through Hover, PointerDown, PointerUp and Click.
    /// </summary>
    public class EventSystem
    {
        private static EventSystem _current;

        private GameObject _selected;
        private bool _selecting;
        private GameObject _hovered;
        private GameObject _pressed;
        private GameObject _clickTarget;

        public static EventSystem current
        {
            get
            {
                if (_current == null)
                {
                    _current = new EventSystem();
                }
                return _current;
            }
        }

        public GameObject currentSelectedGameObject => _selected == null ? null : _selected;

        public void SetSelectedGameObject(GameObject selected)
        {
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == _selected)
            {
                return;
            }
            _selecting = true;
            var data = new BaseEventData(this);
            Send<IDeselectHandler>(_selected, handler => handler.OnDeselect(data));
            _selected = selected;
            Send<ISelectHandler>(_selected, handler => handler.OnSelect(data));
            _selecting = false;
        }

        /// <summary>Whether the pointer is over a UI object (the id of the pointing device is not told apart).</summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            return _hovered != null && _hovered.activeInHierarchy;
        }

        /// <summary>
        /// Stand-in only: moves the pointer onto target (null: off every UI object). Objects left get
        /// OnPointerExit, objects entered get OnPointerEnter; an object counts as entered with all of
        /// its parents.
        /// </summary>
        public void Hover(GameObject target)
        {
            var before = Ancestry(_hovered);
            var after = Ancestry(target);
            var data = new PointerEventData(this);
            foreach (var left in before)
            {
                if (!after.Contains(left))
                {
                    Send<IPointerExitHandler>(left, handler => handler.OnPointerExit(data));
                }
            }
            _hovered = target;
            for (int i = after.Count - 1; i >= 0; i--)
            {
                if (!before.Contains(after[i]))
                {
                    Send<IPointerEnterHandler>(after[i], handler => handler.OnPointerEnter(data));
                }
            }
        }

        /// <summary>
        /// Stand-in only: hovers target and presses the pointer on it. A press on something other
        /// than the selected object clears the selection (a Selectable then selects itself), and the
        /// nearest object handling OnPointerDown, from target up through its parents, gets it.
        /// </summary>
        public void PointerDown(GameObject target)
        {
            if (_hovered != target)
            {
                Hover(target);
            }
            var data = new PointerEventData(this);
            if (HandlerObject<ISelectHandler>(target) != currentSelectedGameObject)
            {
                SetSelectedGameObject(null);
            }
            _clickTarget = HandlerObject<IPointerClickHandler>(target);
            _pressed = HandlerObject<IPointerDownHandler>(target);
            if (_pressed != null)
            {
                Send<IPointerDownHandler>(_pressed, handler => handler.OnPointerDown(data));
            }
            else
            {
                _pressed = _clickTarget;
            }
        }

        /// <summary>
        /// Stand-in only: releases the pointer where it is. The pressed object gets OnPointerUp; it is
        /// a click when the object handling clicks under the pointer is the one pressed.
        /// </summary>
        public void PointerUp()
        {
            var data = new PointerEventData(this);
            var pressed = _pressed;
            var clickTarget = _clickTarget;
            _pressed = null;
            _clickTarget = null;
            Send<IPointerUpHandler>(pressed, handler => handler.OnPointerUp(data));
            if (clickTarget != null && HandlerObject<IPointerClickHandler>(_hovered) == clickTarget)
            {
                Send<IPointerClickHandler>(clickTarget, handler => handler.OnPointerClick(data));
            }
        }

        /// <summary>
        /// Stand-in only: a person's click on target: enter, down, up, click, then the pointer leaves
        /// (exit), so nothing stays hovered.
        /// </summary>
        public void Click(GameObject target)
        {
            PointerDown(target);
            PointerUp();
            Hover(null);
        }

        /// <summary>The object and its parents, nearest first; destroyed objects are left out.</summary>
        private static List<GameObject> Ancestry(GameObject target)
        {
            var list = new List<GameObject>();
            var transform = target == null ? null : target.transform;
            while (transform != null)
            {
                list.Add(transform.gameObject);
                transform = transform.parent;
            }
            return list;
        }

        /// <summary>The nearest object, from target up through its parents, that would receive T.</summary>
        private static GameObject HandlerObject<T>(GameObject target) where T : class, IEventSystemHandler
        {
            foreach (var candidate in Ancestry(target))
            {
                if (Receivers<T>(candidate).Count > 0)
                {
                    return candidate;
                }
            }
            return null;
        }

        private static List<T> Receivers<T>(GameObject target) where T : class, IEventSystemHandler
        {
            var list = new List<T>();
            if (target == null || !target.activeInHierarchy)
            {
                return list;
            }
            foreach (var component in target.Components)
            {
                if (component is T handler && component && (!(component is Behaviour behaviour) || behaviour.enabled))
                {
                    list.Add(handler);
                }
            }
            return list;
        }

        private static void Send<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            foreach (var handler in Receivers<T>(target))
            {
                call(handler);
            }
        }
    }
}
