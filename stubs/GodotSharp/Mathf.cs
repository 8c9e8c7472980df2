// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System;

namespace Godot
{
    public static class Mathf
    {
        public const float Pi = (float)Math.PI;
        public const float Tau = (float)(Math.PI * 2.0);

        private const float Deg2RadConst = (float)(Math.PI / 180.0);
        private const float Rad2DegConst = (float)(180.0 / Math.PI);

        public static float Deg2Rad(float deg) => deg * Deg2RadConst;

        public static float Rad2Deg(float rad) => rad * Rad2DegConst;

        // Godot 3's wrapf: value wrapped into [min, max).
        public static float Wrap(float value, float min, float max)
        {
            float range = max - min;
            if (range == 0f)
            {
                return min;
            }
            return min + ((((value - min) % range) + range) % range);
        }

        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static int Min(int a, int b) => a < b ? a : b;

        public static float Min(float a, float b) => a < b ? a : b;

        public static int Max(int a, int b) => a > b ? a : b;

        public static float Max(float a, float b) => a > b ? a : b;

        public static int Abs(int s) => Math.Abs(s);

        public static float Abs(float s) => Math.Abs(s);

        public static float Ceil(float s) => (float)Math.Ceiling(s);

        public static int CeilToInt(float s) => (int)Math.Ceiling(s);

        public static int FloorToInt(float s) => (int)Math.Floor(s);

        public static float Sqrt(float s) => (float)Math.Sqrt(s);

        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);

        public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;

        // Lerps between two angles the shortest way round.
        public static float LerpAngle(float from, float to, float weight)
        {
            float difference = (to - from) % Tau;
            float distance = ((2f * difference) % Tau) - difference;
            return from + distance * weight;
        }

        public static float Stepify(float s, float step)
        {
            if (step != 0f)
            {
                return (float)Math.Floor(s / step + 0.5f) * step;
            }
            return s;
        }
    }
}
