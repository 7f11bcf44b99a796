/*
 * Keeps a 48-bit state that each Next call advances and counts in Calls. Every public draw is
 * taken from the top bits of one or two states, and Shuffle draws once per position from the end
 * of the list down.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay;

/// <summary>
/// 48-bit LCG with Java-compatible nextInt(bound)/nextInt()/nextDouble(): same seed yields the same
/// random sequence as java.util.Random.
/// </summary>
public sealed class JavaRandom
{
    private const long Multiplier = 0x5DEECE66DL;
    private const long Addend = 0xBL;
    private const long Mask = (1L << 48) - 1;

    private long _seed;
    public long Calls { get; private set; }

    public JavaRandom(long seed) => SetSeed(seed);

    /// <summary>
    /// XOR with the multiplier scrambles the seed, and the mask keeps only the low 48 bits.
    /// </summary>
    public void SetSeed(long seed) => _seed = (seed ^ Multiplier) & Mask;

    private int Next(int bits)
    {
        Calls++;
        _seed = (_seed * Multiplier + Addend) & Mask;
        // The unsigned shift avoids sign extension; Next(31) returns state bits 47..17 as a
        // non-negative int.
        return (int)(_seed >>> (48 - bits));
    }

    public int NextInt() => Next(32);

    public int NextInt(int bound)
    {
        if (bound <= 0) throw new ArgumentOutOfRangeException(nameof(bound), "bound must be positive");
        // Power-of-two bounds take the high bits by multiply and shift; bound 8 gives (8 *
        // Next(31)) >> 31, in 0..7.
        if ((bound & -bound) == bound)
            return (int)((bound * (long)Next(31)) >> 31);
        int bits, value;
        do
        {
            bits = Next(31);
            value = bits % bound;
        } while (bits - value + (bound - 1) < 0);
        return value;
    }

    public float NextFloat() => Next(24) / (float)(1 << 24);

    /// <summary>53-bit double: (((long)next(26) &lt;&lt; 27) + next(27)) * 2^-53</summary>
    public double NextDouble() => (((long)Next(26) << 27) + Next(27)) * 1.1102230246251565E-16;

    public void Shuffle<T>(IList<T> list)
    {
        // Swaps position i-1 with a random index below i; lists of 0 or 1 items draw nothing.
        for (var i = list.Count; i > 1; i--)
        {
            var j = NextInt(i);
            var tmp = list[i - 1];
            list[i - 1] = list[j];
            list[j] = tmp;
        }
    }
}
