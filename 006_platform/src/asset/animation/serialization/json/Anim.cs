/*
 * Gson shape of one element of the animation JSON array: a header, the flat list of frame parts
 * and the locators.
 */
using asset.animation.serialization.proto;
using System.Collections.Generic;

namespace asset.animation.serialization.json
{

	public class Anim
	{
		/// <summary>
		/// BundleFromJson reads only the header's name and fps.
		/// </summary>
		public Header anim = null;
		public List<PD_AnimFramePart> frames = null;
		public List<PD_AnimLocator> locators = null;

		public class Header
		{
			public string name;
			public int frames = 0;
			public int fps = 24;
			public int version = 1;
			public float scale = 1;
		}
	}

}
