// Stand-in for the Unity engine: Renderer, MeshRenderer and LineRenderer (state only, nothing is drawn).
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField]
        private bool _enabled = true;
        [SerializeField]
        private Material _sharedMaterial;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public Material sharedMaterial
        {
            get => _sharedMaterial;
            set => _sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        [SerializeField]
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get => _positions.Length;
            set
            {
                Vector3[] next = new Vector3[Math.Max(0, value)];
                Array.Copy(_positions, next, Math.Min(_positions.Length, next.Length));
                _positions = next;
            }
        }

        /// <summary>Copies as many points as positionCount holds.</summary>
        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
        }

        /// <summary>For the host: one point of the line.</summary>
        public Vector3 GetPosition(int index) => _positions[index];
    }
}
