using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay.Client.Art
{
	/// <summary>
	/// The shape of the unit sprites: scale, draw and shadow offsets,
	/// render queues and flash timings.
	/// </summary>
	public static class UnitArt
	{
		/// <summary>The unit sprites' base scale.</summary>
		public const float BaseScale = 1f / 7f;

		/// <summary>Extra scale on every rendered sprite.</summary>
		public const float RenderScaleFactor = 1.1f;

		/// <summary>World units per pixel.</summary>
		public const float PixelScale = 0.01f;

		/// <summary>Vertical draw offset.</summary>
		public const float DrawOffsetY = 0.4f;

		/// <summary>Depth offset per column.</summary>
		public const float DrawOffsetPerColumn = 0.02f;

		/// <summary>Factor from draw offset to shadow offset.</summary>
		public const float ShadowOffsetFactor = -0.675f;

		/// <summary>Shadow height relative to the sprite.</summary>
		public const float ShadowHeightFactor = 0.5f;

		/// <summary>The shadow colour, 0xRRGGBB.</summary>
		public const uint ShadowColorHex = 0x3D241B;

		/// <summary>The shadow's render queue.</summary>
		public const int ShadowRenderQueue = 9999;

		/// <summary>Hit flash duration (0.1 s).</summary>
		public const float HitFlashSeconds = 0.1f;

		/// <summary>Surge flash duration (0.5 s).</summary>
		public const float SurgeFlashSeconds = 0.5f;

		/// <summary>Board-animation scale.</summary>
		public const float BoardAnimationScale = 0.14f;

		/// <summary>Scale of summon effect animations.</summary>
		public const float SummonEffectScale = 0.5f;

		/// <summary>
		/// The sprite's base rotation, in euler degrees.
		/// </summary>
		public static readonly Vec3 SpriteEuler = new Vec3(0, 180, 180);

		public static Rgba ShadowColor => Rgba.FromHex24(ShadowColorHex);

		/// <returns>1 facing right, -1 facing left (x is mirrored).</returns>
		public static int DirectionMod(bool left) => left ? -1 : 1;

		/// <returns>The base scale, times the multiplier.</returns>
		public static float UnitBaseScale(float baseScaleMult = 1) =>
			baseScaleMult == 1 ? BaseScale : BaseScale * baseScaleMult;

		/// <summary>The mesh's own scale, mirrored by the direction.</summary>
		public static Vec3 RenderScale(int directionMod, ScalePos modifier, float baseScaleMult = 1)
		{
			float s = UnitBaseScale(baseScaleMult);
			float k = modifier.Scale * RenderScaleFactor;
			// Only x carries the direction, mirroring the sprite horizontally.
			return new Vec3(directionMod * s * k, s * k, s * k);
		}

		/// <summary>
		/// Where the sprite is drawn relative to its tile.
		/// </summary>
		public static Vec3 DrawOffset(ScalePos modifier, int column, float baseScaleMult = 1)
		{
			// OffsetX is multiplied by k twice, so it scales as k squared.
			float k = baseScaleMult * modifier.Scale;
			return new Vec3(
				k * modifier.OffsetX * k,
				k * (DrawOffsetY + modifier.OffsetY),
				DrawOffsetPerColumn * column);
		}

		/// <summary>The shadow hangs under the unit.</summary>
		public static Vec3 ShadowOffset(Vec3 drawOffset) => new Vec3(
			drawOffset.X * ShadowOffsetFactor,
			drawOffset.Y * ShadowOffsetFactor,
			drawOffset.Z * ShadowOffsetFactor);

		public static Vec3 ShadowScale(Vec3 renderScale) =>
			new Vec3(renderScale.X, ShadowHeightFactor * renderScale.Y, renderScale.Z);

		/// <summary>Where a locator sits relative to the unit.</summary>
		public static Vec3 LocatorOffset(int directionMod, AnimLocator locator, float baseScaleMult = 1)
		{
			// The multiplier enters both here and below, so the offset scales by its square.
			float s = UnitBaseScale(baseScaleMult);
			return new Vec3(
				directionMod * locator.Pos.X * s * baseScaleMult,
				-locator.Pos.Y * s * baseScaleMult,
				0);
		}

		/// <summary>Each row draws above the one before.</summary>
		public static int UnitRenderQueue(int row) => 90000 + row;

		/// <summary>
		/// An animation and its variants ("attack", then
		/// "attack_s1"..), lower-cased and sorted with ordinal - not
		/// linguistic - comparison.
		/// </summary>
		public static List<string> AttackSequence(IEnumerable<string> animationNames, string name = "attack")
		{
			name = name.ToLowerInvariant();
			string prefix = name + "_s";
			var list = new List<string>();
			foreach (string animationName in animationNames)
			{
				string candidate = animationName.ToLowerInvariant();
				// "attack_s1" matches but "attacks" does not; the prefix includes "_s".
				if (candidate == name || candidate.StartsWith(prefix, StringComparison.Ordinal))
					list.Add(candidate);
			}
			// Ordinal order puts "attack_s10" before "attack_s2".
			list.Sort(StringComparer.Ordinal);
			return list;
		}

		/// <returns>Mono's String.GetHashCode</returns>
		public static int MonoStringHash(string s)
		{
			// Reproduces the runtime hash so tints match across platforms; overflow wraps in the
			// default unchecked context.
			int h1 = 0, i = 0;
			for (int n = s.Length - 1; i < n; i += 2)
			{
				// (h << 5) - h is h * 31.
				h1 = ((h1 << 5) - h1) + s[i];
				h1 = ((h1 << 5) - h1) + s[i + 1];
			}
			if (i < s.Length)
				h1 = ((h1 << 5) - h1) + s[i];
			return h1;
		}

		/// <summary>
		/// A tint from the card name's hash, as a colour.
		/// </summary>
		public static Rgba DummyTint(string cardName) =>
			Rgba.FromHex24((uint)(MonoStringHash(cardName) & 0xFFFFFF));

		/// <summary>Offset of summon effect animations.</summary>
		public static readonly Vec3 SummonEffectOffset = new Vec3(0.15f, 0f, 0f);

		/// <summary>Offset of board animations.</summary>
		public static readonly Vec3 BoardAnimationOffset = new Vec3(0f, 0.5f, 0f);
	}
}
