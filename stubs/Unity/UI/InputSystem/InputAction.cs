// Stand-in for the Unity engine: InputAction, a named action bound to one button by a path.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Bound to one button, "&lt;Keyboard&gt;/escape" (any Key name) or "&lt;Mouse&gt;/leftButton".
    /// Name and binding are serialized; being enabled is runtime state, so a clone starts disabled.
    /// </summary>
    [Serializable]
    public class InputAction
    {
        [SerializeField]
        private string _name = "";

        [SerializeField]
        private string _binding = "";

        [NonSerialized]
        private bool _enabled;

        public InputAction()
        {
        }

        public InputAction(string name = null, string binding = null)
        {
            _name = name ?? "";
            _binding = binding ?? "";
            Resolve();
        }

        public string name => _name;

        /// <summary>True, while enabled, on the frame the bound button goes down.</summary>
        public bool triggered => _enabled && Resolve() is ButtonControl control && control.wasPressedThisFrame;

        public void Enable()
        {
            _enabled = true;
        }

        public void Disable()
        {
            _enabled = false;
        }

        private ButtonControl Resolve()
        {
            if (string.IsNullOrEmpty(_binding))
            {
                return null;
            }
            var parts = _binding.Split('/');
            if (parts.Length == 2 && parts[0] == "<Keyboard>" && parts[1].Length > 0 && char.IsLetter(parts[1][0])
                && Enum.TryParse(parts[1], true, out Key key) && key != Key.None)
            {
                return Keyboard.current.GetKey(key);
            }
            if (parts.Length == 2 && parts[0] == "<Mouse>" && parts[1] == "leftButton")
            {
                return Mouse.current.leftButton;
            }
            throw new ArgumentException($"The input stand-in cannot bind \"{_binding}\" (action \"{_name}\").");
        }
    }
}
