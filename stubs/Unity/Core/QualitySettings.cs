// Stand-in for the Unity engine: QualitySettings, keeping the current quality level.
namespace UnityEngine
{
    public static class QualitySettings
    {
        private static int _level;

        public static int GetQualityLevel() => _level;

        public static void SetQualityLevel(int index)
        {
            _level = index;
        }

        internal static void ResetState()
        {
            _level = 0;
        }
    }
}
