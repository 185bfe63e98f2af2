// Stand-in for the Unity engine: Light (its settings are kept for printing).
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1.0f;
        public bool useColorTemperature;
        public float colorTemperature = 6570.0f;
    }
}
