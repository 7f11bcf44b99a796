/*
 * Interpolates from start to end by a progress value, where 0 gives start and 1 gives end; only
 * Linear clamps progress to 0..1.
 */
using System;

namespace CallersBane.Gameplay.Client
{
    /// <summary>The piece-animation curves.</summary>
    public static class Easing
    {
        /// <summary>A straight line between two values.</summary>
        public static float Linear(float start, float end, float value)
            => start + ((end - start) * Clamp01(value));

        public static float EaseOutQuad(float start, float end, float value)
        {
            // From 0 to 10 at 0.5, this gives -10·0.5·(-1.5) = 7.5.
            end -= start;
            return ((-end) * value * (value - 2)) + start;
        }

        public static float EaseInOutSine(float start, float end, float value)
        {
            end -= start;
            // At progress 0.5 the cosine is 0, so the result is the midpoint.
            return (-end / 2f) * ((float)Math.Cos((float)Math.PI * value / 1f) - 1) + start;
        }

        private static float Clamp01(float v) => v < 0 ? 0 : (v > 1 ? 1 : v);
    }
}
