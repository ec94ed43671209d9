using System;

namespace Falcon.Utilities
{
    /// <summary>
    /// Caches the text of whole numbers so a per-frame readout does not build a new string each
    /// frame. Each value is reduced to a key (keyOf), snapped to the range min..max in steps of
    /// step, and formatted (format) once on first use.
    /// </summary>
    public class CacheIntString
    {
        private readonly Func<int, int> keyOf;
        private readonly Func<int, string> format;
        private readonly int min;
        private readonly int step;
        private readonly string[] cache;

        /// <summary>
        /// Example: (v => v % 1000, v => v.ToString("0"), 0, 999, 1) caches "0" to "999".
        /// </summary>
        public CacheIntString(Func<int, int> keyOf, Func<int, string> format, int min, int max, int step)
        {
            this.keyOf = keyOf;
            this.format = format;
            this.min = min;
            this.step = Math.Max(1, step);
            cache = new string[Math.Max(0, max - min) / this.step + 1];
        }

        /// <summary>
        /// The cached text of value. Keys outside min..max use the nearest end of the range.
        /// </summary>
        public string this[int value]
        {
            get
            {
                int index = Math.Clamp((keyOf(value) - min) / step, 0, cache.Length - 1);
                return cache[index] ??= format(min + index * step);
            }
        }
    }
}
