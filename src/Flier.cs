/*
 * A critter that flies in a straight line along x and is removed in one of two ways: it is killed,
 * or it reaches the world's size and costs a life. Configure must supply the world before Reset,
 * because Awake clears it and Reset reads the world's theme to pick the outfit. Kill hides the
 * body, disables the collider, plays particles and a sound, and reports the hit and score to the
 * world. Update then raises and fades the score popup until the dying timeout deactivates the
 * object. In tutorial worlds each hit, timeout and escape is also reported to the tutorial.
 */
using UnityEngine;
using TMPro;

public class Flier : MonoBehaviour {
    [Header("Mechanics")]
    public float flySpeed;

    [Header("Components")]
    public MeshFilter hat;
    public MeshFilter scarf;
    public GameObject[] bodyParts;
    public ParticleSystem deathParticles;

    [Header("Scoring")]
    public TextMeshProUGUI scoreText;
    public Vector2 scoreSize;
    public Gradient scoreColor;
    public float scoreSpeed;
    public float scoreFade;
    public int points;

    [Header("Sounds")]
    public AudioClip[] deathSounds;
    public AudioClip[] deathMinimal;

    private Animator _animator;
    private AudioSource _audioSource;
    private Collider _collider;
    private RectTransform _scoreTransform;
    private Rigidbody _body;
    private Settings _settings;
    private World _world;
    private CritterState _state;

    private Vector3 _position;

    private Vector2 _scorePosition;
    private Color _scoreColor;

    private float _timeout;
    private float _speed;
    private float _speedScale;

    /// <summary>
    /// Must run after Awake, which sets _world to null, and before Reset or RandomizeOutfit, which
    /// read the world's theme.
    /// </summary>
    public void Configure(World world) {
        _world = world;
    }

    /// <summary>
    /// Restores what Kill turned off, meaning the body parts, collider and hidden score, and
    /// returns the state to Flying.
    /// </summary>
    public void Reset(Vector3 origin, float speed_scale) {
        RandomizeOutfit();

        _animator.Play("Base.Fly");
        _animator.speed = speed_scale;

        foreach(GameObject obj in bodyParts) {
            obj.SetActive(true);
        }
        _collider.enabled = true;

        _state = CritterState.Flying;
        // One scale drives both travel and wing beat; flySpeed 2 with speed_scale 1.5 moves 3
        // units per second with the animation at 1.5x.
        _speed = flySpeed * speed_scale;
        _speedScale = speed_scale;

        // Transform, rigidbody and the cached _position are set together because Update writes
        // only _position into the body, so a stale cache would snap the critter back.
        transform.position = origin;
        _body.position = origin;
        _position = origin;

        scoreText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns false for a critter already dying, so a second hit neither scores nor replays
    /// effects; bounces are added to the base points.
    /// </summary>
    public bool Kill(int bounces, bool play_sound, bool update_score) {
        if(_state == CritterState.Dying) {
            return false;
        }

        _state = CritterState.Dying;
        _timeout = 0;
        if(_world.type == WorldType.Tutorial) {
            _world.tutorial.HitCritter();
        }

        // With the collider off, nothing can hit the invisible critter while its popup plays.
        _collider.enabled = false;

        foreach(GameObject obj in bodyParts) {
            obj.SetActive(false);
        }

        if(deathParticles != null) {
            // Particles are skipped only on mobile platforms at Very_Low quality.
            if(!Platform.IsMobilePlatform() || (_settings.RenderQuality != QualityLevel.Very_Low)) {
                deathParticles.Play();
            }
        }

        SoundLevel sound = _settings.Sound;

        if(play_sound && (sound != SoundLevel.None)) {
            if(sound == SoundLevel.Minimal) {
                AudioClip sound_death = deathMinimal[Random.Range(0, deathMinimal.Length)];
                _audioSource.PlayOneShot(sound_death, 0.35f);
            } else {
                AudioClip sound_death = deathSounds[Random.Range(0, deathSounds.Length)];
                _audioSource.PlayOneShot(sound_death, 0.5f);
            }
        }

        // The hit is reported whether or not update_score adds points.
        _world.UpdateHits(false);

        if(update_score) {
            int sum = points + bounces;

            // The popup starts at its anchor each time; Update then moves it upward from there.
            _scoreTransform.anchoredPosition = _scorePosition = Vector2.zero;

            // A score of 6 or more reaches the top of the size and colour ranges; points 2 plus
            // bounces 1 gives 3, f 0.5, a font size halfway between scoreSize.x and scoreSize.y,
            // and the gradient's midpoint colour.
            float f = Mathf.Clamp((float)sum / 6, 0, 1);

            scoreText.gameObject.SetActive(true);
            scoreText.text = string.Format("+{0}", sum);
            scoreText.fontSize = Mathf.Lerp(scoreSize.x, scoreSize.y, f);
            scoreText.color = _scoreColor = scoreColor.Evaluate(f);

            _world.UpdateScore(sum);
        }

        return true;
    }

    public void RandomizeOutfit() {
        Theme theme = _world.CurrentTheme;

        if(hat != null) {
            if(Random.value < theme.critterHatProbability) {
                hat.sharedMesh = theme.CritterHatMesh();
            } else {
                hat.sharedMesh = null;
            }
        }

        if(scarf != null) {
            if(Random.value < theme.critterScarfProbability) {
                scarf.sharedMesh = theme.CritterScarfMesh();
            } else {
                scarf.sharedMesh = null;
            }
        }
    }

    private void Update() {
        if((_world == null) || (_world.State != WorldState.Playing)) {
            _animator.speed = 0;
            return;
        }

        // The wing beat is restored every frame in play, undoing the freeze applied while paused
        // or time-stopped.
        _animator.speed = _speedScale;

        // The dying branch runs before the time-stop check, so the popup keeps rising and fading
        // while time is stopped.
        if(_state == CritterState.Dying) {
            _timeout += Time.deltaTime;

            _scorePosition.y += Time.deltaTime * scoreSpeed;
            _scoreTransform.anchoredPosition = _scorePosition;

            // Alpha falls linearly to 0 over scoreFade seconds; with scoreFade 1 and 0.25 s
            // elapsed it is 0.75. Deactivation is timed separately by dyingTimeout.
            float f = (scoreFade - _timeout) / scoreFade;
            if(f < 0) {
                f = 0;
            }

            _scoreColor.a = f;
            scoreText.color = _scoreColor;

            if(_timeout > _world.critters.dyingTimeout) {
                if(_world.type == WorldType.Tutorial) {
                    _world.tutorial.TimeoutCritter();
                }

                gameObject.SetActive(false);
            }

            return;
        }

        // A time stop freezes only living critters, both their movement and their wing beat.
        if(_world.TimeStopped) {
            _animator.speed = 0;
            return;
        }

        _position.x += _speed * Time.deltaTime;
        _body.position = _position;

        // Crossing the world's size counts as an escape, costs one life and removes the critter.
        if(_position.x >= _world.size) {
            _world.UpdateLives(-1);
            
            if(_world.type == WorldType.Tutorial) {
                _world.tutorial.EscapeCritter();
            }

            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// scoreText must be assigned in the Inspector, since its RectTransform is fetched here.
    /// </summary>
    private void Awake() {
        _animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        _collider = GetComponent<Collider>();
        _body = GetComponent<Rigidbody>();
        _scoreTransform = scoreText.GetComponent<RectTransform>();

        _settings = Settings.Instance;

        _world = null;
    }
}
