/*
 * Moves and draws a set of cloud meshes spread across x within plus or minus (world size +
 * xBuffer), each with its own material copy colored by depth from the theme's gradient. Configure
 * creates the clouds or, when rebuilding, keeps existing ones and only recolors them. Update
 * advances them unless the world is over or time is stopped, respawning a cloud at the left bound
 * once it passes the right one, and LateUpdate draws each at the transform Update last computed.
 */
using UnityEngine;

public class Clouds : MonoBehaviour
{
    [Header("Generation")]
    public float xBuffer;
    public Vector2 zRange;

    [Header("Rendering")]
    public Material material;
    public Mesh[] meshes;

    private World _world;
    private CloudLayer[] _clouds;
    private int _varColor;
    private float _range;
    public void Configure(World world, bool rebuild)
    {
        _world = world;

        _range = _world.size + xBuffer;

        // Starts over when there are no clouds yet or no rebuild is asked for; otherwise old
        // clouds keep mesh, place, size and speed and only take the new theme's color.
        if (_clouds == null || !rebuild)
        {
            _clouds = new CloudLayer[_world.CurrentTheme.cloudCount];
            for(int c = 0; c < _clouds.Length; c++)
            {
                // Each cloud's RenderParams points at its own Material copy, so SetColor on one
                // cloud leaves the others and the asset unchanged.
                _clouds[c].render = new RenderParams(material);
                _clouds[c].render.material = new Material(material);
                _clouds[c].render.receiveShadows = false;
                _clouds[c].render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                Generate(c, false);
            }
        }
        else
        {
            CloudLayer[] prior = _clouds;
            _clouds = new CloudLayer[_world.CurrentTheme.cloudCount];
            for(int c = 0; c < prior.Length; c++)
            {
                // With fewer clouds in the new theme, copying stops at the new count and the
                // method ends, since there is nothing to add.
                if(c >= _world.CurrentTheme.cloudCount)
                {
                    return;
                }
                _clouds[c].render = prior[c].render;
                _clouds[c].mesh = prior[c].mesh;
                _clouds[c].transform = prior[c].transform;
                _clouds[c].position = prior[c].position;
                _clouds[c].scale = prior[c].scale;
                _clouds[c].speed = prior[c].speed;
                GenerateColor(c);
            }

            for(int c = prior.Length; c < _clouds.Length; c++)
            {
                _clouds[c].render = new RenderParams(material);
                _clouds[c].render.material = new Material(material);
                _clouds[c].render.receiveShadows = false;
                _clouds[c].render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

                Generate(c, false);
            }
        }
    }
    private void Update()
    {
        if(_world == null || _world.State == WorldState.Over)
        {
            // Frozen!
            return;
        }

        if(_world.TimeStopped)
        {
            // Freeze!
            return;
        }

        for(int c = 0; c < _clouds.Length; c++)
        {
            _clouds[c].position.x += _clouds[c].speed * Time.deltaTime;
            // Past the right bound, the cloud is rebuilt with a new mesh, height, depth, speed and
            // scale, entering at -_range.
            if(_clouds[c].position.x > _range)
            {
                Generate(c, true);
            }

            _clouds[c].transform = Matrix4x4.TRS(_clouds[c].position, Quaternion.identity, _clouds[c].scale);
        }
    }
    private void LateUpdate()
    {
        for (int c = 0; c < _clouds.Length; c++)
        {
            Graphics.RenderMesh(ref _clouds[c].render, _clouds[c].mesh, 0, _clouds[c].transform);
        }
    }
    private void Generate(int index, bool regenerate)
    {
        Theme theme = _world.CurrentTheme;
        _clouds[index].mesh = meshes[UnityEngine.Random.Range(0, meshes.Length)];

        // Randomize Position
        if (regenerate)
        {
            // Respawns start at the left bound; a first placement can be anywhere across the
            // range.
            _clouds[index].position.x = -_range;
        }
        else
        {
            _clouds[index].position.x = UnityEngine.Random.Range(-_range, _range);
        }
        _clouds[index].position.y = UnityEngine.Random.Range(theme.cloudRange.x, theme.cloudRange.y);
        _clouds[index].position.z = UnityEngine.Random.Range(zRange.x, zRange.y);

        // Randomize Speed
        _clouds[index].speed = UnityEngine.Random.Range(theme.cloudSpeed.x, theme.cloudSpeed.y);

        // Set Scale
        _clouds[index].scale = Vector3.one * UnityEngine.Random.Range(theme.cloudScale.x, theme.cloudScale.y);

        GenerateColor(index);
    }
    private void GenerateColor(int index)
    {
        // Normalizes depth to 0..1 across zRange: with zRange 10 to 30, a cloud at z 15 gets 0.25.
        float cRange = (_clouds[index].position.z - zRange.x) / (zRange.y - zRange.x);
        _clouds[index].render.material.SetColor(_varColor, _world.CurrentTheme.cloudGradient.Evaluate(cRange));
    }

    private struct CloudLayer
    {
        public RenderParams render;
        public Mesh mesh;
        public Matrix4x4 transform;
        public Vector3 position;
        public Vector3 scale;
        public float speed;
    }

    private void Awake()
    {
        // Configure reaches this ID through GenerateColor, so Awake must run first.
        _varColor = Shader.PropertyToID("_Color");
    }
}
