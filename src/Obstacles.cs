/*
 * Tracks ground obstacles along x in half-unit cells and holds the live ones in 64 slots.
 * SpawnObstacle marks every cell an obstacle's type covers, adds walls to a separate wall tally at
 * their centre cell, and places a pooled Obstacle in a free slot. ReleaseObstacle undoes both
 * tallies and returns the obstacle to its pool. CheckObstacle and CheckSandwich read the tallies.
 * Configure builds the tallies and one prewarmed pool per type and must run before any spawn.
 */
using UnityEngine;
using UnityEngine.Pool;

public class Obstacles : MonoBehaviour
{
    [Header("Puddles")]
    public float puddleMaxSpeed;
    public float puddleSlow;

    [Header("Walls")]
    public int sandwichWidth;

    [Header("Obstacles")]
    public ObstacleDefinition[] definitions;
    public int poolSize;

    private World _world;
    private ObjectPool<Obstacle>[] _pools;
    private ActiveObstacle[] _obstacles;
    private int[] _sandwich;
    /// <summary>
    /// Per type and per cell, how many live obstacles cover that cell; overlapping obstacles each
    /// add one.
    /// </summary>
    private int[,] _counts;
    private int _countResolution;

    public void Configure(World world, bool rebuild)
    {
        _world = world;
        // Four cells per unit of size, covering x from -size to +size in half-unit cells; size 10
        // gives 40 cells.
        _countResolution = world.size * 4;
        // The first dimension is the obstacle type.
        _counts = new int[(int)ObstacleType.Count, _countResolution];
        _sandwich = new int[_countResolution];
        for (var i = 0; i < (int)ObstacleType.Count; i++) {
            for (var j = 0; j < _countResolution; j++) {
                _counts[i, j] = 0;
            }
        }
        for (var i = 0; i < _countResolution; i++) {
            _sandwich[i] = 0;
        }
        _pools = new ObjectPool<Obstacle>[(int)ObstacleType.Count];
        for (var i = 0; i < _pools.Length; i++) {
            _pools[i] = CreatePool(i);
        }
    }

    /// <summary>
    /// Releases every occupied slot, then zeroes both tallies.
    /// </summary>
    public void Reset()
    {
        for (var i = 0; i < _obstacles.Length; i++) {
            if (_obstacles[i].obstacle != null) {
                ReleaseObstacle(i);
                _obstacles[i].obstacle = null;
            }
        }
        for (var i = 0; i < (int)ObstacleType.Count; i++) {
            for (var j = 0; j < _countResolution; j++) {
                _counts[i, j] = 0;
            }
        }
        for (var i = 0; i < _countResolution; i++) {
            _sandwich[i] = 0;
        }
    }

    public bool CheckObstacle(ObstacleType type, float x)
    {
        var t = (int)type;
        // The cell is (x + size) * 2 truncated toward zero: with size 10, x = -3.2 gives cell 13.
        // Values just below -size still land in cell 0, and anything beyond the range counts as
        // clear.
        var index = (int)((x + _world.size) * 2);
        if (index < 0 || index >= _countResolution) {
            return false;
        }
        return _counts[t, index] > 0;
    }

    /// <summary>
    /// True when the cell holds two or more walls, when walls lie on both sides within
    /// sandwichWidth - 1 cells, or when the cell holds a wall and another lies on either side. With
    /// sandwichWidth 3 and walls at cells 5 and 7, cell 6 is true on the first step. With
    /// sandwichWidth 1 or less, only the two-walls case applies.
    /// </summary>
    public bool CheckSandwich(float x)
    {
        var index = (int)((x + _world.size) * 2);
        if (index < 0 || index >= _countResolution) {
            return false;
        }
        if (_sandwich[index] > 1) {
            return true;
        }
        var spot = _sandwich[index] > 0;
        var left = false;
        var right = false;
        for (var i = 1; i < sandwichWidth; i++) {
            if (index - i >= 0) {
                left |= _sandwich[index - i] > 0;
            }
            if (index + i < _countResolution) {
                right |= _sandwich[index + i] > 0;
            }
            if (left & right) {
                return true;
            }
            if ((left | right) & spot) {
                return true;
            }
        }
        return false;
    }

    public void SpawnObstacle(ObstacleType type, float x)
    {
        var t = (int)type;
        var index = (int)((x + _world.size) * 2);
        // thickness gives inclusive cell offsets from the origin: (-1, 1) at cell 13 marks cells
        // 12, 13 and 14. Cells outside the range are skipped.
        for (var i = definitions[t].thickness.x; i <= definitions[t].thickness.y; i++) {
            var cell = index + i;
            if (cell >= 0 && cell < _countResolution) {
                _counts[t, index + i] += 1;
            }
        }
        // Only walls feed the wall tally, and only at their origin cell.
        if (index >= 0 && index < _countResolution && type == ObstacleType.Wall) {
            _sandwich[index] += 1;
        }
        // If all 64 layers are full, the obstacle in layer 0 is released to make room, so it can
        // no longer release the new one.
        var layer = 0;
        for (var i = 0; i < _obstacles.Length; i++) {
            if (_obstacles[i].obstacle == null) {
                layer = i;
                break;
            }
        }
        if (_obstacles[layer].obstacle != null) {
            ReleaseObstacle(layer);
        }
        var obstacle = _pools[t].Get();
        obstacle.Reset(x, definitions[t].depth, definitions[t].duration, layer);
        _obstacles[layer].obstacle = obstacle;
        _obstacles[layer].origin = index;
    }

    /// <summary>
    /// Expects a slot that holds an obstacle. It removes that obstacle's marks using the origin
    /// stored at spawn, so the tallies stay matched with SpawnObstacle.
    /// </summary>
    public void ReleaseObstacle(int layer)
    {
        var obstacle = _obstacles[layer].obstacle;
        var origin = _obstacles[layer].origin;
        var t = (int)obstacle.type;
        for (var i = definitions[t].thickness.x; i <= definitions[t].thickness.y; i++) {
            var index = origin + i;
            if (index >= 0 && index < _countResolution) {
                _counts[t, origin + i] -= 1;
            }
        }
        if (origin >= 0 && origin < _countResolution) {
            if (obstacle.type == ObstacleType.Wall) {
                _sandwich[origin] -= 1;
            }
        }
        _pools[t].Release(_obstacles[layer].obstacle);
        _obstacles[layer].obstacle = null;
    }

    private ObjectPool<Obstacle> CreatePool(int type)
    {
        void OnGet(Obstacle obstacle)
        {
            obstacle.gameObject.SetActive(true);
        }

        void OnRelease(Obstacle obstacle)
        {
            obstacle.gameObject.SetActive(false);
        }

        void OnDestroy(Obstacle obstacle)
        {
            Destroy(obstacle.gameObject);
        }

        Obstacle Factory()
        {
            var go = Instantiate(definitions[type].prefab);
            go.transform.parent = transform;
            var obstacle = go.GetComponent<Obstacle>();
            obstacle.Configure(_world);
            return obstacle;
        }
        // The pool keeps at most 100 inactive obstacles and destroys any extras. The loop prewarms
        // poolSize inactive instances that are parented here and given the world, so _world must
        // already be set.
        var pool = new ObjectPool<Obstacle>(Factory, OnGet, OnRelease, OnDestroy, true, poolSize, 100);
        for (var i = 0; i < poolSize; i++) {
            pool.Release(Factory());
        }
        return pool;
    }

    private void Awake()
    {
        _obstacles = new ActiveObstacle[64];
    }
}

[System.Serializable]
public class ObstacleDefinition
{
    public GameObject prefab;
    public Vector2Int thickness;
    public float depth;
    public float duration;
}

public struct ActiveObstacle
{
    public Obstacle obstacle;
    public int origin;
}
