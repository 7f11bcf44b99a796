/*
 * One placed mesh in a frame, holding a mesh id, a layer, packed color bits, and matrix values a
 * to d with translation tx and ty.
 */
using asset.animation.serialization.proto;
using com.dyuproject.protostuff;

namespace asset.animation.serialization.proto
{

	public class PD_AnimFramePart
	{
		/// <summary>
		/// This field has no Tag; PD_Anim only uses it to group parts into frames.
		/// </summary>
		[java.lang.Deprecated]
		public int frame = 0;
		[Tag(2)]
		public short meshId = 0;
		[Tag(3)]
		public short layer = 0;
		/// <summary>
		/// Defaults to all bits set when the JSON gives no color.
		/// </summary>
		[Tag(5)]
		public int colorBits = unchecked((int)0xFFFFFFFF);
		[Tag(10)]
		public float a;
		[Tag(11)]
		public float b = 0;
		[Tag(12)]
		public float c = 0;
		[Tag(13)]
		public float d;
		[Tag(14)]
		public float tx = 0;
		[Tag(15)]
		public float ty = 0;
	}

}
