/*
 * Controls a pooled powerup that drifts down on a swinging parachute until a nut consumes it or it
 * sinks below minHeight. Reset starts it Falling and stores the slot index that the Powerups
 * manager uses to release it. Consume applies its effect once and hides the body and collider,
 * after which only the parachute keeps sinking until a timeout ends it. Update moves it only while
 * the world is Playing.
 */
using System;
using UnityEngine;

public class Powerup : MonoBehaviour
{
    [Header("Powerup")]
    public PowerupType type;
    public GameObject parachute;
    public ParticleSystem activated;

    [Header("Mechanics")]
    public float minHeight;
    public float fallSpeed;
    public float activeFallSpeed;
    public float timeout;
    public Vector3 parachutePosition;
    public float parachuteRotationSpeed;
    public Vector2 parachuteAngle;

    private Collider _collider;
    private MeshRenderer _renderer;
    private Rigidbody _body;
    private Settings _settings;
    private AudioSource _source;
    private World _world;

    private Vector3 _position;
    private PowerupState _state;
    private float _timeout;
    private float _parachuteAngle;
    private int _layer;
    private bool _parachuteAngleDirection;

    public void Reset(Vector3 position, int layer)
    {
        transform.position = position;
        _body.position = position;
        _position = position;
        // Activation moves the parachute in world space, so its local offset is restored on each
        // reuse.
        parachute.transform.localPosition = parachutePosition;
        _parachuteAngle = UnityEngine.Random.Range(parachuteAngle.x, parachuteAngle.y);
        _parachuteAngleDirection = UnityEngine.Random.value >= 0.5f;
        _state = PowerupState.Falling;
        _layer = layer;
        _collider.enabled = true;
        _renderer.enabled = true;
        activated.Stop();
    }

    public void Configure(World world)
    {
        _world = world;
    }

    /// <summary>
    /// Acts only while Falling, so repeated hits from one throw, or from several nuts, apply the
    /// effect once.
    /// </summary>
    public void Consume()
    {
        if (_state == PowerupState.Falling) {
            _state = PowerupState.Activated;
            _timeout = timeout;
            // From here on, _position tracks the parachute rather than the body.
            _position = parachute.transform.position;
            if (type == PowerupType.Life) {
                _world.UpdateLives(1);
            }
            else if (type == PowerupType.Death) {
                _world.critters.KillAll();
            }
            else if (type == PowerupType.Clock) {
                _world.StopTime(5);
            }
            _collider.enabled = false;
            _renderer.enabled = false;
            // Particles are skipped only on mobile platforms at low render quality.
            if (!Platform.IsMobilePlatform() || _settings.RenderQuality != QualityLevel.Low) {
                activated.Play();
            }
            if (_settings.Sound != SoundLevel.None) {
                _source.Play();
            }
            if (_world.type == WorldType.Tutorial) {
                _world.tutorial.HitPowerup();
            }
        }
    }

    private void Update()
    {
        if (_world == null || _world.State != WorldState.Playing) {
            return;
        }
        // The height check runs first and in both states, so a sinking parachute can also end the
        // powerup before its timeout.
        if (_position.y < minHeight) {
            if (_world.type == WorldType.Tutorial) {
                _world.tutorial.PowerupExpiring();
            }
            _world.powerups.ReleasePowerup(_layer);
        }
        else if (_state == PowerupState.Falling) {
            if (_world.type == WorldType.Tutorial) {
                // Tutorial powerups fall at half speed.
                _position.y -= Time.deltaTime * fallSpeed * 0.5f;
            }
            else {
                _position.y -= Time.deltaTime * fallSpeed;
            }

            // The parachute swings between the two angle limits, clamping at each limit and
            // reversing direction there.
            if (_parachuteAngleDirection) {
                _parachuteAngle += parachuteRotationSpeed * Time.deltaTime;
                if (_parachuteAngle > parachuteAngle.y) {
                    _parachuteAngle = parachuteAngle.y;
                    _parachuteAngleDirection = false;
                }
            }
            else {
                _parachuteAngle -= parachuteRotationSpeed * Time.deltaTime;
                if (_parachuteAngle < parachuteAngle.x) {
                    _parachuteAngle = parachuteAngle.x;
                    _parachuteAngleDirection = true;
                }
            }
            parachute.transform.localRotation = Quaternion.Euler(0, 0, _parachuteAngle);
            _body.position = _position;
        }
        else if (_state == PowerupState.Activated) {
            // The parachute sinks at activeFallSpeed, and the powerup is released once timeout
            // seconds have passed.
            _position.y -= Time.deltaTime * activeFallSpeed;
            _timeout -= Time.deltaTime;
            parachute.transform.position = _position;
            if (_timeout < 0.0f) {
                _world.powerups.ReleasePowerup(_layer);
            }
        }
    }

    private void Awake()
    {
        _collider = GetComponent<Collider>();
        _renderer = GetComponent<MeshRenderer>();
        _body = GetComponent<Rigidbody>();
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
    }
}

public enum PowerupType
{
    Life,
    Death,
    Clock
}

public enum PowerupState
{
    Falling,
    Activated
}
