using UnityEngine;

// MARK: SpinnerUI
// The SpinnerUI class that controls the UI for processing spinners.
public class SpinnerUI : MonoBehaviour
{

// MARK: Inspector
// ---------
// Inspector
// ---------
// Editable properties within the Inspector.
    public RectTransform spinner;
    public float speed;

// MARK: Members
// -------
// Members
// -------
// Internal class members.
    private float _degrees;

// MARK: Implementation
// --------------
// Implementation
// --------------
// Internal class implementation.
    // Update method
    void Update()
    {
        // Update spin animation
        _degrees += Time.deltaTime * speed;
        // Wrapping keeps the angle small so float precision does not drift; one subtraction is
        // enough unless a single frame turns more than 360 degrees.
        if (_degrees > 360.0f) _degrees -= 360.0f;
        spinner.rotation = Quaternion.Euler(0.0f, 0.0f, _degrees);
    }

    // Awake method
    void Awake()
    {
        _degrees = 0.0f;
    }
}
