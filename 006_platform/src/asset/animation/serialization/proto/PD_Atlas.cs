/*
 * Protobuf-tagged sprite atlas: width, height and the list of sprite items. Its only constructor
 * takes all three, and the item list is stored by reference.
 */
using asset.animation.serialization.proto;
using com.dyuproject.protostuff;
using System.Collections.Generic;

namespace asset.animation.serialization.proto
{

	public class PD_Atlas
	{
		[Tag(1)]
		public int width;
		[Tag(2)]
		public int height;
		[Tag(3)]
		public List<PD_AtlasItem> atlas = new List<PD_AtlasItem>();

		public PD_Atlas(int width, int height, List<PD_AtlasItem> atlasItems)
		{
			this.width = width;
			this.height = height;
			this.atlas = atlasItems;
		}
	}

}
