// Stand-in for the Unity engine: TMP_InputField (editable text, end-of-edit event).
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [SerializeField]
        private string _text = "";

        [SerializeField]
        private UnityEvent<string> _onEndEdit = new UnityEvent<string>();

        /// <summary>Setting the text in code does not end an edit.</summary>
        public string text
        {
            get => _text;
            set => _text = value ?? "";
        }

        public UnityEvent<string> onEndEdit
        {
            get => _onEndEdit;
            set => _onEndEdit = value;
        }

        /// <summary>Stand-in only: a person types text into the field and leaves it (onEndEdit).</summary>
        public void EnterText(string typed)
        {
            text = typed;
            _onEndEdit.Invoke(_text);
        }
    }
}
