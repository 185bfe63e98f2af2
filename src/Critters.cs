using UnityEngine;
using UnityEngine.Pool;

public class Critters : MonoBehaviour
{
    [Header("Prefabs")]
    public GameObject[] critterPrefabs;
    public GameObject flierPrefab;
    public GameObject rollerPrefab;
    public GameObject jumperPrefab;
    public Mesh[] parachutes;

    public int poolSize; // maximum number of each critter type at a time (including falling critters)
    public int maxCount; // maximum number of critters that can be active at a time
    public float depth; // depth of each active critter lane

    [Header("Spawning")]
    public Vector2 fallHeight; // critters falling from the sky with parachutes
    public Vector2 fallPosition;
    public Vector2 fallPositionGain; // gain to fall position each level
    public Vector2 spawnRateBase; // min and max spawn time
    public Vector2 spawnRateGain; // increase to spawn time each level
    public Vector2 spawnRateLimit; // final min and max spawn time
    public Vector2 fallProbability; // probability a critter falls with parachute instead of spawning on ground
    public float fallProbabilityGain;

    [Header("Bonus Critters")]
    public Vector2Int bonusScoreRange; // score range that bonus critters spawn
    public Vector2 bonusRateBase;
    public Vector2 bonusRateGain;
    public Vector2 bonusRateLimit;
    public Vector2 bonusFlierHeight;

    [Header("Mechanics")]
    public float dyingTimeout; // time until critters split into pieces
    public Vector2 speedScaleBase; // min and max speed scaling additional to spawn-time scaling
    public Vector2 speedScaleGain;

    private World _world;
    private ObjectPool<Critter>[] _critterPools;
    private QuasiRandomInt _critterGenerator;
    private ActiveCritter[] _critters;
    private Flier _flier;
    private Critter _roller;
    private Jumper _jumper;
    private Vector2 _speedScale;
    private Vector2 _spawnRate;
    private float _spawnTimer;
    private Vector2 _bonusRate;
    private float _bonusTimer;
    private Vector2 _fallPosition;
    private float _fallProbability;
    private int _numActive;

    public void Configure(World world, bool rebuild)
    {
        _world = world;

        if (rebuild) // if rebuilding, update outfits to new theme if needed
        {
            for (int i = 0; i < maxCount; i++)
            {
                if (_critters[i].critter != null)
                {
                    _critters[i].critter.RandomizeOutfit();
                }
            }

            if (_flier.gameObject.activeSelf)
            {
                _flier.RandomizeOutfit();
            }

            if (_roller.gameObject.activeSelf)
            {
                _roller.RandomizeOutfit();
            }

            if (_jumper.gameObject.activeSelf)
            {
                _jumper.RandomizeOutfit();
            }
        }

        else // first-time configuration for new world
        {
            for (int i = 0; i < critterPrefabs.Length; i++) // spawn pools
            {
                ObjectPool<Critter> pool = CritterPrefabPool(i);

                for (int j = 0; j < poolSize; j++)
                {
                    GameObject critter = Instantiate(critterPrefabs[i]);
                    critter.transform.parent = transform;
                    Critter comp = critter.GetComponent<Critter>();
                    comp.Configure(_world, true);
                    // The pool's createFunc isn't used for this prewarm; releasing directly fills
                    // the pool's inactive stack and deactivates each object through OnRelease.
                    pool.Release(comp); // must release because this calls OnRelease
                }
            }

            GameObject flier_go = Instantiate(flierPrefab);
            flier_go.transform.parent = transform;
            _flier = flier_go.GetComponent<Flier>();
            _flier.Configure(_world);
            _flier.gameObject.SetActive(false);

            GameObject roller_go = Instantiate(rollerPrefab);
            roller_go.transform.parent = transform;
            _roller = roller_go.GetComponent<Critter>();
            _roller.Configure(_world, false);
            _roller.gameObject.SetActive(false);

            GameObject jumper_go = Instantiate(jumperPrefab);
            jumper_go.transform.parent = transform;
            _jumper = jumper_go.GetComponent<Jumper>();
            _jumper.Configure(_world);
            _jumper.gameObject.SetActive(false);
        }
    }

    public void Reset() // reset at beginning of level
    {
        _critterGenerator.Reset();

        _spawnRate = spawnRateBase;
        _speedScale = speedScaleBase;
        // The first spawn comes after a quarter of the minimum interval. For example, a base min
        // of 2 s gives 0.5 s.
        _spawnTimer = spawnRateBase.x * 0.25f; // spawn faster at beginning of level
        _bonusRate = bonusRateBase;
        _bonusTimer = bonusRateBase.x * 0.75f; // spawn faster at beginning of level
        _fallProbability = fallProbability.x;
        _fallPosition = fallPosition;

        // despawn all critters
        for (int i = 0; i < maxCount; i++)
        {
            if (_critters[i].critter != null)
            {
                ReleaseCritter(i);
                // ReleaseCritter already nulls the slot; this repeats it.
                _critters[i].critter = null;
            }
        }

        _flier.gameObject.SetActive(false);
        _roller.gameObject.SetActive(false);
        _jumper.gameObject.SetActive(false);
        // ReleaseCritter decrements _numActive for each critter, so it is set to zero after the
        // loop to reset the counter outright.
        _numActive = 0;
    }

    public void ReleaseCritter(int layer)
    {
        // The prefab index is stored per layer because the critter must go back to the pool it
        // came from; a wrong index would put it in another type's pool.
        CritterPrefabPool(_critters[layer].prefabIndex).Release(_critters[layer].critter);
        _critters[layer].critter = null;
        _critters[layer].prefabIndex = -1;
        _numActive--;
    }

    public void KillAll()
    {
        int killed = 0;

        for (int i = 0; i < maxCount; i++)
        {
            if (_critters[i].critter != null)
            {
                if (_critters[i].critter.Kill(Vector3.zero, 0, false, true, false))
                {
                    killed++;
                }
            }
        }

        if (_flier.gameObject.activeSelf)
        {
            if (_flier.Kill(0, false, true))
            {
                killed++;
            }
        }

        if (_roller.gameObject.activeSelf)
        {
            if (_roller.Kill(Vector3.zero, 0, false, true, false))
            {
                killed++;
            }
        }

        if (_jumper.gameObject.activeSelf)
        {
            if (_jumper.Kill(0, false, true))
            {
                killed++;
            }
        }

        // The achievement fires only when exactly one critter was alive to kill. Kill returns
        // false for critters already dying, so they don't count.
        if (killed == 1)
        {
            Platform.ReportAchievement(AchievementType.Overkill);
        }
    }

    public Critter SpawnCritter(int index, Vector3 origin, float speed, CritterState state)
    {
        ObjectPool<Critter> pool = CritterPrefabPool(index);

        // The prewarm releases poolSize critters the pool did not make, so its active count starts
        // at minus poolSize and reaches 0 once poolSize critters of this type are alive.
        if (pool.CountActive >= 0)
        {
            return null;
        }

        _numActive++;

        // Layer 0 is the fallback when no lane is free; this relies on callers checking _numActive
        // against maxCount before spawning.
        int layer = 0;
        for (int i = 0; i < maxCount; i++)
        {
            if (_critters[i].critter == null)
            {
                layer = i;
                break;
            }
        }

        // Each active critter gets its own depth lane so overlapping critters don't z-fight; for
        // example, with depth 0.1, layer 3 sits at z = 0.3.
        origin.z = layer * depth; // offset depth of active critters

        Critter critter = pool.Get();
        critter.Reset(origin, state, layer, speed);
        _critters[layer].critter = critter;
        _critters[layer].prefabIndex = index;

        return critter;
    }

    private ObjectPool<Critter> CritterPrefabPool(int index)
    {
        if (_critterPools[index] == null)
        {
            // Pools are created lazily and once per type. A pool beyond maxSize destroys extra
            // released objects through OnDestroy.
            _critterPools[index] = new ObjectPool<Critter>(() => // looks like there is a bug in Unity's pools causing object disabled state to not be restored; also extra OnGet calls
            {
                GameObject critter = Instantiate(critterPrefabs[index]);
                critter.transform.parent = transform;
                Critter comp = critter.GetComponent<Critter>();
                comp.Configure(_world, true);
                return comp;
            }, OnGet, OnRelease, OnDestroy, defaultCapacity: poolSize, maxSize: 100);
        }

        void OnGet(Critter critter)
        {
            critter.gameObject.SetActive(true);
        }

        void OnRelease(Critter critter)
        {
            critter.gameObject.SetActive(false);
        }

        void OnDestroy(Critter critter) // on pool limit exceeded?
        {
            Destroy(critter.gameObject);
        }

        return _critterPools[index];
    }

    private void SpawnBonus()
    {
        if (_world.Score < bonusScoreRange.x) // don't spawn early
        {
            return;
        }

        // Bonus critters don't use pools; each of the three is a single instance, and activeSelf
        // serves as its "alive" flag.
        if (_flier.gameObject.activeSelf || _roller.gameObject.activeSelf || _jumper.gameObject.activeSelf) // only one bonus critter at a time
        {
            return;
        }

        _bonusTimer -= Time.deltaTime;

        if (_bonusTimer <= 0.0f)
        {
            _bonusTimer = Random.Range(_bonusRate.x, _bonusRate.y);

            // spawn rate grows faster after reaching max bonus score

            bool fast = false;

            if (_world.Score < bonusScoreRange.y)
            {
                // Between the two scores, the chance of a fast (half-gain, no-spawn) round falls
                // linearly as the score rises. For example, at the midpoint of the range it is
                // about 50%.
                fast = _world.Score < Random.Range(bonusScoreRange.x, bonusScoreRange.y); // probabilistically
            }

            if (fast)
            {
                _bonusRate += bonusRateGain * 0.5f;
            }

            else
            {
                _bonusRate += bonusRateGain;
            }

            // Bonus limits are floors as well, which assumes bonusRateGain is negative so that the
            // intervals shrink.
            if (_bonusRate.x < bonusRateLimit.x)
            {
                _bonusRate.x = bonusRateLimit.x;
            }

            if (_bonusRate.y < bonusRateLimit.y)
            {
                _bonusRate.y = bonusRateLimit.y;
            }

            // A fast round resets the timer and still tightens the rate, but nothing spawns, so
            // the next attempt waits a whole new interval.
            if (fast) // sometimes skip spawning critters after reaching max score
            {
                return;
            }

            // spawn critters

            float speed = Random.Range(_speedScale.x, _speedScale.y);

            Vector3 origin = Vector3.zero;
            origin.x = -_world.size;
            // Bonus critters sit behind every regular lane, at maxCount * depth, so they never
            // share a lane's depth.
            origin.z = maxCount * depth; // reduce depth clipping

            float random = Random.value;

            // The three bonus types are roughly equally likely.
            if (random <= 0.333f) // jumper
            {
                _jumper.gameObject.SetActive(true);
                _jumper.Reset(origin, speed);
            }

            else if (random <= 0.666f) // flier
            {
                origin.y = Random.Range(bonusFlierHeight.x, bonusFlierHeight.y);
                _flier.gameObject.SetActive(true);
                _flier.Reset(origin, speed);
            }

            else // roller
            {
                _roller.gameObject.SetActive(true);
                _roller.Reset(origin, CritterState.Rolling, 0, speed);
            }
        }
    }

    private void FixedUpdate()
    {
        if (_world == null || _world.State != WorldState.Playing || _world.type == WorldType.Tutorial)
        {
            return;
        }

        if (_world.TimeStopped)
        {
            return;
        }

        SpawnBonus();

        _spawnTimer -= Time.deltaTime;

        // Spawning only waits on the timer while lanes are full, so once one frees up, the next
        // frame can spawn immediately with the timer already negative.
        if (_spawnTimer > 0.0f || _numActive >= maxCount)
        {
            return;
        }

        _fallProbability += fallProbabilityGain;
        if (_fallProbability > fallProbability.y)
        {
            _fallProbability = fallProbability.y;
        }

        _fallPosition += fallPositionGain;

        _spawnTimer = Random.Range(_spawnRate.x, _spawnRate.y);
        _spawnRate += spawnRateGain;

        if (_spawnRate.x < spawnRateLimit.x)
        {
            _spawnRate.x = spawnRateLimit.x;
        }

        // This keeps the random range non-empty after the min is clamped, so Random.Range never
        // gets max below min.
        if (_spawnRate.y <= _spawnRate.x)
        {
            _spawnRate.y = _spawnRate.x + 0.05f;
        }

        // Rates grow by spawnRateGain each spawn and are clamped against the limits. A negative
        // gain shortens intervals, so the limits act as floors. For example, base (2,4), gain
        // (-0.1,-0.2) and limit (0.5,1) reach (0.5,1) after about 15 spawns.
        if (_spawnRate.y < spawnRateLimit.y)
        {
            _spawnRate.y = spawnRateLimit.y;
        }

        CritterState state = CritterState.Walking;
        Vector3 origin = Vector3.zero;
        float speed = Random.Range(_speedScale.x, _speedScale.y);

        if (Random.value < _fallProbability)
        {
            state = CritterState.Falling;
            origin.x = Random.Range(_fallPosition.x, _fallPosition.y);
            origin.y = Random.Range(fallHeight.x, fallHeight.y);
        }

        else
        {
            origin.x = -_world.size;
        }

        int index;

        do
        {
            index = _critterGenerator.Generate();
        }
        while (SpawnCritter(index, origin, speed, state) == null);

        _speedScale += speedScaleGain;
    }

    private void Awake()
    {
        _critterPools = new ObjectPool<Critter>[critterPrefabs.Length];
        _critters = new ActiveCritter[maxCount];

        for (int i = 0; i < maxCount; i++)
        {
            _critters[i].critter = null;
        }

        // All types start equally likely. For example, 4 prefabs give 0.25 each.
        _critterGenerator = new QuasiRandomInt(critterPrefabs.Length, 0.2f);
        float probability_initial = 1.0f / critterPrefabs.Length;

        for (int i = 0; i < critterPrefabs.Length; i++)
        {
            // The generator is created here with an initial probability for each type; Reset at
            // level start restores these.
            _critterGenerator.SetInitial(i, probability_initial);
        }

        _numActive = 0; // don't call Reset in Awake so we don't randomize the world on startup
    }
}

public struct ActiveCritter
{
    public Critter critter;
    public int prefabIndex;
}
