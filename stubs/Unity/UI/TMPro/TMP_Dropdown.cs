// Stand-in for the Unity engine: TMP_Dropdown (a list of options and the chosen index).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField]
            private string _text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                _text = text;
            }

            public string text
            {
                get => _text;
                set => _text = value;
            }
        }

        [SerializeField]
        private List<OptionData> _options = new List<OptionData>();

        [SerializeField]
        private int _value;

        [SerializeField]
        private UnityEvent<int> _onValueChanged = new UnityEvent<int>();

        public List<OptionData> options
        {
            get => _options;
            set => _options = value ?? new List<OptionData>();
        }

        /// <summary>
        /// The chosen option's index. Choosing another one (kept within the options; ignored while
        /// there are none) calls the onValueChanged listeners, as a person's choice does.
        /// </summary>
        public int value
        {
            get => _value;
            set
            {
                if (_options.Count == 0)
                {
                    return;
                }
                int chosen = Math.Clamp(value, 0, _options.Count - 1);
                if (chosen == _value)
                {
                    return;
                }
                _value = chosen;
                _onValueChanged.Invoke(_value);
            }
        }

        public UnityEvent<int> onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }
    }
}
