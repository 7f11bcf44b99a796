using System;
using System.Collections.Generic;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>The feel of arrival: a moment's beats shake the whole map
    /// for their seconds, and however many shake at once their summed
    /// offset never passes a fixed ceiling. Pure apart from its clock
    /// argument, so tests drive it by value.</summary>
    public sealed class Jolt
    {
        /// <summary>The ceiling: however many beats shake at once, the map
        /// never moves farther than this.</summary>
        public const float MaxPixels = 6f;

        readonly float phaseX;
        readonly float phaseY;
        readonly List<Shake> shakes = new List<Shake>();

        public Jolt(int seed)
        {
            var random = new System.Random(seed);
            // Random phases from the seed keep one map's tremor steady from run to run while
            // different seeds shake differently.
            phaseX = (float)(random.NextDouble() * Math.PI * 2);
            phaseY = (float)(random.NextDouble() * Math.PI * 2);
        }

        /// <summary>Starts a shake that eases off over its seconds, at most
        /// as hard as the ceiling whatever the beat asked for.</summary>
        public void Kick(float pixels, float seconds, float now)
        {
            shakes.Add(new Shake(Math.Min(pixels, MaxPixels), seconds, now, false));
        }

        /// <summary>A shake that builds instead, growing over its seconds
        /// until it ends.</summary>
        public void Rumble(float pixels, float seconds, float now)
        {
            shakes.Add(new Shake(Math.Min(pixels, MaxPixels), seconds, now, true));
        }

        public bool Active(float now)
        {
            return shakes.Exists(s => now < s.Start + s.Seconds);
        }

        /// <summary>The map's current offset: a tremor summed over every
        /// active shake, finished ones having retired — never past the
        /// ceiling, so any number of beats shake no harder than one.</summary>
        public Vector2 Offset(float now)
        {
            // Finished shakes are dropped before summing, so t stays below 1 and a decaying shake
            // never comes out negative.
            shakes.RemoveAll(s => now >= s.Start + s.Seconds);

            float pixels = 0f;

            foreach (Shake s in shakes)
            {
                float t = Math.Max(0f, now - s.Start) / s.Seconds;
                // A kick eases off as (1 - t)² and a rumble builds as t²; 6 pixels at the halfway
                // mark gives 1.5 either way.
                pixels += s.Pixels * (s.Builds ? t * t : (1 - t) * (1 - t));
            }

            pixels = Math.Min(pixels, MaxPixels);

            if (pixels <= 0f) return Vector2.zero;

            // Sines at unrelated rates with weights 0.65 and 0.35 give an irregular tremor whose
            // axes each stay within ±1.
            float x = (float)(Math.Sin(now * 53 + phaseX) * 0.65 + Math.Sin(now * 31 + phaseY) * 0.35);
            float y = (float)(Math.Sin(now * 47 + phaseY) * 0.65 + Math.Sin(now * 29 + phaseX) * 0.35);

            var offset = new Vector2(x, y) * pixels;

            // The two axes can combine to about 1.41 times the pixel total, so the length is
            // capped again here.
            return offset.magnitude > MaxPixels ? offset.normalized * MaxPixels : offset;
        }

        sealed class Shake
        {
            public Shake(float pixels, float seconds, float start, bool builds)
            {
                Pixels = pixels;
                // A floor on the seconds keeps the division by it in Offset away from zero.
                Seconds = Math.Max(0.01f, seconds);
                Start = start;
                Builds = builds;
            }

            public float Pixels { get; }
            public float Seconds { get; }
            public float Start { get; }
            public bool Builds { get; }
        }
    }
}
