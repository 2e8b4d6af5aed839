// Stand-in for the Unity engine: Random (int Range excludes max, float Range includes it).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random s_Rng = new System.Random();

        // A float in [0, 1], both ends included.
        static float value => (float)s_Rng.Next(0, 0x1000001) / 0x1000000;

        public static float Range(float min, float max) => min + (max - min) * value;

        // An int in [min, max); min when they are equal; (max, min] when max is below min.
        public static int Range(int min, int max)
        {
            if (min == max)
                return min;
            long span = (long)max - min;
            return (int)(min + (long)(s_Rng.NextDouble() * span));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = s_Rng.NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(value);
                return new Vector2((float)(Math.Cos(angle) * r), (float)(Math.Sin(angle) * r));
            }
        }
    }
}
