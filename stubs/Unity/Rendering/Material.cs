// Stand-in for the Unity engine: Shader (property ids), Material and MaterialPropertyBlock (values kept, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id))
            {
                id = _ids.Count + 1;
                _ids[name] = id;
            }
            return id;
        }

        private Shader()
        {
        }

        /// <summary>Every name finds a shader here: one shared object per name.</summary>
        public static Shader Find(string name)
        {
            // Unlike Unity, which returns null for a shader it can't find, this never fails.
            if (!_shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader { name = name };
                _shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader == null ? "" : shader.name;
        }

        /// <summary>A copy with the source's name, shader and values.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _colors = new Dictionary<int, Color>(source._colors);
            _floats = new Dictionary<int, float>(source._floats);
        }

        public Shader shader { get; set; }

        public void SetColor(int nameID, Color value) => _colors[nameID] = value;

        public Color GetColor(int nameID) => _colors.TryGetValue(nameID, out Color value) ? value : Color.black;

        public void SetFloat(int nameID, float value) => _floats[nameID] = value;
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, Vector4[]> _vectorArrays = new Dictionary<int, Vector4[]>();

        public void SetColor(int nameID, Color value) => _colors[nameID] = value;

        public void SetVectorArray(int nameID, Vector4[] values) => _vectorArrays[nameID] = (Vector4[])values.Clone();
    }
}
