/*
 * Moves one critter across the level and handles its death. Reset places it either high up with an
 * open parachute, or on the ground at targetHeight to walk or roll. Each frame, Update lowers it
 * to targetHeight while its parachute sways, then moves it along +x; puddles slow it and walls
 * stop it. When it reaches the world's size it costs a life and is released. Kill switches it to
 * Dying, hides the body and shows a score that rises and fades; Update releases it after the
 * world's dyingTimeout. Configure must come before Reset, because Reset reads the world's theme
 * and parachute meshes.
 */
using UnityEngine;
using TMPro;

public class Critter : MonoBehaviour
{
    [Header("Mechanics")]
    public float walkSpeed; // horizontal movement speed
    public float fallSpeed; // vertical movement speed
    public float parachuteSpeed; // speed with which parachute folds in
    public float parachuteRotationSpeed; // rotation speed during parachute
    /// <summary>
    /// Reset puts the parachute at y for falling critters and at x otherwise; a ditching parachute
    /// sinks until it is below x.
    /// </summary>
    public Vector2 parachuteHeight; // y positions of folded and open-normal states
    public Vector2 parachuteAngle; // min and max rotations of open parachute
    /// <summary>
    /// Reset snaps ground critters to this y, and Update lowers falling critters until they reach
    /// it.
    /// </summary>
    public float targetHeight; // depth at which critter stays
    /// <summary>
    /// Weakens puddle slowdown and raises the puddle speed cap: with puddleSlow 0.5 and resistance
    /// 0.2 the slowdown is 0.4, and a cap of 2 becomes 2.5.
    /// </summary>
    public float slowResistance;

    [Header("Components")]
    public MeshFilter hat;
    public MeshFilter scarf;
    public MeshFilter[] boots;
    public MeshFilter parachute;
    public GameObject goggles;
    public GameObject[] bodyParts;
    public ParticleSystem deathParticles;

    [Header("Scoring")]
    public TextMeshProUGUI scoreText;
    /// <summary>
    /// Kill interpolates between these sizes by points/6, clamped to 0..1.
    /// </summary>
    public Vector2 scoreSize; // start and end text size
    public Gradient scoreColor; // text color gradient
    public float scoreSpeed;
    public float scoreFade;

    /// <summary>
    /// Reset copies this into _points, adding one for a falling critter; Kill then adds the bounce
    /// count.
    /// </summary>
    public int points; // innate points awarded
    /// <summary>
    /// Only critters with this set can report the ChickenSandwich achievement.
    /// </summary>
    public bool bird; // achievement flag

    [Header("Sounds")]
    public AudioClip[] deathSounds;
    public AudioClip[] deathMinimal;

    /// <summary>
    /// Converts the walking speed into a roll rate in degrees.
    /// </summary>
    private const float radians_to_degrees = 57.29578f; // 180f / Mathf.PI;

    private Animator _animator;
    private AudioSource _audioSource;
    private Collider _collider;
    private RectTransform _scoreTransform;
    private Rigidbody _body; // set position via rigidbody to detect collisions
    private Settings _settings;
    private World _world;
    private CritterState _state;
    /// <summary>
    /// Update moves this working position and writes it only to the rigidbody; Reset is the only
    /// place that also sets the transform.
    /// </summary>
    private Vector3 _position;
    private Vector2 _scorePosition;
    /// <summary>
    /// Only y changes after Reset; x and z keep the parachute's own local offsets.
    /// </summary>
    private Vector3 _parachute; // parachute local position
    private Color _scoreColor;
    private float _timeout; // dying state timeout
    /// <summary>
    /// Time spent in puddles since Reset; 15 seconds or more reports Sluggish when the critter
    /// escapes or finishes dying.
    /// </summary>
    private float _timeSlowed;
    private float _speed;
    /// <summary>
    /// A value of zero gives zero speed and the Idle animation instead of Walk.
    /// </summary>
    private float _speedScale;
    private float _targetHeight;
    private float _angle; // current roll angle
    private float _parachuteAngle;
    private bool _parachuteAngleDirection; // forward or backward
    /// <summary>
    /// Slot index handed back to ReleaseCritter, so it must match the slot that spawned this
    /// critter; Awake sets it to -1.
    /// </summary>
    private int _layer; // position in lane depth
    private int _points;
    /// <summary>
    /// Set only in Awake and cleared after reporting, so the achievement fires at most once per
    /// object, not once per Reset.
    /// </summary>
    private bool _checkSandwich;
    /// <summary>
    /// Tracks wall contact so Idle and Walk are played only when contact starts or ends, not every
    /// frame.
    /// </summary>
    private bool _blocked;
    /// <summary>
    /// Chooses between handing the critter back to its pool and just deactivating it.
    /// </summary>
    private bool _pooled;

    // Configure and Reset are called as necessary rather than by the monobehaviour

    public void Configure(World world, bool pooled)
    {
        _world = world;
        _pooled = pooled;
    }

    /// <summary>
    /// Falling keeps the origin height and opens a parachute. Other states snap to targetHeight and
    /// hide the parachute at its folded height. Goggles show for Falling and Rolling. Speed is
    /// walkSpeed times speed_scale.
    /// </summary>
    public void Reset(Vector3 origin, CritterState state, int layer, float speed_scale)
    {
        RandomizeOutfit();

        _points = points;

        if (state == CritterState.Falling)
        {
            if (_animator != null)
            {
                _animator.Play("Base.Fall");
                _animator.speed = 0.5f;
            }

            _parachute = parachute.gameObject.transform.localPosition;
            _parachute.y = parachuteHeight.y;

            // Starts the sway at a random angle and direction inside parachuteAngle.
            _parachuteAngle = Random.Range(parachuteAngle.x, parachuteAngle.y);
            _parachuteAngleDirection = Random.value >= 0.5f;

            parachute.gameObject.SetActive(true);
            parachute.gameObject.transform.localPosition = _parachute;

            int index = Random.Range(0, _world.critters.parachutes.Length);
            parachute.sharedMesh = _world.critters.parachutes[index];

            goggles.SetActive(true);
            // A critter that falls in is worth one more point than a walker.
            _points++;
        }

        else
        {
            origin.y = targetHeight;

            if (_animator != null)
            {
                if (speed_scale == 0.0f)
                {
                    _animator.Play("Base.Idle");
                    _animator.speed = 1.0f;
                }

                else
                {
                    _animator.Play("Base.Walk");
                    _animator.speed = speed_scale;
                }
            }

            if (parachute != null)
            {
                // Storing the folded height lets the dying branch of Update compare against it
                // without moving a hidden parachute.
                _parachute = parachute.gameObject.transform.localPosition;
                _parachute.y = parachuteHeight.x;
                parachute.gameObject.SetActive(false);
            }

            goggles.SetActive(state == CritterState.Rolling);
        }

        // Kill hides every body part, so each Reset shows them again.
        for (int i = 0; i < bodyParts.Length; i++)
        {
            bodyParts[i].SetActive(true);
        }

        _collider.enabled = true;
        _state = state;
        _layer = layer;
        _speed = walkSpeed * speed_scale;
        _speedScale = speed_scale;
        _angle = 0.0f;
        _targetHeight = targetHeight;
        _timeSlowed = 0.0f;
        _blocked = false;

        // Setting the transform, the rigidbody and _position together makes the critter appear at
        // origin at once, and Update continues from there.
        transform.position = origin;
        _body.position = origin;
        _position = origin;
        // Hides the floating score left over from the previous Kill.
        scoreText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns false if the critter is already dying, so repeated hits count once. origin is used
    /// only when set_position is true, and bounces only when update_score is true.
    /// </summary>
    public bool Kill(Vector3 origin, int bounces, bool play_sound, bool update_score, bool set_position)
    {
        if (_state == CritterState.Dying)
        {
            return false;
        }

        // Called before the state changes, so the world learns whether the critter was still
        // falling.
        _world.UpdateHits(_state == CritterState.Falling);
        _state = CritterState.Dying;
        _timeout = 0.0f;

        if (_world.type == WorldType.Tutorial)
        {
            _world.tutorial.HitCritter();
        }

        // Disabling the collider stops further hits while the death plays out.
        _collider.enabled = false;

        for (int i = 0; i < bodyParts.Length; i++)
        {
            bodyParts[i].SetActive(false);
        }

        if (deathParticles != null)
        {
            if (set_position)
            {
                deathParticles.transform.position = origin;
            }

            // Particles are skipped only on mobile at low render quality.
            if (!Platform.IsMobilePlatform() || _settings.RenderQuality != QualityLevel.Low)
            {
                deathParticles.Play();
            }
        }

        SoundLevel sound = _settings.Sound;

        if (play_sound && sound != SoundLevel.None)
        {
            // Minimal sound uses its own clip set at a lower volume than the full set.
            if (sound == SoundLevel.Minimal)
            {
                AudioClip clip = deathMinimal[Random.Range(0, deathMinimal.Length)];
                _audioSource.PlayOneShot(clip, 0.35f);
            }

            else
            {
                AudioClip clip = deathSounds[Random.Range(0, deathSounds.Length)];
                _audioSource.PlayOneShot(clip, 0.5f);
            }
        }

        if (update_score)
        {
            // Example: a walker worth 1 point hit with 2 bounces shows "+3" with mix 0.5, so the
            // font size is halfway through scoreSize.
            _points += bounces;
            _scorePosition = Vector2.zero;
            _scoreTransform.anchoredPosition = _scorePosition;

            float mix = Mathf.Clamp(_points / 6.0f, 0.0f, 1.0f);

            scoreText.gameObject.SetActive(true);
            scoreText.text = string.Format("+{0}", _points);
            scoreText.fontSize = Mathf.Lerp(scoreSize.x, scoreSize.y, mix);
            _scoreColor = scoreColor.Evaluate(mix);
            scoreText.color = _scoreColor;

            _world.UpdateScore(_points);
        }

        return true;
    }

    // Cosmetics

    public void RandomizeOutfit()
    {
        Theme theme = _world.CurrentTheme;

        if (hat != null)
        {
            if (Random.value < theme.critterHatProbability)
            {
                hat.sharedMesh = theme.CritterHatMesh();
            }

            else
            {
                hat.sharedMesh = null;
            }
        }

        if (scarf != null)
        {
            if (Random.value < theme.critterScarfProbability)
            {
                scarf.sharedMesh = theme.CritterScarfMesh();
            }

            else
            {
                scarf.sharedMesh = null;
            }
        }

        if (boots.Length > 0)
        {
            Mesh mesh = null;

            if (Random.value < theme.critterBootProbability)
            {
                mesh = theme.CritterBootMesh();
            }

            for (int i = 0; i < boots.Length; i++)
            {
                boots[i].sharedMesh = mesh;
            }
        }
    }

    // Update is called once per frame

    private void Update()
    {
        // Freezes the animator and skips all movement whenever the world is missing or not
        // playing.
        if (_world == null || _world.State != WorldState.Playing)
        {
            if (_animator != null)
            {
                _animator.speed = 0.0f;
            }

            return;
        }

        // Example: with scoreFade 1, alpha is 0.75 after 0.25 s and stays at 0 after 1 s, while
        // the text keeps rising at scoreSpeed.
        if (_state == CritterState.Dying)
        {
            _timeout += Time.deltaTime;
            _scorePosition.y += Time.deltaTime * scoreSpeed;
            _scoreTransform.anchoredPosition = _scorePosition;

            float alpha = (scoreFade - _timeout) / scoreFade;

            if (alpha < 0.0f)
            {
                alpha = 0.0f;
            }

            _scoreColor.a = alpha;
            scoreText.color = _scoreColor;

            // The state stays Dying after release, so the critter needs a Reset before it is used
            // again.
            if (_timeout > _world.critters.dyingTimeout)
            {
                if (_world.type == WorldType.Tutorial)
                {
                    _world.tutorial.TimeoutCritter();
                }

                if (_pooled)
                {
                    _world.critters.ReleaseCritter(_layer);
                }

                else
                {
                    gameObject.SetActive(false);
                }

                if (_timeSlowed >= 15.0f)
                {
                    Platform.ReportAchievement(AchievementType.Sluggish);
                }
            }

            else if (parachute != null && _parachute.y + _position.y > parachuteHeight.x)
            {
                // Until the timeout, a dying critter's parachute sinks at 1.5 times the ditching
                // rate while its local y plus the critter's y is above the folded height.
                _parachute.y -= parachuteSpeed * Time.deltaTime * 1.5f;
                parachute.gameObject.transform.localPosition = _parachute;
            }

            return;
        }

        // Runs before the time-stop check, so a parachute keeps folding while time is stopped;
        // once it drops below the folded height, the state becomes Walking.
        if (_state == CritterState.WalkingDitching)
        {
            if (_parachute.y < parachuteHeight.x)
            {
                _state = CritterState.Walking;
                parachute.gameObject.SetActive(false);
            }

            else
            {
                _parachute.y -= parachuteSpeed * Time.deltaTime;
                parachute.gameObject.transform.localPosition = _parachute;
            }
        }

        // Stopping time freezes movement and animation, but dying and ditching still progress
        // above this point.
        if (_world.TimeStopped)
        {
            if (_animator != null)
            {
                _animator.speed = 0.0f;
            }

            return;
        }

        // Lowers the critter at fallSpeed without passing the target, and swings the parachute
        // back and forth between the two parachuteAngle limits, reversing at each one.
        if (_position.y > _targetHeight)
        {
            _position.y -= fallSpeed * Time.deltaTime;

            if (_position.y < _targetHeight)
            {
                _position.y = _targetHeight;
            }

            if (_parachuteAngleDirection)
            {
                _parachuteAngle += parachuteRotationSpeed * Time.deltaTime;

                if (_parachuteAngle > parachuteAngle.y)
                {
                    _parachuteAngle = parachuteAngle.y;
                    _parachuteAngleDirection = false;
                }
            }

            else
            {
                _parachuteAngle -= parachuteRotationSpeed * Time.deltaTime;

                if (_parachuteAngle < parachuteAngle.x)
                {
                    _parachuteAngle = parachuteAngle.x;
                    _parachuteAngleDirection = true;
                }
            }

            if (_animator != null)
            {
                _animator.speed = 0.5f;
            }

            parachute.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, _parachuteAngle);
        }

        else
        {
            if (_state == CritterState.Falling)
            {
                // The first frame at target height turns Falling into WalkingDitching, so the
                // parachute then folds away.
                _state = CritterState.WalkingDitching;

                if (_animator != null)
                {
                    if (_speedScale == 0.0f)
                    {
                        _animator.Play("Base.Idle");
                    }

                    else
                    {
                        _animator.Play("Base.Walk");
                    }
                }
            }

            // Local copies keep the puddle slowdown from changing the stored speed, so it ends
            // when the critter leaves the puddle.
            float speed = _speed;
            float speed_scale = _speedScale;

            if (_world.obstacles.CheckObstacle(ObstacleType.Puddle, _position.x))
            {
                // Example: speed 4, puddleSlow 0.5, no resistance gives 2, which is then capped at
                // puddleMaxSpeed.
                float slowdown = _world.obstacles.puddleSlow * (1.0f - slowResistance);
                float max_speed = _world.obstacles.puddleMaxSpeed / (1.0f - slowResistance);
                speed -= speed * slowdown;
                speed_scale -= speed_scale * slowdown;

                if (speed > max_speed)
                {
                    speed = max_speed;
                }

                _timeSlowed += Time.deltaTime;
            }

            if (_animator != null)
            {
                if (speed_scale <= 0.0f)
                {
                    _animator.speed = 1.0f;
                }

                else
                {
                    _animator.speed = speed_scale;
                }
            }

            // The wall check uses the next position; while it is blocked, the early return skips
            // the rigidbody write, so the critter stays in place.
            float position = _position.x + speed * Time.deltaTime;

            if (_checkSandwich && bird && _world.obstacles.CheckSandwich(_position.x))
            {
                Platform.ReportAchievement(AchievementType.ChickenSandwich);
                _checkSandwich = false;
            }

            if (_world.obstacles.CheckObstacle(ObstacleType.Wall, position)) // wall blocks movement
            {
                if (!_blocked)
                {
                    _blocked = true;

                    if (_animator != null)
                    {
                        _animator.Play("Base.Idle");
                    }
                }

                // Also skips the escape check, so a blocked critter can never reach the far side.
                return;
            }

            if (_blocked)
            {
                _blocked = false;

                if (_animator != null)
                {
                    _animator.Play("Base.Walk");
                }
            }

            _position.x = position;

            if (_state == CritterState.Rolling)
            {
                // Turns the distance moved into degrees, as if rolling on a radius of 2 units.
                _angle -= radians_to_degrees * speed * 0.5f * Time.deltaTime; // scale rolling animation relative to movement speed
            }
        }

        _body.position = _position;

        // Sets every body part to the same world rotation.
        if (_state == CritterState.Rolling)
        {
            for (int i = 0; i < bodyParts.Length; i++)
            {
                bodyParts[i].transform.rotation = Quaternion.Euler(0.0f, 0.0f, _angle);
            }
        }

        // The object is released or deactivated here without changing state, which stops its
        // Update.
        if (_position.x >= _world.size) // reached the other side
        {
            _world.UpdateLives(-1);

            if (_pooled)
            {
                _world.critters.ReleaseCritter(_layer);
            }

            else
            {
                gameObject.SetActive(false);
            }

            if (_world.type == WorldType.Tutorial)
            {
                _world.tutorial.EscapeCritter();
            }

            if (_timeSlowed >= 15.0f)
            {
                Platform.ReportAchievement(AchievementType.Sluggish);
            }
        }
    }

    /// <summary>
    /// scoreText must be assigned, because its RectTransform is cached here. A null _world keeps
    /// Update idle until Configure runs.
    /// </summary>
    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        _collider = GetComponent<Collider>();
        _body = GetComponent<Rigidbody>();
        _scoreTransform = scoreText.GetComponent<RectTransform>();

        _settings = Settings.Instance;

        _world = null;
        _layer = -1;
        _pooled = false;
        _checkSandwich = true;
    }
}

/// <summary>
/// Update handles Dying and WalkingDitching first; it treats falling by height, and Rolling adds
/// body rotation.
/// </summary>
public enum CritterState
{
    Walking,
    WalkingDitching,
    Falling,
    Rolling,
    Flying,
    Dying
}
