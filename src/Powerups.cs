/*
 * Spawns powerups at random times and places during play and recycles them through one pool per
 * type. FixedUpdate waits out a random timeout, then rolls a small chance each step, picks a type
 * with QuasiRandomInt so recent types are less likely, and calls SpawnPowerup, which puts the
 * powerup in the first free slot. That slot index is how each Powerup later asks ReleasePowerup to
 * return it. Reset clears all slots and the generator between games.
 */
using System;
using UnityEngine;
using UnityEngine.Pool;

public class Powerups : MonoBehaviour
{
    public PowerupDefinition[] definitions;
    public int poolSize;
    public Vector2 spawnX;
    public Vector2 spawnY;
    public float depth;
    public Vector2 spawnTimeout;
    public float probability;
    public int maxCount;

    private World _world;
    private ObjectPool<Powerup>[] _pools;
    private Powerup[] _powerups;
    private QuasiRandomInt _generator;
    private float _timeout;
    private int _numActive;

    public void Configure(World world)
    {
        _world = world;
        // Three pools are built, indexed like PowerupType values; ReleasePowerup returns each
        // powerup to the pool that matches its type field.
        _pools = new ObjectPool<Powerup>[3];
        for (var i = 0; i < _pools.Length; i++) {
            _pools[i] = CreatePool(i);
        }
    }

    public void Reset()
    {
        _generator.Reset();
        for (var i = 0; i < maxCount; i++) {
            if (_powerups[i] != null) {
                ReleasePowerup(i);
                _powerups[i] = null;
            }
        }
        _numActive = 0;
        _timeout = UnityEngine.Random.Range(spawnTimeout.x, spawnTimeout.y);
    }

    public void SpawnPowerup(int index, Vector3 position)
    {
        var pool = _pools[index];
        // When that type's pool already has poolSize powerups active, the spawn is skipped.
        if (pool.CountActive >= poolSize) {
            return;
        }
        var layer = 0;
        for (var i = 0; i < maxCount; i++) {
            if (_powerups[i] == null) {
                layer = i;
                break;
            }
        }
        position.z = depth;
        var powerup = pool.Get();
        powerup.Reset(position, layer);
        _powerups[layer] = powerup;
        _numActive += 1;
    }

    public void ReleasePowerup(int layer)
    {
        var powerup = _powerups[layer];
        _pools[(int)powerup.type].Release(powerup);
        _powerups[layer] = null;
        _numActive -= 1;
    }

    private void FixedUpdate()
    {
        if (_world == null || _world.State != WorldState.Playing || _world.type == WorldType.Tutorial) {
            return;
        }
        if (_numActive >= maxCount) {
            return;
        }
        // On the step where the timeout runs out, no roll happens; rolling starts on the next
        // step.
        if (_timeout > 0.0f) {
            _timeout -= Time.deltaTime;
            return;
        }
        // The per-step chance is probability times the step: probability 0.5 with a 0.02 s step
        // gives 1% per step, about one spawn every two seconds once waiting ends.
        if (UnityEngine.Random.value > probability * Time.deltaTime) {
            return;
        }
        _timeout = UnityEngine.Random.Range(spawnTimeout.x, spawnTimeout.y);
        var index = _generator.Generate();
        var position = Vector3.zero;
        position.x = UnityEngine.Random.Range(spawnX.x, spawnX.y);
        position.y = UnityEngine.Random.Range(spawnY.x, spawnY.y);
        SpawnPowerup(index, position);
    }

    private ObjectPool<Powerup> CreatePool(int type)
    {
        void OnGet(Powerup powerup)
        {
            powerup.gameObject.SetActive(true);
        }

        void OnRelease(Powerup powerup)
        {
            powerup.gameObject.SetActive(false);
        }

        void OnDestroy(Powerup powerup)
        {
            Destroy(powerup.gameObject);
        }

        Powerup Factory()
        {
            var go = Instantiate(definitions[type].prefab);
            go.transform.parent = transform;
            var powerup = go.GetComponent<Powerup>();
            powerup.Configure(_world);
            return powerup;
        }
        var pool = new ObjectPool<Powerup>(Factory, OnGet, OnRelease, OnDestroy, true, poolSize, 100);
        for (var i = 0; i < poolSize; i++) {
            pool.Release(Factory());
        }
        return pool;
    }

    private void Awake()
    {
        _numActive = 0;
        _powerups = new Powerup[maxCount];
        // Every type starts with equal weight, 1 divided by the number of definitions; 0.3 is the
        // weight gained on each miss.
        _generator = new QuasiRandomInt(definitions.Length, 0.3f);
        var v = 1.0f / definitions.Length;
        for (var i = 0; i < definitions.Length; i++) {
            _generator.SetInitial(i, v);
        }
    }
}

[Serializable]
public class PowerupDefinition
{
    public GameObject prefab;
}
