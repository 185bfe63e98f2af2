/*
 * Drives a button's look by swapping its sprite and text colour, and its image colour when
 * spriteColors is set, as pointer and selection events arrive. _selected mirrors the EventSystem
 * selection, so pointer exit and release fall back to the selected look rather than normal.
 * Pointer handlers ignore non-interactable buttons, which is how the toggled (pressed) and
 * disabled looks persist through hover and clicks. Hovering can also play a sound and run a
 * rotation wiggle. OnEnable rebuilds the look from current selection and interactability. Image,
 * AudioSource and text are null-checked; Button is required.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class ButtonUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
{
    [Header("Sprite")]
    public Sprite spriteNormal;
    public Sprite spriteSelected;
    public Sprite spriteHighlight;
    public Sprite spritePressed;
    public Sprite spriteDisabled;

    [Header("Color")]
    public Color colorNormal;
    public Color colorSelected;
    public Color colorHighlight;
    public Color colorPressed;
    public Color colorDisabled;
    /// <summary>
    /// When true the image is tinted with the same colour as the text; when false the image colour
    /// is never changed.
    /// </summary>
    public bool spriteColors;

    [Header("Animation")]
    public bool animate;
    /// <summary>
    /// Z rotations in degrees visited in order, each reached over animationTime seconds, before the
    /// button snaps back to 0.
    /// </summary>
    public float[] animationAngles;
    public float animationTime;

    private Button _button;
    private Image _image;
    private AudioSource _source;
    private TextMeshProUGUI _text;
    private RectTransform _transform;
    private Coroutine _coroutine;
    private Settings _settings;
    private bool _selected;
    /// <summary>
    /// Read only in OnEnable, to tell a toggled button from a disabled one, since both are
    /// non-interactable.
    /// </summary>
    private bool _toggled;

    /// <summary>
    /// Toggling on makes the button non-interactable, so hover and press handlers return early and
    /// the pressed look stays. Toggling off shows normal even if the button is selected.
    /// </summary>
    public void SetToggled(bool toggled)
    {
        _button.interactable = !toggled;
        _toggled = toggled;
        if (toggled) {
            SetPressed();
        } else {
            SetNormal();
        }
    }

    /// <summary>
    /// Text colour follows the state regardless of spriteColors; only the image tint depends on it.
    /// </summary>
    public void SetDisabled(bool disabled) 
    {
        _button.interactable = !disabled;
        if (disabled) {
            if (_image != null) {
                _image.sprite = spriteDisabled;
                if (spriteColors) {
                    _image.color = colorDisabled;
                }
            }
            if (_text != null) {
                _text.color = colorDisabled;
            }
        } else {
            if (_image != null) {
                _image.sprite = spriteNormal;
                if (spriteColors) {
                    _image.color = colorNormal;
                }
            }
            if (_text != null) {
                _text.color = colorNormal;
            }
        }
    }

    public void OnPointerEnter(PointerEventData data)
    {
        if (!_button.interactable) {
            return;
        }

        SetHighlight();

        // If another object holds the EventSystem selection, it is cleared, which deselects it; a
        // selection already on this button is kept.
        if (EventSystem.current.currentSelectedGameObject != this.gameObject) 
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        // The hover sound needs the Full level; Minimal and None stay silent here.
        if (_source != null && _settings.Sound == SoundLevel.Full) {
            _source.Play();
        }
    }

    public void OnPointerExit(PointerEventData data)
    {
        if (!_button.interactable) {
            return;
        }

        // Leaving the pointer returns to the selected look if keyboard or gamepad selection is
        // still on this button.
        if (_selected) {
            SetSelected();
        } else {
            SetNormal();
        }
    }

    public void OnPointerDown(PointerEventData data)
    {
        if (!_button.interactable) {
            return;
        }

        SetPressed();
    }

    public void OnPointerUp(PointerEventData data)
    {
        if (!_button.interactable) {
            return;
        }

        if (_selected) {
            SetSelected();
        } else {
            SetNormal();
        }
    }

    /// <summary>
    /// Runs even when not interactable, so a selected disabled button shows the selected look.
    /// </summary>
    public void OnSelect(BaseEventData data)
    {
        SetSelected();
        _selected = true;
    }

    public void OnDeselect(BaseEventData data)
    {
        SetNormal();
        _selected = false;
    }

    private void SetNormal()
    {
        if (_text != null) {
            _text.color = colorNormal;
        }

        if (_image != null) {
            _image.sprite = spriteNormal;
            if (spriteColors) {
                _image.color = colorNormal;
            }
        }
    }

    private void SetSelected()
    {
        if (_text != null) {
            _text.color = colorSelected;
        }

        if (_image != null) {
            _image.sprite = spriteSelected;
            if (spriteColors) {
                _image.color = colorSelected;
            }
        }
    }

    private void SetHighlight()
    {
        if (_text != null) {
            _text.color = colorHighlight;
        }

        if (_image != null) {
            _image.sprite = spriteHighlight;
            if (spriteColors) {
                _image.color = colorHighlight;
            }
        }

        // Each hover restarts the wiggle from angle 0, so hovering mid-animation makes the
        // rotation jump back to 0.
        if (animate) {
            if (_coroutine != null) {
                StopCoroutine(_coroutine);
            }
            _coroutine = StartCoroutine(Animate());
        }
    }

    private void SetPressed()
    {
        if (_text != null) {
            _text.color = colorPressed;
        }

        if (_image != null) {
            _image.sprite = spritePressed;
            if (spriteColors) {
                _image.color = colorPressed;
            }
        }
    }

    private void OnEnable()
    {
        // Needs EventSystem.current to exist, since it is dereferenced here and in OnPointerEnter.
        _selected = (EventSystem.current.currentSelectedGameObject == this.gameObject);
        // Priority is selected, then toggled, then disabled, then normal; a toggled button shows
        // pressed rather than disabled.
        if (_selected) {
            SetSelected();
        } else if (_toggled && !_button.interactable) {
            SetPressed();
        } else if (!_button.interactable) {
            SetDisabled(true);
        } else {
            SetNormal();
        }
    }

    private IEnumerator Animate()
    {
        var angle = Vector3.zero;
        var last = 0.0f;
        // With angles [10, -10] and time 0.2, z moves 0→10 over 0.2 s, then 10→-10, then snaps to
        // 0. The fraction is taken before time advances, so each segment's last frame stops short
        // of its target. A non-positive animationTime skips every segment.
        for (int i = 0; i < animationAngles.Length; i++)
        {
            float time = 0.0f;
            while (time < animationTime)
            {
                angle.z = Mathf.Lerp(last, animationAngles[i], time / animationTime);
                _transform.localEulerAngles = angle;
                time += Time.deltaTime;
                yield return null;
            }
            last = animationAngles[i];
        }
        // Guarantees the button ends unrotated however the last segment's frames fell.
        _transform.localEulerAngles = Vector3.zero;
        _coroutine = null;
    }

    private void Awake()
    {
        _button = GetComponent<Button>();
        _image = GetComponent<Image>();
        _source = GetComponent<AudioSource>();
        _text = GetComponentInChildren<TextMeshProUGUI>();
        _transform = GetComponent<RectTransform>();
        _settings = Settings.Instance;
        _selected = false;
    }
}
