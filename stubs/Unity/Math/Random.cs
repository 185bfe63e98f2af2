// Stand-in for the Unity engine: Random, a seeded generator shared by the whole game.
namespace UnityEngine
{
    public static class Random
    {
        private const int ValueSteps = 1 << 24;

        private static System.Random _random = new System.Random();

        // Restarts the sequence: the same seed gives the same numbers afterwards.
        public static void InitState(int seed)
        {
            _random = new System.Random(seed);
        }

        // In [0, 1], both ends included.
        public static float value => _random.Next(0, ValueSteps + 1) / (float)ValueSteps;

        // In [min, max], both ends included.
        public static float Range(float min, float max) => min + (max - min) * value;

        // In [min, max): max excluded; min when the two are equal.
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            return min < max ? min + _random.Next(max - min) : min - _random.Next(min - max);
        }
    }
}
