/*
 * Clamps a value into [low, high] by taking the max with low and then the min with high, so
 * Clamp(5, 0, 3) gives 3.
 */
namespace platform.util {
    public class Mth {
        public static int Clamp(int value, int low, int high) {
            return System.Math.Min(System.Math.Max(value, low), high);
        }

        public static float Clamp(float value, float low, float high) {
            return System.Math.Min(System.Math.Max(value, low), high);
        }
    }
}
