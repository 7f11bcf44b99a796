using System;
using System.Threading;
using CallersBane.Gameplay;

namespace java.lang {

/// <summary>java.util.Random derived API (nextLong/nextBoolean) over the shared gameplay-side <see cref="CallersBane.Gameplay.JavaRandom"/>.</summary>
public static class JavaRandomExtensions {

    //java.util.Random.nextLong(): two ints, the first shifted into the high half
    public static long NextLong(this CallersBane.Gameplay.JavaRandom r) {
        long hi = r.NextInt();
        long lo = r.NextInt();
        // Addition, not OR: lo is sign-extended, so a negative low int borrows from the high half
        // as in Java.
        return (hi << 32) + lo;
    }

    //java.util.Random.nextBoolean(): the top bit of the next int
    public static bool NextBoolean(this CallersBane.Gameplay.JavaRandom r) => r.NextInt() >>> 31 != 0;
}

/// <summary>Seed source for new Java randoms and the shared Math.random() generator.</summary>
public static class JavaRandoms {

    private static readonly object Lock = new object();

    private static long seedUniquifier = 8682522807148012L;

    private static Func<long> seeds = DefaultSeed;

    private static CallersBane.Gameplay.JavaRandom mathRandom;

    /// <summary>The seed supplier; setting null restores the default and resets Math.random()'s generator.</summary>
    public static Func<long> Seeds {
        get { return seeds; }
        // Dropping the shared Math.random() generator makes the next call reseed from the new
        // supplier.
        set {
            lock (Lock) {
                seeds = value ?? (Func<long>)DefaultSeed;
                mathRandom = null;
            }
        }
    }

    /// <summary>Hands out consecutive seeds starting at <paramref name="seed"/>.</summary>
    public static void UseFixedSeeds(long seed) {
        long next = seed;
        // Interlocked keeps concurrent callers on distinct values; seed 5 hands out 5, 6, 7.
        Seeds = () => Interlocked.Increment(ref next) - 1;
    }

    //java.util.Random's default seed: a uniquifier combined with the nano clock
    private static long DefaultSeed() {
        long current, next;
        do {
            current = Interlocked.Read(ref seedUniquifier);
            // Multiplication wraps on overflow; the CAS loop retries until no other thread changed
            // the uniquifier between read and write.
            next = current * 181783497276652981L;
        } while (Interlocked.CompareExchange(ref seedUniquifier, next, current) != current);
        // Uses the real stopwatch even when JavaSystem.Clock is swapped.
        return next ^ SystemClock.Instance.NanoTime();
    }

    public static CallersBane.Gameplay.JavaRandom NewRandom() => new CallersBane.Gameplay.JavaRandom(seeds());

    //java.lang.Math.random(): one lazily created shared generator
    public static double MathRandom() {
        // The lock covers lazy creation and the draw, since the generator is shared.
        lock (Lock) {
            if (mathRandom == null)
                mathRandom = new CallersBane.Gameplay.JavaRandom(seeds());
            return mathRandom.NextDouble();
        }
    }
}

}
