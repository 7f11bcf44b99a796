/*
 * Builds, per source frame mesh, a copy whose quads are cut into smaller pieces and pushed
 * sideways, so the glow widens around the cost plaque. For hands out Widen only for cards with a
 * generic cost. Widen caches one built mesh per source, and Release destroys every cached mesh and
 * empties the cache. Build cuts each quad at the columns from CutsAcross and the rows from
 * CutsDown, then moves every new vertex with WidenX.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CallersBane.Client.Expansion.GenericCosts
{
	// Rebuilds the card's glow mesh so that it widens around the longer cost plaque.
	public sealed class GenericCostGlow
	{
		public const float Shift = 84.82058f;

		private const float GlowUnitsPerCardUnit = 63.063633f;

		// Column the widening is centred on.
		public const float CentreX = -5;
		// Distances from CentreX where the middle ends, the sides end and the effect stops.
		private const float MiddleHalf = 40;
		private const float SideEnd = 155;
		private const float CornerStart = 300;
		// Full effect at and below FullDownTo, fading out in steps up to FadeEnd.
		private const float FullDownTo = -380;
		private const float FadeEnd = -310;
		private const int FadeSteps = 4;

		/// <summary>
		/// Maps each source mesh to its widened copy; the copies are destroyed only by Release.
		/// </summary>
		private readonly Dictionary<Mesh, Mesh> widened = new Dictionary<Mesh, Mesh>();

		// Only a card with a generic cost gets the widened glow.
		public Func<Mesh, Mesh> For(int generic)
		{
			return generic > 0 ? (Func<Mesh, Mesh>)Widen : null;
		}

		public Mesh Widen(Mesh frame)
		{
			if (frame == null) return null;
			Mesh mesh;
			if (!widened.TryGetValue(frame, out mesh)) widened[frame] = mesh = Build(frame);
			return mesh;
		}

		public void Release()
		{
			foreach (var mesh in widened.Values) UnityEngine.Object.Destroy(mesh);
			widened.Clear();
		}

		// Pushes x away from CentreX: stretched within the middle, shifted along the sides and
		// easing back to no shift at CornerStart.
		public static float WidenX(float x, float y)
		{
			// Between FullDownTo and FadeEnd the effect fades linearly: at y = -345, fade is (-310
			// + 345) / 70 = 0.5, so the point moves half its full shift.
			var fade = y <= FullDownTo ? 1 : y >= FadeEnd ? 0 : (FadeEnd - y) / (FadeEnd - FullDownTo);
			var from = Math.Abs(x - CentreX);
			if (fade <= 0 || from >= CornerStart) return x;
			float shift;
			if (from <= MiddleHalf)
			{
				// At full fade, x = 15 gives from = 20 and shift = 20 × 124.82 / 40 ≈ 62.41, so
				// the result is about 57.41. The pieces meet: from = 40 gives 40 + Shift in both
				// formulas, and from = 300 returns 300, with no shift.
				shift = from * (MiddleHalf + Shift) / MiddleHalf;
			}
			else if (from <= SideEnd)
			{
				shift = from + Shift;
			}
			else
			{
				shift = (SideEnd + Shift) + (from - SideEnd) * (CornerStart - SideEnd - Shift) / (CornerStart - SideEnd);
			}
			return CentreX + Math.Sign(x - CentreX) * (from + fade * (shift - from));
		}

		private static IEnumerable<float> CutsAcross()
		{
			yield return CentreX - MiddleHalf;
			yield return CentreX + MiddleHalf;
			yield return CentreX - SideEnd;
			yield return CentreX + SideEnd;
			yield return CentreX - CornerStart;
			yield return CentreX + CornerStart;
		}

		private static IEnumerable<float> CutsDown()
		{
			// Five rows from -380 to -310 in steps of 17.5, so the fade is sampled at vertices
			// rather than spread across one tall quad.
			for (var step = 0; step <= FadeSteps; step++) yield return FullDownTo + (FadeEnd - FullDownTo) * step / FadeSteps;
		}

		private static Mesh Build(Mesh frame)
		{
			var vertices = frame.vertices;
			var uvs = frame.uv;
			var colours = frame.colors;
			var normals = frame.normals;
			var hasColours = colours.Length == vertices.Length;
			var hasNormals = normals.Length == vertices.Length;
			var deformed = new List<Vector3>();
			var deformedUvs = new List<Vector2>();
			var deformedColours = new List<Color>();
			var deformedNormals = new List<Vector3>();
			var triangles = new List<int>();
			// Vertices are read four at a time, and a trailing group of fewer than four is
			// skipped. Within a quad, s runs from vertex q+2 to q+3, and t runs from q+2 towards
			// q.
			for (var q = 0; q + 3 < vertices.Length; q += 4)
			{
				// Cutting at the piece boundaries gives every kink of WidenX its own vertex.
				// Moving only the original corners would bend the glow in a straight line across
				// them.
				var columns = Cuts(vertices[q + 2].x, vertices[q + 3].x, CutsAcross());
				var rows = Cuts(vertices[q + 2].y, vertices[q].y, CutsDown());
				for (var row = 0; row + 1 < rows.Count; row++)
				for (var column = 0; column + 1 < columns.Count; column++)
				{
					var first = deformed.Count;
					foreach (var corner in new[]
					{
						new { S = columns[column], T = rows[row + 1] },
						new { S = columns[column + 1], T = rows[row + 1] },
						new { S = columns[column], T = rows[row] },
						new { S = columns[column + 1], T = rows[row] },
					})
					{
						var v = Lerp(vertices, q, corner.S, corner.T);
						deformed.Add(new Vector3(WidenX(v.x, v.y), v.y, v.z));
						deformedUvs.Add(Lerp(uvs, q, corner.S, corner.T));
						if (hasColours)
							deformedColours.Add(Color.Lerp(
								Color.Lerp(colours[q + 2], colours[q + 3], corner.S),
								Color.Lerp(colours[q], colours[q + 1], corner.S), corner.T));
						if (hasNormals) deformedNormals.Add(Lerp(normals, q, corner.S, corner.T));
					}
					triangles.AddRange(new[] { first, first + 2, first + 3, first, first + 3, first + 1 });
				}
			}
			var mesh = new Mesh { vertices = deformed.ToArray(), uv = deformedUvs.ToArray() };
			if (hasColours) mesh.colors = deformedColours.ToArray();
			if (hasNormals) mesh.normals = deformedNormals.ToArray();
			mesh.triangles = triangles.ToArray();
			return mesh;
		}

		// Fractions along the quad where the cuts fall, with its two ends, sorted.
		private static List<float> Cuts(float from, float to, IEnumerable<float> cuts)
		{
			var positions = new List<float> { 0, 1 };
			// A quad with no extent on this axis keeps only its ends, which also avoids dividing
			// by zero. Cuts that fall exactly on an end are dropped, so no end appears twice.
			if (from != to)
				foreach (var cut in cuts)
				{
					var position = (cut - from) / (to - from);
					if (position > 0 && position < 1) positions.Add(position);
				}
			positions.Sort();
			return positions;
		}

		private static Vector3 Lerp(Vector3[] corners, int q, float s, float t)
		{
			return Vector3.Lerp(Vector3.Lerp(corners[q + 2], corners[q + 3], s), Vector3.Lerp(corners[q], corners[q + 1], s), t);
		}

		private static Vector2 Lerp(Vector2[] corners, int q, float s, float t)
		{
			return Vector2.Lerp(Vector2.Lerp(corners[q + 2], corners[q + 3], s), Vector2.Lerp(corners[q], corners[q + 1], s), t);
		}
	}
}
