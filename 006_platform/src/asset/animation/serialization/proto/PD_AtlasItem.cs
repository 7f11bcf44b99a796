/*
 * One sprite rectangle in the atlas: id, x and y, w and h, then realW and realH, in the order the
 * JSON array gives them.
 */
using asset.animation.serialization.proto;
using com.dyuproject.protostuff;

namespace asset.animation.serialization.proto
{

	public class PD_AtlasItem
	{
		[Tag(1)]
		public short id;
		[Tag(2)]
		public int x;
		[Tag(3)]
		public int y;
		[Tag(4)]
		public int w;
		[Tag(5)]
		public int h;
		[Tag(6)]
		public int realW;
		[Tag(7)]
		public int realH;
	}

}
