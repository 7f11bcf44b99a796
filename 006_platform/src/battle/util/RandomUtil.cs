/*
 * Installs one JavaRandom as the gameplay core's global random and forwards draws, seeding and a
 * push/pop stack of thread-local randoms to that core.
 */
using CallersBane.Gameplay;
using java.lang;

namespace battle.util
{
    public abstract class RandomUtil
    {
        private static readonly JavaRandom random;

        /// <summary>
        /// Running this empty method at module load touches the class, so the static constructor
        /// installs the global random as soon as the module loads.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
        }

        static RandomUtil()
        {
            random = JavaRandoms.NewRandom();
            CallersBane.Gameplay.RandomUtil.SetGlobal(random);
        }

        public static int Rnd(int n)
        {
            return Random().NextInt(n);
        }

        public static double Rnd()
        {
            return Random().NextDouble();
        }

        public static void SetSeed(long seed)
        {
            Random().SetSeed(seed);
        }

        /// <summary>
        /// Draws and SetSeed go through the core's current random, not through the field directly.
        /// </summary>
        public static JavaRandom Random()
        {
            return CallersBane.Gameplay.RandomUtil.Random();
        }

        public static void PushThreadLocal(JavaRandom rnd)
        {
            CallersBane.Gameplay.RandomUtil.Push(rnd);
        }

        public static void PopThreadLocal()
        {
            // Popping an empty stack throws here instead of reaching the core's Pop.
            if (CallersBane.Gameplay.RandomUtil.Depth == 0)
            {
                throw new System.InvalidOperationException("Random stack was empty");
            }
            CallersBane.Gameplay.RandomUtil.Pop();
        }
    }
}
