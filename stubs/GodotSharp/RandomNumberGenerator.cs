// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System;
using System.Diagnostics;
using System.Threading;

namespace Godot
{
    // PCG32 as Godot's RandomPCG runs it: the same seed gives the same numbers.
    public class RandomNumberGenerator : Reference
    {
        private const ulong DefaultSeed = 12047754176567800795UL;
        private const ulong DefaultInc = 1442695040888963407UL;
        private const ulong Multiplier = 6364136223846793005UL;

        private static long _randomizeCount;

        private ulong _seed;
        private ulong _state;
        private ulong _inc;

        public RandomNumberGenerator()
        {
            Seed = DefaultSeed;
        }

        // Setting the seed restarts the sequence.
        public ulong Seed
        {
            get => _seed;
            set
            {
                _seed = value;
                _state = 0UL;
                _inc = (DefaultInc << 1) | 1UL;
                Next();
                _state = unchecked(_state + value);
                Next();
            }
        }

        // Reseeds from the clock; two calls in a row give different seeds.
        public void Randomize()
        {
            unchecked
            {
                ulong count = (ulong)Interlocked.Increment(ref _randomizeCount);
                ulong time = (ulong)DateTime.UtcNow.Ticks ^ ((ulong)Stopwatch.GetTimestamp() << 17);
                Seed = Mix(time + count * 0x9E3779B97F4A7C15UL) ^ _state;
            }
        }

        private static ulong Mix(ulong z)
        {
            unchecked
            {
                z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
                z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
                return z ^ (z >> 31);
            }
        }

        private uint Next()
        {
            unchecked
            {
                ulong oldstate = _state;
                _state = oldstate * Multiplier + _inc;
                uint xorshifted = (uint)(((oldstate >> 18) ^ oldstate) >> 27);
                int rot = (int)(oldstate >> 59);
                return (xorshifted >> rot) | (xorshifted << ((-rot) & 31));
            }
        }

        public uint Randi() => Next();

        // Inclusive at both ends.
        public int RandiRange(int from, int to)
        {
            if (from == to)
            {
                return from;
            }
            long low = Math.Min(from, to);
            ulong span = (ulong)(Math.Abs((long)to - from) + 1);
            return (int)(low + (long)(Next() % span));
        }

        // In [0, 1).
        public float Randf() => (Next() >> 8) * (1.0f / 16777216.0f);

        public float RandfRange(float from, float to) => from + Randf() * (to - from);

        // Normally distributed (Box-Muller).
        public float Randfn(float mean = 0.0f, float deviation = 1.0f)
        {
            float u = 1.0f - Randf();
            float w = Randf();
            return mean + deviation * (float)(Math.Cos(Mathf.Tau * w) * Math.Sqrt(-2.0 * Math.Log(u)));
        }
    }
}
