/*
 * Holds a colour as four float channels and builds it from packed hex, scaling each byte by 1/255.
 * Equality compares all four channels exactly, and the hash mixes them with powers of 31.
 */
namespace CallersBane.Gameplay.Client.Art
{
	/// <summary>
	/// A colour as four floats, 1.0 being full intensity.
	/// </summary>
	public struct Rgba : System.IEquatable<Rgba>
	{
		public float R, G, B, A;

		public Rgba(float r, float g, float b, float a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		/// <summary>A packed 0xAARRGGBB colour.</summary>
		public static Rgba FromHex32(uint hex)
		{
			// Example: 0x80FF0000 gives alpha 128/255 ≈ 0.502, red 1, and green and blue 0.
			float a = (hex >> 24) * (1f / 255);
			float r = ((hex >> 16) & 0xFF) * (1f / 255);
			float g = ((hex >> 8) & 0xFF) * (1f / 255);
			float b = (hex & 0xFF) * (1f / 255);
			return new Rgba(r, g, b, a);
		}

		/// <summary>A 0xRRGGBB colour, full alpha.</summary>
		public static Rgba FromHex24(uint hex) => FromHex32((hex & 0xFFFFFF) | 0xFF000000);

		public bool Equals(Rgba o) => R == o.R && G == o.G && B == o.B && A == o.A;

		public override bool Equals(object o) => o is Rgba rgba && Equals(rgba);

		public override int GetHashCode() =>
			R.GetHashCode() ^ (G.GetHashCode() * 31) ^ (B.GetHashCode() * 31 * 31) ^ (A.GetHashCode() * 31 * 31 * 31);

		public override string ToString() => "RGBA(" + R + ", " + G + ", " + B + ", " + A + ")";

		public static readonly Rgba White = new Rgba(1, 1, 1, 1);
	}
}
