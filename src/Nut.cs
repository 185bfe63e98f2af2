/*
 * Simulates a thrown nut with its own simple 2D motion, moving from Static to Dynamic when
 * SetDynamic launches it, then to Expiring while its fragments fall and fade, and back to Static
 * when it hands itself to the slingshot. Configure must supply the World before launch.
 * FixedUpdate drives it only while the world is Playing. In flight, raycasts along each step kill
 * critters, fliers and jumpers and consume powerups. Ground bounces are counted, and reaching
 * maxBounces breaks the nut up with an optional obstacle, explosion, particles and sound.
 */
using System;
using UnityEngine;

public class Nut : MonoBehaviour
{
    [Header("Nut")]
    public NutType type;
    public float nutRadius;
    public MeshRenderer nutMesh;
    public MeshRenderer[] nutFragments;
    public Material nutFragmentMaterial;
    public ParticleSystem nutParticles;
    /// <summary>
    /// The value Count means no obstacle is spawned when the nut breaks up.
    /// </summary>
    public ObstacleType nutObstacle;
    /// <summary>
    /// Radius of the break-up explosion; zero or less disables it.
    /// </summary>
    public float nutExplosion;

    [Header("Physics")]
    public float baseline;

    public float gravity;

    /// <summary>
    /// Multiplier applied on each bounce to spin, to x velocity and to the reflected y speed, so
    /// values below 1 damp every bounce.
    /// </summary>
    public float loss;
    public float timeScale;
    /// <summary>
    /// expireTime is the seconds from the start of Expiring until release, and expireFadetime is
    /// when the fragment fade starts; both count unscaled time.
    /// </summary>
    public float expireTime;

    public float expireFadetime;
    /// <summary>
    /// Range of the random amount added to each velocity axis of every fragment after the first.
    /// </summary>
    public Vector2 expireVelocity;

    public Vector2 angularVelocity;
    public int maxBounces;

    [Header("Audio")]
    public AudioClip endClip;
    public AudioClip bounceClip;

    private World _world;
    private Material _fragmentMaterial;
    private AudioSource _source;
    private Settings _settings;
    private RaycastHit[] _hitResults;
    private Collider[] _explosionResults;

    private NutState _state;
    /// <summary>
    /// Per-fragment state; slot 0 doubles as the flying nut's own state, so nutFragments needs at
    /// least one entry.
    /// </summary>
    private Vector3[] _position;
    private Vector3[] _velocity;
    private float[] _angular;
    private float _time;
    private int _bounces;
    /// <summary>
    /// Kills from direct hits during this throw; explosion kills are not added.
    /// </summary>
    private int _critters;
    /// <summary>
    /// World Number recorded at launch; a later Number makes the nut break up on the spot.
    /// </summary>
    private int _spawn;
    private int _varAlpha;

    public void Configure(World world)
    {
        _world = world;
    }

    /// <summary>
    /// Shows the whole nut again and hides the fragments; velocity and counters are left for
    /// SetDynamic to set.
    /// </summary>
    public void Reset()
    {
        _state = NutState.Static;
        transform.localRotation = Quaternion.identity;
        nutMesh.gameObject.SetActive(true);
        for (var i = 0; i < nutFragments.Length; i++) {
            nutFragments[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starts a throw from position with the given velocity and a random spin in the
    /// angularVelocity range, and clears the per-throw counters. z velocity is zeroed, so the
    /// flight stays at the launch depth.
    /// </summary>
    public void SetDynamic(Vector3 position, float vx0, float vy0)
    {
        _position[0].x = position.x;
        _position[0].y = position.y;
        _position[0].z = position.z;
        _velocity[0].x = vx0;
        _velocity[0].y = vy0;
        _velocity[0].z = 0;
        _angular[0] = UnityEngine.Random.Range(angularVelocity.x, angularVelocity.y);
        _spawn = _world.Number;
        _state = NutState.Dynamic;
        _bounces = 0;
        _critters = 0;
        _time = 0.0f;
        transform.position = _position[0];
        transform.localRotation = Quaternion.identity;
    }

    private void FixedUpdate()
    {
        if (_world == null || _world.State != WorldState.Playing) {
            return;
        }
        if (_state == NutState.Dynamic) {
            // If the world Number has advanced since launch, the nut goes straight to Expiring,
            // without the obstacle, explosion, sound or tutorial call that the bounce limit
            // brings.
            if (_spawn < _world.Number) {
                CreateFragments();
                _state = NutState.Expiring;
            }
            else {
                UpdateDynamic();
            }
        }
        else if (_state == NutState.Expiring) {
            UpdateExpiring();
        }
    }

    private void UpdateDynamic()
    {
        // Inside FixedUpdate, Time.deltaTime is the fixed step; timeScale speeds up or slows the
        // whole flight.
        var dt = Time.deltaTime * timeScale;
        transform.localRotation *= Quaternion.AngleAxis(_angular[0] * dt, Vector3.back);
        _velocity[0].y += gravity * dt;
        _position[0].x += _velocity[0].x * dt;
        _position[0].y += _velocity[0].y * dt;

        var vector = _position[0] - transform.position;
        var distance = vector.magnitude;
        // Gravity is expected to be negative, so a negative y velocity means the nut is falling.
        var falling = _velocity[0].y < 0;
        // The ray runs from the last drawn position along this step's movement and is extended by
        // nutRadius, so hits count at the nut's edge; at most 16 hits are read.
        var hits = Physics.RaycastNonAlloc(transform.position, vector / distance, _hitResults, distance + nutRadius);
        if (hits > 0) {
            // Only the first qualifying hit while falling bounces the nut and snaps it to the hit
            // point, but every qualifying hit still kills or consumes. Bounces off targets don't
            // count toward maxBounces.
            var collision = true;
            for (var i = 0; i < hits; i++) {
                var gameObject = _hitResults[i].collider.gameObject;
                var critter = gameObject.GetComponent<Critter>();
                var flier = gameObject.GetComponent<Flier>();
                var jumper = gameObject.GetComponent<Jumper>();
                var powerup = gameObject.GetComponent<Powerup>();
                if (critter || flier || jumper || powerup) {
                    if (collision & falling) {
                        _angular[0] *= loss;
                        _velocity[0].x *= loss;
                        _velocity[0].y = -_velocity[0].y * loss;
                        _position[0].x = _hitResults[i].point.x;
                        _position[0].y = _hitResults[i].point.y;
                        collision = false;
                    }
                    if (critter) {
                        critter.Kill(_hitResults[i].point, _critters, true, true, true);
                        _critters += 1;
                        // The sixth direct kill of one throw reports HotPotato; later kills don't
                        // report it again.
                        if (_critters == 6) {
                            Platform.ReportAchievement(AchievementType.HotPotato);
                        }
                    }
                    else if (flier) {
                        flier.Kill(_critters, true, true);
                        _critters += 1;
                        if (_critters == 6) {
                            Platform.ReportAchievement(AchievementType.HotPotato);
                        }
                    }
                    else if (jumper) {
                        jumper.Kill(_critters, true, true);
                        _critters += 1;
                        if (_critters == 6) {
                            Platform.ReportAchievement(AchievementType.HotPotato);
                        }
                    }
                    else if (powerup) {
                        powerup.Consume();
                    }
                }
            }
        }
        else if (falling && _position[0].y <= baseline) {
            _angular[0] *= loss;
            _velocity[0].x *= loss;
            _velocity[0].y = -_velocity[0].y * loss;
            _position[0].y = baseline;
            if (_world.type == WorldType.Tutorial) {
                _world.tutorial.HitGround(_position[0], _bounces);
            }
            _bounces += 1;
            // The count is raised first, so with maxBounces 3, bounces 1 and 2 play bounceClip and
            // the third plays endClip below instead.
            if (_settings.Sound != SoundLevel.None && bounceClip != null && _bounces < maxBounces) {
                _source.PlayOneShot(bounceClip, 0.85f);
            }
        }
        transform.position = _position[0];

        // Fragments are built from the current slot 0 state before the state turns to Expiring.
        if (_bounces >= maxBounces) {
            CreateFragments();
            if (nutObstacle != ObstacleType.Count) {
                _world.obstacles.SpawnObstacle(nutObstacle, _position[0].x);
            }
            if (nutExplosion > 0.0f) {
                // Up to 16 colliders are checked. Five or more killed critters, fliers or jumpers
                // report BigBoom; consumed powerups don't count.
                var hitCount = Physics.OverlapSphereNonAlloc(transform.position, nutExplosion, _explosionResults);
                var hitCritters = 0;
                for (var i = 0; i < hitCount; i++) {
                    var gameObject = _explosionResults[i].gameObject;
                    var critter = gameObject.GetComponent<Critter>();
                    var flier = gameObject.GetComponent<Flier>();
                    var jumper = gameObject.GetComponent<Jumper>();
                    var powerup = gameObject.GetComponent<Powerup>();
                    if (critter || flier || jumper || powerup) {
                        if (critter) {
                            hitCritters += 1;
                            critter.Kill(Vector3.zero, _critters, true, true, false);
                        }
                        else if (flier) {
                            hitCritters += 1;
                            flier.Kill(_critters, true, true);
                        }
                        else if (jumper) {
                            hitCritters += 1;
                            jumper.Kill(_critters, true, true);
                        }
                        else if (powerup) {
                            powerup.Consume();
                        }
                    }
                }
                if (hitCritters >= 5) {
                    Platform.ReportAchievement(AchievementType.BigBoom);
                }
            }
            if (nutParticles != null) {
                nutParticles.Play();
                nutParticles.transform.up = Vector3.up;
            }
            if (_settings.Sound != SoundLevel.None && endClip != null) {
                _source.PlayOneShot(endClip, 0.85f);
            }
            _state = NutState.Expiring;
            if (_world.type == WorldType.Tutorial) {
                _world.tutorial.NutExpiring();
            }
        }
    }

    private void UpdateExpiring()
    {
        // _time advances unscaled while fragment motion uses timeScale, so timeScale doesn't
        // stretch the fade or the expiry.
        _time += Time.deltaTime;
        var dt = Time.deltaTime * timeScale;
        for (var i = 0; i < nutFragments.Length; i++) {
            _velocity[i].y += gravity * dt;
            _position[i].x += _velocity[i].x * dt;
            _position[i].y += _velocity[i].y * dt;
            if (_position[i].y <= baseline) {
                _angular[i] *= loss;
                _velocity[i].x *= loss;
                _velocity[i].y = -_velocity[i].y * loss;
                _position[i].y = baseline;
            }
            nutFragments[i].gameObject.transform.localRotation *= Quaternion.AngleAxis(_angular[i] * dt, Vector3.back);
            nutFragments[i].gameObject.transform.position = _position[i];
        }
        var alpha = 1.0f;
        // Past expireTime the kill count goes to the world, the nut returns to the slingshot and
        // turns Static so FixedUpdate stops moving it. Before that, alpha falls linearly from 1 at
        // expireFadetime to 0 at expireTime: with 1 and 2, time 1.5 gives 0.5.
        if (_time > expireTime) {
            _state = NutState.Static;
            _world.UpdateBounces(_critters);
            _world.slingshot.ReleaseNut(this);
            alpha = 0.0f;
        }
        else if (_time > expireFadetime) {
            alpha = 1.0f - (_time - expireFadetime) / (expireTime - expireFadetime);
        }
        // The material is this nut's own copy made in Awake, so the fade touches only its
        // fragments.
        _fragmentMaterial.SetFloat(_varAlpha, alpha);
    }

    /// <summary>
    /// Fragment 0 keeps the nut's state from slot 0. Each later fragment copies the one before it,
    /// flips its spin and adds a random offset to both velocity axes, so the offsets build up along
    /// the list: with vx 2 and offsets 0.5 then 0.3, fragments 1 and 2 get vx 2.5 and 2.8.
    /// </summary>
    private void CreateFragments()
    {
        nutMesh.gameObject.SetActive(false);
        for (var i = 0; i < nutFragments.Length; i++) {
            nutFragments[i].gameObject.SetActive(true);
            nutFragments[i].sharedMaterial = _fragmentMaterial;
            if (i > 0) {
                _angular[i] = -_angular[i - 1];
                _velocity[i] = _velocity[i - 1];
                _velocity[i].x += UnityEngine.Random.Range(expireVelocity.x, expireVelocity.y);
                _velocity[i].y += UnityEngine.Random.Range(expireVelocity.x, expireVelocity.y);
                _position[i] = _position[i - 1];
            }
        }
    }

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
        _varAlpha = Shader.PropertyToID("_Alpha");
        _hitResults = new RaycastHit[16];
        _explosionResults = new Collider[16];
        // Copying the material lets each nut fade its own fragments without changing other nuts
        // that share nutFragmentMaterial.
        _fragmentMaterial = new Material(nutFragmentMaterial);
        _position = new Vector3[nutFragments.Length];
        _velocity = new Vector3[nutFragments.Length];
        _angular = new float[nutFragments.Length];
        _state = NutState.Static;
    }
}

public enum NutType
{
    Acorn,
    Walnut,
    Coconut,
    Pistachio
}

public enum NutState
{
    Static,
    Dynamic,
    Expiring
}
