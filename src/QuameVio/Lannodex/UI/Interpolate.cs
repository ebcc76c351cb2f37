using UnityEngine;

namespace QuameVio.Lannodex
{
    public static class Interpolate
    {
        /// <summary>
        /// Quadratic ease-out from start over distance. Elapsed time is clamped to 0..duration, so
        /// the result never passes start + distance; a duration of 0 or less gives the end value.
        /// </summary>
        public static float EaseOutQuad(float start, float distance, float elapsedTime, float duration)
        {
            if (duration <= 0F)
            {
                return start + distance;
            }

            float t = Mathf.Clamp01(elapsedTime / duration);
            return -distance * t * (t - 2F) + start;
        }
    }
}
