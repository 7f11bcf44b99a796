/*
 * JSON-side atlas shape with a size and an untyped item list; BundleFromJson parses atlas JSON
 * into PD_Atlas instead.
 */
using System.Collections.Generic;

namespace asset.animation.serialization.json
{

	public class Atlas
	{
		public int width;

		public int height;
		public List<object> atlas;
	}

}
