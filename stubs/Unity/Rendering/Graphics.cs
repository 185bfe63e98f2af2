// Stand-in for the Unity engine: Graphics.RenderMesh/RenderMeshInstanced, RenderParams, ShadowCastingMode (draw calls recorded, not drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
    }
}

namespace UnityEngine
{
    public struct RenderParams
    {
        public Material material;
        public ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
        public MaterialPropertyBlock matProps;
        public int layer;

        public RenderParams(Material mat)
        {
            material = mat;
            shadowCastingMode = ShadowCastingMode.On;
            receiveShadows = true;
            matProps = null;
            layer = 0;
        }
    }

    /// <summary>One recorded draw: what mesh (and its size then), how many copies, with which material, where the first copy sits.</summary>
    public readonly record struct DrawCall(string MeshName, int VertexCount, int InstanceCount, string MaterialName, Vector3 Position);

    public static class Graphics
    {
        private static List<DrawCall> _draws = new List<DrawCall>();
        private static int _drawsFrame = -1;
        private static List<DrawCall> _previousDraws = new List<DrawCall>();
        private static int _previousFrame = -1;

        /// <summary>For the host: the draw calls of the last finished frame, in call order.</summary>
        public static IReadOnlyList<DrawCall> DrawnLastFrame
        {
            get
            {
                int finished = EngineLoop.InFrame ? Time.frameCount - 1 : Time.frameCount;
                if (_drawsFrame == finished)
                {
                    return _draws;
                }
                return _previousFrame == finished ? _previousDraws : new List<DrawCall>();
            }
        }

        /// <summary>
        /// Unlike Unity, nothing is drawn here, and the submesh index, layer, shadow settings and
        /// property block are ignored; the call only adds one entry to the current frame's list.
        /// </summary>
        public static void RenderMesh(ref readonly RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4 objectToWorld)
        {
            Record(rparams, mesh, 1, objectToWorld.GetPosition());
        }

        /// <summary>
        /// As with RenderMesh, nothing is drawn; only the array length and the first matrix's
        /// position are kept.
        /// </summary>
        public static void RenderMeshInstanced(in RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4[] instanceData)
        {
            Vector3 first = instanceData.Length > 0 ? instanceData[0].GetPosition() : Vector3.zero;
            Record(rparams, mesh, instanceData.Length, first);
        }

        /// <summary>Forgets every recorded draw (for EngineLoop.Reset).</summary>
        internal static void ResetState()
        {
            _draws = new List<DrawCall>();
            _drawsFrame = -1;
            _previousDraws = new List<DrawCall>();
            _previousFrame = -1;
        }

        private static void Record(in RenderParams rparams, Mesh mesh, int instances, Vector3 position)
        {
            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh));
            }
            if (rparams.material == null)
            {
                throw new ArgumentNullException("material");
            }
            if (_drawsFrame != Time.frameCount)
            {
                _previousDraws = _draws;
                _previousFrame = _drawsFrame;
                _draws = new List<DrawCall>();
                _drawsFrame = Time.frameCount;
            }
            _draws.Add(new DrawCall(mesh.name, mesh.vertexCount, instances, rparams.material.name, position));
        }
    }
}
