/*
 * Controls a pooled ground obstacle that lives for a set time: it grows in over a random enter
 * time, holds, and shrinks out over a random exit time, then asks the Obstacles manager to release
 * its slot. Reset must run on each reuse to set the position, lifetime, slot and a random mesh.
 * Update acts only while the world is Playing.
 */
using System;
using UnityEngine;
using UnityEngine.Pool;

public class Obstacle : MonoBehaviour
{
    [Header("Obstacle")]
    public ObstacleType type;

    [Header("Animation")]
    public Vector2 enterScaleX;
    public Vector2 enterScaleY;
    public Vector2 enterTime;
    public Vector2 exitScaleX;
    public Vector2 exitScaleY;
    public Vector2 exitTime;

    [Header("Meshes")]
    public Mesh[] meshes;

    private World _world;
    private MeshFilter _filter;
    private Vector3 _position;
    private Vector3 _scale;
    private float _time;
    private float _enterTime;
    private float _exitTime;
    private float _duration;
    private int _layer;

    public void Configure(World world)
    {
        _world = world;
    }

    public void Reset(float x, float z, float duration, int layer)
    {
        _time = 0.0f;
        _enterTime = UnityEngine.Random.Range(enterTime.x, enterTime.y);
        _exitTime = UnityEngine.Random.Range(exitTime.x, exitTime.y);
        // In the tutorial every obstacle lasts 3 seconds, whatever its definition says.
        if (_world.type == WorldType.Tutorial) {
            _duration = 3.0f;
        }
        else {
            _duration = duration;
        }
        _layer = layer;
        _position.x = x;
        _position.z = z;
        _scale.x = enterScaleX.x;
        _scale.y = enterScaleY.x;
        transform.position = _position;
        transform.localScale = _scale;
        _filter.mesh = meshes[UnityEngine.Random.Range(0, meshes.Length)];
    }

    private void Update()
    {
        if (_world == null || _world.State != WorldState.Playing) {
            return;
        }
        _duration -= Time.deltaTime;
        if (_duration <= 0.0f) {
            if (_world.type == WorldType.Tutorial) {
                _world.tutorial.ObstacleExpiring();
            }
            _world.obstacles.ReleaseObstacle(_layer);
        }
        else if (_duration <= _exitTime) {
            var t = _duration / _exitTime;
            _scale.x = Mathf.Lerp(exitScaleX.x, exitScaleX.y, t);
            _scale.y = Mathf.Lerp(exitScaleY.x, exitScaleY.y, t);
            transform.localScale = _scale;
        }
        else if (_time <= _enterTime) {
            _time += Time.deltaTime;
            var t = Mathf.Clamp(_time / _enterTime, 0.0f, 1.0f);
            _scale.x = Mathf.Lerp(enterScaleX.x, enterScaleX.y, t);
            _scale.y = Mathf.Lerp(enterScaleY.x, enterScaleY.y, t);
            transform.localScale = _scale;
        }
    }

    private void Awake()
    {
        _filter = GetComponent<MeshFilter>();
        _position = Vector3.zero;
        _scale = Vector3.one;
        _time = 0.0f;
    }
}

public enum ObstacleType
{
    Puddle,
    Wall,
    Count
}
