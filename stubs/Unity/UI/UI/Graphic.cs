// Stand-in for the Unity engine: Graphic and Image (what a UI element shows: colour, sprite, fill).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color _color = Color.white;

        public Color color
        {
            get => _color;
            set => _color = value;
        }
    }

    public class Image : Graphic
    {
        [SerializeField]
        private Sprite _sprite;

        [SerializeField]
        private float _fillAmount = 1.0f;

        public Sprite sprite
        {
            get => _sprite;
            set => _sprite = value;
        }

        /// <summary>The shown part of a filled image, kept between 0 and 1.</summary>
        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }
    }
}
