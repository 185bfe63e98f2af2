// Stand-in for the Unity engine: MeshFilter, the mesh a MeshRenderer on the same object shows.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        [SerializeField]
        private Mesh _mesh;

        public Mesh sharedMesh
        {
            get => _mesh;
            set => _mesh = value;
        }

        /// <summary>The game only assigns it; no per-object copy is made here.</summary>
        public Mesh mesh
        {
            get => _mesh;
            set => _mesh = value;
        }
    }
}
