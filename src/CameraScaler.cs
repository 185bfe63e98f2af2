/*
 * Fits an orthographic camera to the screen so the horizontal extent seen at the target resolution
 * is kept on any aspect ratio, capped by maxSize, and shifts the camera and an optional UI element
 * by amounts interpolated across an aspect range. Awake derives the fixed scale from the target
 * size, Start applies it once, and Update reapplies it only when the screen size changed, checking
 * at most once per maxUpdateRate seconds.
 */
using UnityEngine;

public class CameraScaler : MonoBehaviour
{
    [Header("Size")]
    public RectTransform canvasTransform;
    public Vector2 targetScreenSize;
    public float targetSize; // Specificed from the target screen size, so we should be scaling from that...
    public float maxSize;

    [Header("Offset")]
    public Vector2 offsetRange;
    public Vector2 uiRange;
    public Vector2 aspectRange;
    public RectTransform uiTransform;

    [Header("Updates")]
    public float maxUpdateRate;

    private Camera _camera;
    private Vector3 _position;
    private Vector2 _lastSize;
    private float _lastChange;
    private float _scaleFactor;
    private float _aspectFactor;
    private float _aspectRange;

    private void Update()
    {
        if(Time.time - _lastChange < maxUpdateRate)
        {
            return; // this is a hack
        }
        _lastChange = Time.time;

        if (_lastSize.x == Screen.width &&
            _lastSize.y == Screen.height)
        {
            return; // Assume we have no changes to recalc...
        }

        ConfigureCamera();
    }

    private void ConfigureCamera()
    {
        _lastSize.x = Screen.width;
        _lastSize.y = Screen.height;

        // realAspect is height over width; multiplying by _scaleFactor keeps the half-width in
        // view at _scaleFactor. With target 1920x1080 and targetSize 5, _scaleFactor is about
        // 8.89, and a 1080x1920 screen asks for about 15.8.
        float realAspect = _lastSize.y / _lastSize.x;
        float targetSize = _scaleFactor * realAspect;

        float aspectFactor = Mathf.Clamp(realAspect, aspectRange.x, aspectRange.y);
        // Maps the clamped aspect to 0..1 across aspectRange for the interpolations below.
        aspectFactor = (aspectFactor - aspectRange.x) * _aspectRange;

        // Interpolated between the two ranges
        float offset = Mathf.Lerp(offsetRange.x, offsetRange.y, aspectFactor);

        // When capped, x shifts so the left edge stays at -_scaleFactor: maxSize 10 on that screen
        // gives half-width 5.625 and x = -8.89 + 5.625, about -3.26.
        if(targetSize > maxSize && maxSize > 0.0f)
        {
            _position.x = -_scaleFactor + (maxSize / realAspect);
            targetSize = maxSize;
        }
        else
        {
            _position.x = 0.0f;
        }
        _camera.orthographicSize = targetSize;
        // Setting y to the size puts the bottom edge of the view at y = 0 before the offset.
        _position.y = targetSize;

        // Offset
        _position.y += (canvasTransform.sizeDelta.y / targetScreenSize.y) * offset;

        // Offset UI too..
        if (uiTransform != null)
        {
            Vector2 anchor = Vector2.zero;
            anchor.x = uiTransform.anchoredPosition.x;
            anchor.y = Mathf.Lerp(uiRange.x, uiRange.y, aspectFactor);
            uiTransform.anchoredPosition = anchor;
        }

        _camera.transform.position = _position;
    }

    private void Start()
    {
        ConfigureCamera();
    }

    private void Awake()
    {
        _camera = GetComponent<Camera>();
        _position = _camera.transform.position;

        _lastChange = Time.time;

        _aspectRange = 1.0f / (aspectRange.y - aspectRange.x);

        _aspectFactor = targetScreenSize.y / targetScreenSize.x;
        // Half-width of the view at the target resolution, kept on every screen.
        _scaleFactor = targetSize / _aspectFactor;
    }
}
