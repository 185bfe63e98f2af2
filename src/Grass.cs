/*
 * Draws a theme's grass or flowers as a single GPU-instanced batch of one mesh. Configure sets the
 * instance count from the theme, scales it by a per-quality factor (a separate table on mobile),
 * allocates the transform and colour arrays, and picks the mesh and material for the quality
 * level. Reset then fills those arrays through Generate, scattering clusters of instances around
 * random x positions. LateUpdate draws the arrays every frame. Awake must run before Configure,
 * and Configure before Reset; when the scaled count is zero, nothing is generated or drawn.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class Grass : MonoBehaviour {
    [Header("Geometry")]
    public float width;
    public Vector2 rotation;
    public float zDepth;

    [Header("Render")]
    public Material materialNormal;
    public Material materialLow;
    public Mesh[] mesh;

    /// <summary>
    /// These arrays, mesh, clusterSizeScale and clusterRadiusScale are indexed by
    /// (int)QualityLevel, so each needs an entry for every quality level.
    /// </summary>
    public float[] qualityScale;
    public float[] qualityScaleMobile;

    public float[] clusterSizeScale;
    public float[] clusterRadiusScale;

    private Settings _settings;
    private World _world;
    private Matrix4x4[] _transforms;
    private Vector4[] _colors;
    private RenderParams _renderParams;
    private MaterialPropertyBlock _materialProperties;
    private Mesh _mesh;
    private int _foliageCount;
    private int _varColor;
    private int _varColors;

    public void Configure(World world, FoliageType type, bool rebuild) {
        _world = world;
        
        if(type == FoliageType.Grass) {
            _foliageCount = world.CurrentTheme.grassCount;
        } else {
            _foliageCount = world.CurrentTheme.flowerCount;
        }
        
        QualityLevel quality = _settings.RenderQuality;

        float scale = qualityScale[(int)quality];
        
        if(Platform.IsMobilePlatform()) {
            scale = qualityScaleMobile[(int)quality];
        }
        
        // A theme count of 400 at scale 0.5 gives 200 instances; the cast truncates, so a product
        // below 1 yields 0.
        _foliageCount = (int)(_foliageCount * scale);

        if(_foliageCount == 0) {
            return;
        }

        _materialProperties = new MaterialPropertyBlock();
        // The property block rides on the render params, so the colours Generate writes into it
        // reach every draw.
        _renderParams.matProps = _materialProperties;
        bool low = (quality == QualityLevel.Very_Low);

        _transforms = new Matrix4x4[_foliageCount];
        _colors = new Vector4[_foliageCount];
        _mesh = mesh[(int)quality];
        if(low) {
            _renderParams.material = materialLow;
        } else {
            _renderParams.material = materialNormal;
        }
    }

    public void Reset(FoliageType type) {
        Generate(_world.CurrentTheme, type);
    }

    private void Generate(Theme theme, FoliageType type) {
        if(_foliageCount <= 0) {
            return;
        }

        QualityLevel quality = _settings.RenderQuality;
        Vector3 position = transform.position;
        Vector3 scale = Vector3.one;
        int instance = 0;

        while(instance < _foliageCount) {
            // The cluster centre's x is set outright in [-width, width], not offset from the
            // object's x; y keeps the object's position.
            position.x = Random.Range(-width, width);

            // Each cluster gets one colour; flowers also draw from grassColors.
            int idx_color = Random.Range(0, theme.grassColors.Length);
            int cluster_size = 0;
            float cluster_radius = 0;

            if(type == FoliageType.Grass) {
                // cluster_size is an int, so this is the integer Random.Range, whose upper bound
                // is excluded.
                cluster_size = Random.Range(theme.grassClusterSize.x, theme.grassClusterSize.y);
                cluster_radius = Random.Range(theme.grassClusterRadius.x, theme.grassClusterRadius.y);
            } else {
                cluster_size = Random.Range(theme.flowerClusterSize.x, theme.flowerClusterSize.y);
                cluster_radius = Random.Range(theme.flowerClusterRadius.x, theme.flowerClusterRadius.y);
            }

            // The quality scale truncates the cluster size, but a cluster keeps at least one member,
            // so a scale that truncates every cluster to 0 cannot keep the outer loop from ending.
            cluster_size = Mathf.Max(1, (int)(cluster_size * clusterSizeScale[(int)quality]));
            cluster_radius *= clusterRadiusScale[(int)quality];

            if(type == FoliageType.Grass) {
                scale.y = Random.Range(theme.grassClusterStretch.x, theme.grassClusterStretch.y);
            } else {
                scale.y = Random.Range(theme.flowerClusterStretch.x, theme.flowerClusterStretch.y);
            }

            // The inner loop stops at the instance budget, so the last cluster may be cut short.
            while(cluster_size-- > 0) {
                if(instance >= _foliageCount) {
                    break;
                }

                // The square root spreads points evenly over a disc of cluster_radius, but only
                // the cosine term is used, so members spread along x only.
                float d = cluster_radius * Mathf.Sqrt(Random.value);
                float a = Random.value * Mathf.PI * 2.0f;

                Vector3 p = position;
                p.x += d * Mathf.Cos(a);
                p.z = transform.position.z + zDepth;

                float s = 0;

                if(type == FoliageType.Grass) {
                    s = Random.Range(theme.grassScale.x, theme.grassScale.y);
                    // Larger instances are pushed back in z by 2 per unit of scale above the
                    // minimum; with grassScale (1, 2), s = 1.5 adds 1.
                    p.z += (s - theme.grassScale.x) * 2;
                } else {
                    s = Random.Range(theme.flowerScale.x, theme.flowerScale.y);
                    p.z += (s - theme.flowerScale.x) * 2;
                }

                float r = Random.Range(rotation.x, rotation.y);
                // Each instance is rotated about z by an angle drawn between rotation.x and
                // rotation.y, and scaled by s times the cluster's vertical stretch.
                _transforms[instance] = Matrix4x4.TRS(p, Quaternion.AngleAxis(r, Vector3.forward),
                    scale * s);
                _colors[instance] = theme.grassColors[idx_color];

                ++instance;
            }
        }

        if(type == FoliageType.Flower) {
            // Flowers also get a single tint through _Color, on top of the per-instance colour
            // array.
            _materialProperties.SetColor(_varColor, theme.flowerColor);
        }

        _materialProperties.SetVectorArray(_varColors, _colors);
    }

    private void LateUpdate() {
        if(_foliageCount <= 0) {
            return;
        }

        // _transforms was allocated with exactly _foliageCount entries, so every generated
        // instance is drawn.
        Graphics.RenderMeshInstanced(_renderParams, _mesh, 0, _transforms);
    }

    private void Awake() {
        // The normal material is a default; Configure may switch it to materialLow.
        _renderParams = new RenderParams(materialNormal);
        _renderParams.shadowCastingMode = ShadowCastingMode.On;
        _renderParams.layer = gameObject.layer;

        _varColor = Shader.PropertyToID("_Color");
        _varColors = Shader.PropertyToID("_Colors");

        _settings = Settings.Instance;
    }
}

public enum FoliageType {
	Grass,
	Flower
}
