/*
 * Converts between pixels, dp and sp using factors that Init must set first; each conversion
 * throws while density is zero or negative. Results are rounded by adding 0.5; px2dip truncates to
 * int, while the others keep the fraction.
 */
using System;
namespace Net.Galvonix.UI
{
    public  class DensityUtils
    {
        public static float density { get; private set; } = 0f;
        public static float scaledDensity { get; private set; } = 0f;

        public static void Init(float _density, float _scaledDensity = -1f)
        {
            density = _density;
            // A missing or non-positive scaled density falls back to density, so Init(3f) sets
            // both to 3.
            scaledDensity = _scaledDensity <= 0f ? _density : _scaledDensity;
        }

        public static int px2dip(float pxValue)
        {
            if (density <= 0f)
                throw new Exception("DensityUtils density no inited");
            // Example: 100 px at density 2.75 gives 36.36 + 0.5, which truncates to 36.
            return (int)(pxValue / density + 0.5f);
        }

        public static float dp2px(float dpValue)
        {
            if (density <= 0f)
                throw new Exception("DensityUtils density no inited");
            return (float)(dpValue * density + 0.5);
        }

        public static float sp2px(float spValue)
        {
            if (density <= 0f)
                throw new Exception("DensityUtils scaledDensity no inited");
            return (float)(spValue * scaledDensity + 0.5f);
        }

        public static float px2sp(float pxValue)
        {
            if (density <= 0f)
                throw new Exception("DensityUtils scaledDensity no inited");
            return (float)(pxValue / scaledDensity + 0.5f);
        }
    }
}
