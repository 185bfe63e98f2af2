/*
 * A critter that advances by hops. It spawns 5 units above targetHeight and falls in, then
 * alternates between standing at that height for jumpDelay seconds and jumping with vertical speed
 * baseSpeed.y. It moves along x only while airborne. Killing, the score popup, the outfit and
 * escapes work as in Flier, with the same Configure-then-Reset order. The differences are that the
 * hit is reported first, the boots are chosen together, and the animation speed is not scaled.
 */
using UnityEngine;
using TMPro;

public class Jumper : MonoBehaviour {
    [Header("Mechanics")]
    public Vector2 baseSpeed;
    public float jumpDelay;
    public float landThreshold;
    public float gravity;
    public float targetHeight;

    [Header("Components")]
    public MeshFilter hat;
    public MeshFilter scarf;
    public MeshFilter[] boots;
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
    private float _fallSpeed;

    private Vector2 _scorePosition;
    private Color _scoreColor;

    private Vector2 _speed;
    private float _timeout;
    private float _delay;
    private float _targetHeight;

    public void Configure(World world) {
        _world = world;
    }

    public void Reset(Vector3 origin, float speed_scale) {
        RandomizeOutfit();

        // Whatever y origin carries, the critter lands at targetHeight.
        origin.y = targetHeight;

        _animator.Play("Base.Jump");
        // Only horizontal speed is scaled by speed_scale; the animation always plays at normal
        // speed.
        _animator.speed = 1;

        foreach(GameObject obj in bodyParts) {
            obj.SetActive(true);
        }
        _collider.enabled = true;

        // The state starts as Falling because the critter begins above its target height.
        _state = CritterState.Falling;
        _speed.x = baseSpeed.x * speed_scale;
        _speed.y = baseSpeed.y;
        _delay = jumpDelay;
        // While alive, _timeout counts down the wait between hops; Kill resets it to 0 and it then
        // counts up for the popup.
        _timeout = _delay;
        _targetHeight = targetHeight;

        transform.position = origin;
        _body.position = origin;
        _position = origin;
        // The 5-unit drop begins at half the jump speed rather than from rest.
        _position.y += 5;
        _fallSpeed = baseSpeed.y * 0.5f;

        scoreText.gameObject.SetActive(false);
    }

    public bool Kill(int bounces, bool play_sound, bool update_score) {
        if(_state == CritterState.Dying) {
            return false;
        }

        // The hit is reported as soon as the duplicate check passes, before the state changes.
        _world.UpdateHits(false);

        _state = CritterState.Dying;
        _timeout = 0;
        if(_world.type == WorldType.Tutorial) {
            _world.tutorial.HitCritter();
        }

        _collider.enabled = false;

        foreach(GameObject obj in bodyParts) {
            obj.SetActive(false);
        }

        if(deathParticles != null) {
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
        
        if(update_score) {
            int sum = points + bounces;

            _scoreTransform.anchoredPosition = _scorePosition = Vector2.zero;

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

        // All boots share a single roll, so the feet wear the same mesh or none.
        if(boots.Length > 0) {
            Mesh sharedMesh = null;
            if(Random.value < theme.critterBootProbability) {
                sharedMesh = theme.CritterBootMesh();
            }

            for(int i = 0; i < boots.Length; ++i) {
                boots[i].sharedMesh = sharedMesh;
            }
        }
    }

    private void Update() {
        if((_world == null) || (_world.State != WorldState.Playing)) {
            _animator.speed = 0;
            return;
        }

        _animator.speed = 1;

        if(_state == CritterState.Dying) {
            _timeout += Time.deltaTime;

            _scorePosition.y += Time.deltaTime * scoreSpeed;
            _scoreTransform.anchoredPosition = _scorePosition;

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

        if(_world.TimeStopped) {
            _animator.speed = 0;
            return;
        }

        if(_position.y > _targetHeight) {
            // Land plays once, on the frame _fallSpeed goes from above landThreshold to below it.
            bool fall_shallow = _fallSpeed > landThreshold;
            _fallSpeed += gravity * Time.deltaTime;
            if(fall_shallow && (_fallSpeed < landThreshold)) {
                _animator.Play("Base.Land");
            }
            _position.y += _fallSpeed * Time.deltaTime;
            // Clamping to exactly the target height lets the grounded branch run on the next
            // frame.
            if(_position.y < _targetHeight) {
                _position.y = _targetHeight;
            }
            // Horizontal progress happens only in the air.
            _position.x += _speed.x * Time.deltaTime;
        } else {
            if(_state == CritterState.Falling) {
                _state = CritterState.Walking;
            }

            // The critter waits about jumpDelay seconds on the ground, for example 0.5 s, before
            // the next hop.
            _timeout -= Time.deltaTime;
            if(_timeout < 0) {
                _state = CritterState.Falling;
                _animator.Play("Base.Jump");
                _fallSpeed = _speed.y;
                // The small lift puts y above the target so the next frame takes the airborne
                // branch instead of landing at once.
                _position.y += 0.1f;
                _position.x += 0.1f;
                _timeout = _delay;
            }
        }

        _body.position = _position;

        // Escaping costs a life as in Flier; here the object is deactivated before the tutorial is
        // told.
        if(_position.x >= _world.size) {
            _world.UpdateLives(-1);
            gameObject.SetActive(false);
            if(_world.type == WorldType.Tutorial) {
                _world.tutorial.EscapeCritter();
            }
        }
    }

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
