/*
 * Draws a predicted projectile arc with a LineRenderer by sampling resolution points spaced time
 * seconds apart under constant gravity.
 */
using UnityEngine;

public class Guide : MonoBehaviour {
    [Header("Rendering")]
    public int resolution;
    public float depth;

    [Header("Physics")]
    public float time;
    public float gravity;

    private LineRenderer _line;

    private Vector3[] _positions;

    public void SetPositions(float x0, float y0, float vx0, float vy0) {
        for(int i = 0; i < resolution; ++i) {
            float t = i * time;
            _positions[i].x = x0 + vx0 * t;
            // This is the constant-acceleration formula; with time 0.1, point 2 is at t = 0.2.
            _positions[i].y = y0 + vy0 * t + 0.5f * gravity * t * t;
            _positions[i].z = depth;
        }

        _line.SetPositions(_positions);
    }

    private void Awake() {
        _line = GetComponent<LineRenderer>();
        // The point count is fixed here, so later changes to resolution do not resize the line or
        // the array.
        _line.positionCount = resolution;
        _positions = new Vector3[resolution];
    }
}
