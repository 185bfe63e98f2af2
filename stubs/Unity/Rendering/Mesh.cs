// Stand-in for the Unity engine: Mesh (one submesh of triangles) and CombineInstance.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Color[] _colors = new Color[0];
        private int[] _triangles = new int[0];

        public int vertexCount => _vertices.Length;

        /// <summary>A new vertex count drops normals, colours and triangles that no longer fit.</summary>
        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                Vector3[] next = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                if (next.Length != _vertices.Length)
                {
                    _normals = new Vector3[0];
                    _colors = new Color[0];
                    if (Array.Exists(_triangles, index => index >= next.Length))
                    {
                        _triangles = new int[0];
                    }
                }
                _vertices = next;
            }
        }

        public Vector3[] normals
        {
            get => (Vector3[])_normals.Clone();
            set
            {
                if (Fits(value, "normals"))
                {
                    _normals = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                }
            }
        }

        public Color[] colors
        {
            get => (Color[])_colors.Clone();
            set
            {
                if (Fits(value, "colors"))
                {
                    _colors = value == null ? new Color[0] : (Color[])value.Clone();
                }
            }
        }

        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set
            {
                int[] next = value ?? new int[0];
                if (next.Length % 3 != 0)
                {
                    Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                    return;
                }
                if (Array.Exists(next, index => index < 0 || index >= _vertices.Length))
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
                _triangles = (int[])next.Clone();
            }
        }

        /// <summary>
        /// This stub keeps a single submesh, so any index but 0 logs an error, where Unity accepts
        /// every index below its subMeshCount.
        /// </summary>
        public uint GetIndexCount(int submesh)
        {
            if (submesh != 0)
            {
                Debug.LogError($"Failed getting indices. Submesh index {submesh} is out of bounds.");
                return 0;
            }
            return (uint)_triangles.Length;
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _colors = new Color[0];
            _triangles = new int[0];
        }

        /// <summary>
        /// Replaces this mesh with the given meshes, each moved by its transform (normals by the
        /// inverse transpose); indices are offset by the vertices written before them.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine)
        {
            var positions = new List<Vector3>();
            var normalList = new List<Vector3>();
            var colorList = new List<Color>();
            var indices = new List<int>();
            bool anyNormals = false;
            bool anyColors = false;
            foreach (CombineInstance part in combine)
            {
                if (part.mesh != null)
                {
                    anyNormals |= part.mesh._normals.Length > 0;
                    anyColors |= part.mesh._colors.Length > 0;
                }
            }
            for (int i = 0; i < combine.Length; i++)
            {
                Mesh source = combine[i].mesh;
                if (source == null)
                {
                    Debug.LogError($"Combine mesh instance {i} is null.");
                    continue;
                }
                Matrix4x4 matrix = combine[i].transform;
                Matrix4x4 inverse = matrix.inverse;
                int offset = positions.Count;
                for (int v = 0; v < source._vertices.Length; v++)
                {
                    positions.Add(matrix.MultiplyPoint3x4(source._vertices[v]));
                    if (anyNormals)
                    {
                        Vector3 n = source._normals.Length > 0 ? source._normals[v] : Vector3.zero;
                        Vector3 moved = new Vector3(
                            inverse.m00 * n.x + inverse.m10 * n.y + inverse.m20 * n.z,
                            inverse.m01 * n.x + inverse.m11 * n.y + inverse.m21 * n.z,
                            inverse.m02 * n.x + inverse.m12 * n.y + inverse.m22 * n.z);
                        normalList.Add(moved.normalized);
                    }
                    if (anyColors)
                    {
                        colorList.Add(source._colors.Length > 0 ? source._colors[v] : Color.white);
                    }
                }
                // Every triangle of the source is taken and subMeshIndex is ignored, while Unity
                // takes only the submesh that index names.
                foreach (int index in source._triangles)
                {
                    indices.Add(index + offset);
                }
            }
            _vertices = positions.ToArray();
            _normals = normalList.ToArray();
            _colors = colorList.ToArray();
            _triangles = indices.ToArray();
        }

        /// <summary>A per-vertex array must be empty or match the vertex count.</summary>
        private bool Fits(Array value, string what)
        {
            if (value != null && value.Length != 0 && value.Length != _vertices.Length)
            {
                Debug.LogError($"Mesh.{what} is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return false;
            }
            return true;
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }
}
