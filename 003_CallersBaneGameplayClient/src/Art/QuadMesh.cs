using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay.Client.Art
{
	/// <summary>
	/// A sprite quad as flat arrays: four vertices and their UVs.
	/// </summary>
	public sealed class QuadMesh
	{
		/// <summary>Four vertices of x/y/z.</summary>
		public readonly float[] Vertices = new float[4 * 3];

		/// <summary>Matching u/v, with v flipped to 1 - v.</summary>
		public readonly float[] Uvs = new float[4 * 2];

		public QuadMesh(float w, float h, float up, float vp, float us, float vs)
		{
			// Vertices 0 and 1 are the top edge at y = h; 2 and 3 the bottom at y = 0.
			Set(Vertices, 0, 0, h, 0);
			Set(Vertices, 1, w, h, 0);
			Set(Vertices, 2, 0, 0, 0);
			Set(Vertices, 3, w, 0, 0);

			// v is flipped.
			SetUv(2, up, 1 - vp);
			SetUv(3, up + us, 1 - vp);
			SetUv(0, up, 1 - (vp + vs));
			SetUv(1, up + us, 1 - (vp + vs));
		}

		private static void Set(float[] a, int i, float x, float y, float z)
		{
			a[3 * i] = x;
			a[3 * i + 1] = y;
			a[3 * i + 2] = z;
		}

		private void SetUv(int i, float u, float v)
		{
			Uvs[2 * i] = u;
			Uvs[2 * i + 1] = v;
		}

		/// <summary>
		/// Two triangles, 0-2-3 and 0-3-1, indexed into the four vertices.
		/// </summary>
		public static readonly int[] Triangles = { 0, 2, 3, 0, 3, 1 };
	}

	/// <summary>
	/// A frame's parts as a single mesh: every part's quad carried through its
	/// transform, concatenated, each vertex coloured by its part.
	/// </summary>
	public sealed class FrameMesh
	{
		public readonly int VertexCount;
		public readonly float[] Vertices;
		public readonly float[] Uvs;
		public readonly Rgba[] Colors;
		public readonly int[] Triangles;

		internal FrameMesh(int parts)
		{
			VertexCount = parts * 4;
			Vertices = new float[VertexCount * 3];
			Uvs = new float[VertexCount * 2];
			Colors = new Rgba[VertexCount];
			Triangles = new int[parts * 6];
		}

		public static FrameMesh Combine(IList<AnimFramePart> parts)
		{
			var mesh = new FrameMesh(parts.Count);
			for (int p = 0; p < parts.Count; p++)
			{
				var part = parts[p];
				// 0xFFFFFFFF means untinted; any other value is read as 0xAARRGGBB.
				var color = part.ColorBits == 0xFFFFFFFFL ? Rgba.White : Rgba.FromHex32((uint)part.ColorBits);
				float a = part.A, b = part.B, c = part.C, d = part.D, tx = part.Tx, ty = part.Ty;
				var quad = part.Quad;
				for (int v = 0; v < 4; v++)
				{
					float qx = quad.Vertices[3 * v], qy = quad.Vertices[3 * v + 1], qz = quad.Vertices[3 * v + 2];
					// The affine row: (A, C, 0, Tx) . (x, y, z, 1), (B, D, 0, Ty) . same.
					float x = a * qx + c * qy + 0 * qz + tx;
					// z is always 0 and w always 1, so the divide below never runs.
					float y = b * qx + d * qy + 0 * qz + ty;
					float z = 0 * qx + 0 * qy + 0 * qz + 0;
					float w = 0 * qx + 0 * qy + 0 * qz + 1;
					if (w != 1)
					{
						// The projective divide.
						w = 1 / w;
						x *= w;
						y *= w;
						z *= w;
					}

					int i = 4 * p + v;
					mesh.Vertices[3 * i] = x;
					mesh.Vertices[3 * i + 1] = y;
					mesh.Vertices[3 * i + 2] = z;
					mesh.Uvs[2 * i] = quad.Uvs[2 * v];
					mesh.Uvs[2 * i + 1] = quad.Uvs[2 * v + 1];
					mesh.Colors[i] = color;
				}

				for (int t = 0; t < 6; t++)
					mesh.Triangles[6 * p + t] = 4 * p + QuadMesh.Triangles[t];
			}
			return mesh;
		}

		public static readonly FrameMesh Empty = new FrameMesh(0);
	}
}
