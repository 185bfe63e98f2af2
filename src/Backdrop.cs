/*
 * Builds and draws a procedural backdrop of layered hills, trees standing on those hills, a strip
 * of ground clutter and an optional skyline, all as meshes drawn directly with
 * Graphics.RenderMesh. Awake creates the empty meshes and render settings, Configure sizes the
 * hill and tree buffers for the world's current theme and picks up its skyline, and Reset
 * regenerates the geometry. GenerateHills must run before GenerateTrees because it chooses the
 * tree meshes, colors, scales and positions stored in _treeLayers. LateUpdate then draws the
 * current meshes every frame until the next Reset replaces them.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class Backdrop : MonoBehaviour
{
    [Header("Hill Geometry")]
    public int vertexCount;
    /// <summary>
    /// Height of the flat bottom row of every hill layer; the top row is joined down to it.
    /// </summary>
    public float minimumHeight;
    /// <summary>
    /// Hill layer h sits at z = depthScale * (h + 1), and each tree one unit beyond its layer.
    /// </summary>
    public float depthScale;

    [Header("Hill Rendering")]
    public Material hillMaterial;

    [Header("Tree Geometry")]
    public Vector2 treeOffset;
    public float treeOffsetMax;
    /// <summary>
    /// Per-layer additions: layer h adds h * treeOffsetLayer to a tree's height and h *
    /// treeScaleLayer to its scale.
    /// </summary>
    public float treeOffsetLayer;
    public float treeScaleLayer;

    [Header("Tree Rendering")]
    public Material treeMaterial;

    [Header("Clutter Rendering")]
    public float clutterDepth;
    public Material clutterMaterial;

    [Header("Skyline Rendering")]
    public float skylineDepth;
    public Material skylineMaterial;
    public Material skylineGlowMaterial;

    private World _world;

    private Mesh _hillMesh;
    private RenderParams _hillParams;

    /// <summary>
    /// Hill buffers hold two rows of vertexCount vertices per layer, top then bottom, and six
    /// indices per quad between neighbouring columns.
    /// </summary>
    private Vector3[] _hillVertices;
    private Vector3[] _hillNormals;
    private Color[] _hillColors;
    private int[] _hillIndices;

    /// <summary>
    /// One slot per possible tree, sized by the theme's treeCount.y; only slots with valid set are
    /// built into the tree mesh.
    /// </summary>
    private TreeLayer[] _treeLayers;
    /// <summary>
    /// Marks columns already claimed by a tree; shared by all hill layers, so a column used in one
    /// layer takes no tree in any other.
    /// </summary>
    private bool[] _treeFill;

    private Mesh _treeMesh;
    private RenderParams _treeParams;

    /// <summary>
    /// Kept between resets while large enough; only the first count entries of a generation are
    /// meaningful.
    /// </summary>
    private ClutterEntry[] _clutterEntries;
    private Mesh _clutterMesh;
    private RenderParams _clutterParams;

    /// <summary>
    /// Per-instance copies made in Awake, so setting the skyline color does not change the shared
    /// asset.
    /// </summary>
    private Material _skylineMaterial;
    private Material _skylineGlowMaterial;
    private Mesh _skylineMesh;
    private Mesh _skylineGlowMesh;
    private RenderParams _skylineParams;
    private RenderParams _skylineGlowParams;
    private Matrix4x4 _skylineGlowMatrix;
    private Matrix4x4 _skylineMatrix;

    private int _varColor;

    /// <summary>
    /// Needs Awake to have run, since it colors the skyline material copy through _varColor. Buffer
    /// sizes follow the theme: with vertexCount 50 and 3 hill layers, 300 vertices and 49 * 6 * 3 =
    /// 882 indices.
    /// </summary>
    public void Configure(World world, bool rebuild)
    {
        Theme theme = world.CurrentTheme;
        _world = world;

        _hillVertices = new Vector3[(vertexCount * 2) * theme.hillLayers];
        _hillNormals = new Vector3[(vertexCount * 2) * theme.hillLayers];
        _hillColors = new Color[(vertexCount * 2) * theme.hillLayers];
        _hillIndices = new int[(vertexCount - 1) * 2 * 3 * theme.hillLayers];

        // Trees are set up whenever the upper bound of treeCount is positive, since a lower bound
        // of zero still lets GenerateHills place trees; a null _treeLayers switches tree
        // generation and drawing off.
        if (theme.treeCount.y > 0)
        {
            _treeLayers = new TreeLayer[theme.treeCount.y];
        }
        else
        {
            _treeLayers = null;
        }

        if (theme.skylineMesh != null)
        {
            _skylineMaterial.SetColor(_varColor, theme.skylineColor);

            // Skyline
            _skylineMesh = theme.skylineMesh;
            _skylineGlowMesh = theme.skylineGlowMesh;

            // Skyline meshes are only moved to skylineDepth; neither is rotated or scaled.
            _skylineMatrix = Matrix4x4.TRS(new Vector3(0.0f, 0.0f, skylineDepth), Quaternion.identity, Vector3.one);
            _skylineGlowMatrix = Matrix4x4.TRS(new Vector3(0.0f, 0.0f, skylineDepth), Quaternion.identity, Vector3.one);
        }
        else
        {
            _skylineMesh = null;
            _skylineGlowMesh = null;
        }
    }
    /// <summary>
    /// Must follow Configure, which sets _world and sizes the buffers; the order of the three calls
    /// matters because GenerateTrees reads the tree slots GenerateHills fills.
    /// </summary>
    public void Reset()
    {
        GenerateHills(_world.CurrentTheme);
        GenerateTrees(_world.CurrentTheme);
        GenerateClutter(_world.CurrentTheme);
    }

    /// <summary>
    /// Walks the columns left to right, places at most theme.clutterMax meshes, then merges them
    /// into _clutterMesh. The chance of placing at a column starts at clutterBase and rises by
    /// clutterIncrement after each miss: with base 0.1 and increment 0.05, three misses in a row
    /// raise it to 0.25. After a placement the walk jumps ahead by clutterGap plus the mesh's size,
    /// on top of the loop's own step.
    /// </summary>
    private void GenerateClutter(Theme theme)
    {
        int count = 0;
        int center = vertexCount / 2;

        float place = theme.clutterBase;
        MeshInfo unique = null;
        // Picks alternate in classification only when the meshes that are not unique have more
        // than one; with a single one, the reroll below could never end.
        int classification = -1;
        bool mixed = false;
        for (int i = 0; i < theme.clutterMeshes.Length; i++)
        {
            if (theme.clutterMeshes[i].unique)
            {
                unique = theme.clutterMeshes[i]; // we will just be lazy about this...
            }
            else
            {
                mixed |= classification != -1 && theme.clutterMeshes[i].classification != classification;
                classification = theme.clutterMeshes[i].classification;
            }
        }
        // Afterwards the array holds at least clutterMax entries.
        if (_clutterEntries == null || theme.clutterMax >= _clutterEntries.Length)
        {
            _clutterEntries = new ClutterEntry[theme.clutterMax];
        }

        bool spawnedUnique = false;
        int lastClassification = -1;

        for (int x = 0; x < vertexCount; x++)
        {
            if (UnityEngine.Random.value > place)
            {
                place += theme.clutterIncrement;
            }
            else
            {
                float xx = x - center;
                MeshInfo selected = null;

                // Reserves slot clutterMax - 1 for the unique mesh when it was not drawn earlier,
                // so a walk that fills every slot always contains it; its x is pushed right to its
                // minimum if needed.
                if (!spawnedUnique &&
                    unique != null &&
                    count + 1 == theme.clutterMax)
                {
                    // Next to last, so lets throw the unique one in here...
                    selected = unique;

                    if (xx < selected.minimum)
                    {
                        xx = selected.minimum;
                    }
                }
                else
                {
                    selected = theme.clutterMeshes[UnityEngine.Random.Range(0, theme.clutterMeshes.Length)];

                    // Rerolls until the mesh fits at this x, is not a second unique, and, where
                    // classifications are mixed, differs in classification from the previous pick;
                    // if no mesh in the theme qualifies, this never ends.
                    while (selected.minimum > xx ||
                           (spawnedUnique && selected.unique) ||
                           (mixed && lastClassification != -1 && selected.classification == lastClassification))
                    {
                        selected = theme.clutterMeshes[UnityEngine.Random.Range(0, theme.clutterMeshes.Length)];
                    }

                    lastClassification = selected.classification;
                }

                // The unique mesh can also come from the random pick; once placed, the reroll test
                // excludes it.
                spawnedUnique |= selected.unique;

                _clutterEntries[count].mesh = selected.mesh;
                _clutterEntries[count].position.x = xx;
                _clutterEntries[count].position.y = 0.0f;
                _clutterEntries[count].position.z = clutterDepth + selected.depth;

                // Resetting the chance to clutterBase spaces placements out again.
                place = theme.clutterBase;
                x += theme.clutterGap + selected.size;

                count++;
                if (count == theme.clutterMax)
                {
                    break;
                }
            }
        }

        // Ensure that the unique exists...
        if (!spawnedUnique && unique != null)
        {
            _clutterEntries[count].mesh = unique.mesh;
            _clutterEntries[count].position.x = (vertexCount - center) - (unique.size * 0.5f);
            _clutterEntries[count].position.y = 0.0f;
            _clutterEntries[count].position.z = clutterDepth;

            count++;
        }

        // Combine
        CombineInstance[] bulk = new CombineInstance[count];
        for (int i = 0; i < count; i++)
        {
            bulk[i].mesh = _clutterEntries[i].mesh;
            bulk[i].subMeshIndex = 0;
            bulk[i].transform = Matrix4x4.TRS(_clutterEntries[i].position, Quaternion.identity, Vector3.one);
        }
        _clutterMesh.CombineMeshes(bulk);
    }
    /// <summary>
    /// Concatenates every valid tree slot into _treeMesh: vertices are scaled uniformly by the
    /// slot's scale and moved to its position, and each mesh's indices are shifted by the number of
    /// vertices written before it, so if a tree's first vertex lands at 40, its index 0 becomes 40.
    /// Does nothing when the theme has no trees.
    /// </summary>
    private void GenerateTrees(Theme theme)
    {
        if (_treeLayers == null)
        {
            return;
        }

        // This local count shadows the vertexCount field for the rest of the method.
        int vertexCount = 0;
        uint indexCount = 0;
        for (int i = 0; i < _treeLayers.Length; i++)
        {
            if (_treeLayers[i].valid)
            {
                vertexCount += _treeLayers[i].mesh.vertexCount;
                indexCount += _treeLayers[i].mesh.GetIndexCount(0);
            }
        }

        Vector3[] vertices = new Vector3[vertexCount];
        Vector3[] normals = new Vector3[vertexCount];
        Color[] colors = new Color[vertexCount];

        int[] indices = new int[indexCount];

        int vertexAdvance = 0;
        int indexAdvance = 0;
        for (int i = 0; i < _treeLayers.Length; i++)
        {
            if (_treeLayers[i].valid)
            {
                Vector3[] meshVertices = _treeLayers[i].mesh.vertices;
                Color[] meshColors = _treeLayers[i].mesh.colors;

                int[] meshIndices = _treeLayers[i].mesh.triangles;

                int indexBase = vertexAdvance;
                for (int j = 0; j < meshVertices.Length; j++)
                {
                    vertices[vertexAdvance] = (meshVertices[j] * _treeLayers[i].scale) + _treeLayers[i].position;
                    normals[vertexAdvance] = Vector3.back;
                    // Tints the mesh's own vertex color by treeBlend and adds the layer color
                    // taken from the tree gradient, then forces full opacity.
                    colors[vertexAdvance] = (meshColors[j] * theme.treeBlend) + _treeLayers[i].color;
                    colors[vertexAdvance].a = 1.0f;
                    vertexAdvance++;
                }

                for (int j = 0; j < meshIndices.Length; j++)
                {
                    indices[indexAdvance] = meshIndices[j] + indexBase;
                    indexAdvance++;
                }
            }
        }

        // Clearing first lets the new arrays replace the previous build even when their lengths
        // differ.
        _treeMesh.Clear();
        _treeMesh.vertices = vertices;
        _treeMesh.normals = normals;
        _treeMesh.colors = colors;
        _treeMesh.triangles = indices;
    }
    /// <summary>
    /// Builds each hill layer as a strip: a top row following a randomized cosine curve and a
    /// bottom row flat at minimumHeight, joined by two triangles per column pair. While walking the
    /// top row it also drops trees onto the curve, filling _treeLayers for GenerateTrees.
    /// </summary>
    private void GenerateHills(Theme theme)
    {
        // Clears every slot's flag so trees from the previous generation are not rebuilt.
        if (_treeLayers != null)
        {
            for (int t = 0; t < theme.treeCount.y; t++)
            {
                _treeLayers[t].valid = false;
            }
        }

        for (int f = 0; f < vertexCount; f++)
        {
            _treeFill[f] = false;
        }

        int index = 0;
        int treeLayer = 0;

        int center = vertexCount / 2;

        // Tree Generation
        int treeOccurences = UnityEngine.Random.Range(theme.treeCount.x, theme.treeCount.y);

        // Indices
        int iAdvance = 0;
        int vAdvance = 0;

        float shade = 0.0f;

        for (int h = 0; h < theme.hillLayers; h++)
        {
            float mA = UnityEngine.Random.Range(theme.hillA.x, theme.hillA.y);
            float mB = UnityEngine.Random.Range(theme.hillB.x, theme.hillB.y);
            // mC lifts each further layer, so layer h gets hillScale * (h + 1) on top of its
            // random base.
            float mC = UnityEngine.Random.Range(theme.hillC.x, theme.hillC.y) + (theme.hillScale * (h + 1));
            float mD = UnityEngine.Random.Range(theme.hillD.x, theme.hillD.y);
            float mE = UnityEngine.Random.Range(theme.hillE.x, theme.hillE.y);

            // Shade climbs a random 0.25 to 0.5 per layer, so after two layers it lies between 0.5
            // and 1.0; it picks both the hill color and the tree color for that layer.
            shade = UnityEngine.Random.Range(shade + 0.25f, shade + 0.5f);

            Vector3 point = Vector3.zero;
            point.z = depthScale * (h + 1);
            Color c = theme.hillGradient.Evaluate(shade);

            for (int x = 0; x < vertexCount; x++)
            {
                point.x = x - center;
                // Height is mA * cos((x - mD) * mB), scaled by (1 + mE * x) and raised by mC: mA
                // sets the amplitude, mB the frequency, mD the phase shift, and mE makes the
                // amplitude change linearly across x.
                point.y = (mA * Mathf.Cos((point.x - mD) * mB) * (1.0f + mE * point.x)) + mC;

                _hillVertices[index] = point;
                _hillNormals[index] = Vector3.back;
                _hillColors[index] = c;

                // Trees...
                if (x > theme.treeGap && x < vertexCount - theme.treeGap && // Clipping
                    treeLayer < treeOccurences - 1 &&
                    !_treeFill[x] &&
                    UnityEngine.Random.value < theme.treeProbability)
                {
                    for (int g = -theme.treeGap; g <= theme.treeGap; g++)
                    {
                        _treeFill[g + x] = true;
                    }

                    _treeLayers[treeLayer].mesh = theme.treeMeshes[UnityEngine.Random.Range(0, theme.treeMeshes.Length)];
                    _treeLayers[treeLayer].color = theme.treeGradient.Evaluate(shade);
                    _treeLayers[treeLayer].scale = UnityEngine.Random.Range(theme.treeScale.x, theme.treeScale.y);
                    _treeLayers[treeLayer].scale += (h * treeScaleLayer); // Scalar const

                    _treeLayers[treeLayer].position.x = point.x;
                    // Hill height plus a random offset, capped at treeOffsetMax, then raised by h
                    // * treeOffsetLayer, and finally never above the hill surface: hill at 3,
                    // offset -0.5, layer 2 with treeOffsetLayer 1 gives 2.5 + 2 = 4.5, cut back to
                    // 3.
                    _treeLayers[treeLayer].position.y = point.y + UnityEngine.Random.Range(treeOffset.x, treeOffset.y);
                    if (_treeLayers[treeLayer].position.y > treeOffsetMax)
                    {
                        _treeLayers[treeLayer].position.y = treeOffsetMax;
                    }
                    _treeLayers[treeLayer].position.y += (h * treeOffsetLayer); // Scalar Const

                    if (_treeLayers[treeLayer].position.y > point.y)
                    {
                        _treeLayers[treeLayer].position.y = point.y;
                    }

                    _treeLayers[treeLayer].position.z = point.z + 1.0f;

                    _treeLayers[treeLayer].valid = true;
                    treeLayer++;
                }

                index++;
            }

            // Bottom row: the same x values at minimumHeight, stored right after the top row so
            // top vertex x pairs with x + vertexCount below it.
            for (int x = 0; x < vertexCount; x++)
            {
                point.x = x - center;
                point.y = minimumHeight;

                _hillVertices[index] = point;
                _hillNormals[index] = Vector3.back;
                _hillColors[index] = c;

                index++;
            }

            int offset = vAdvance;
            // Two triangles per column pair: with vertexCount 4 and offset 0, the first quad uses
            // 0, 1, 4 and 1, 5, 4.
            for (int x = 0; x < vertexCount - 1; x++)
            {
                _hillIndices[iAdvance++] = offset + x;
                _hillIndices[iAdvance++] = offset + x + 1;
                _hillIndices[iAdvance++] = offset + x + vertexCount;

                _hillIndices[iAdvance++] = offset + x + 1;
                _hillIndices[iAdvance++] = offset + x + 1 + vertexCount;
                _hillIndices[iAdvance++] = offset + x + vertexCount;
            }

            // Each layer used 2 * vertexCount vertices, so the next layer's indices start there.
            vAdvance += vertexCount * 2;
        }

        _hillMesh.Clear();
        _hillMesh.vertices = _hillVertices;
        _hillMesh.normals = _hillNormals;
        _hillMesh.colors = _hillColors;
        _hillMesh.triangles = _hillIndices;
    }

    /// <summary>
    /// Identity transforms suffice because hill, tree and clutter vertices are already in final
    /// positions; trees and skyline draw only when Configure gave them data.
    /// </summary>
    private void LateUpdate()
    {
        Graphics.RenderMesh(ref _clutterParams, _clutterMesh, 0, Matrix4x4.identity);
        Graphics.RenderMesh(ref _hillParams, _hillMesh, 0, Matrix4x4.identity);
        if (_treeLayers != null)
        {
            Graphics.RenderMesh(ref _treeParams, _treeMesh, 0, Matrix4x4.identity);
        }

        if (_skylineMesh != null)
        {
            Graphics.RenderMesh(ref _skylineParams, _skylineMesh, 0, _skylineMatrix);
        }
        if (_skylineGlowMesh != null)
        {
            Graphics.RenderMesh(ref _skylineGlowParams, _skylineGlowMesh, 0, _skylineGlowMatrix);
        }
    }

    /// <summary>
    /// Must run before Configure and Reset: it creates the meshes they fill, the _treeFill buffer
    /// and the material copies Configure colors.
    /// </summary>
    private void Awake()
    {
        _varColor = Shader.PropertyToID("_Color");

        // Hills
        _hillMesh = new Mesh();
        _hillParams = new RenderParams(hillMaterial);
        _hillParams.receiveShadows = false;
        _hillParams.shadowCastingMode = ShadowCastingMode.Off;

        // Trees
        _treeFill = new bool[vertexCount];
        _treeMesh = new Mesh();
        _treeParams = new RenderParams(treeMaterial);
        _treeParams.receiveShadows = false;
        _treeParams.shadowCastingMode = ShadowCastingMode.Off;

        // Clutter
        _clutterMesh = new Mesh();
        _clutterParams = new RenderParams(clutterMaterial);
        _clutterParams.receiveShadows = true;                   // We want the Dynamic Actors to cast shadows on this...
        _clutterParams.shadowCastingMode = ShadowCastingMode.Off; // But we do not need this even being drawn, since it generates behind colliders...

        // Skyline
        _hillParams = new RenderParams(hillMaterial);
        _skylineMaterial = new Material(skylineMaterial);
        _skylineGlowMaterial = new Material(skylineGlowMaterial);
        _skylineMesh = null;
        _skylineGlowMesh = null;

        _skylineParams = new RenderParams(_skylineMaterial);
        _skylineParams.receiveShadows = false;
        _skylineParams.shadowCastingMode = ShadowCastingMode.Off;
        _skylineGlowParams = new RenderParams(_skylineGlowMaterial);
        _skylineGlowParams.receiveShadows = false;
        _skylineGlowParams.shadowCastingMode = ShadowCastingMode.Off;
    }

    /// <summary>
    /// One placed tree: mesh, where it stands, its gradient color and uniform scale; valid marks
    /// slots filled in the current generation.
    /// </summary>
    private struct TreeLayer
    {
        public bool valid;
        public Mesh mesh;
        public Vector3 position;
        public Color color;
        public float scale;
    }

    /// <summary>
    /// Mesh and offset for one clutter piece before combining.
    /// </summary>
    private struct ClutterEntry
    {
        public Vector3 position;
        public Mesh mesh;
    }
}
