/*
 * Root protobuf message holding the animation list. The list constructor stores the given list
 * itself, not a copy.
 */
using asset.animation.serialization.proto;
using com.dyuproject.protostuff;
using System.Collections.Generic;

namespace asset.animation.serialization.proto
{

	public class PD_AnimCollection
	{
		[Tag(1)]
		public List<PD_Anim> animations = new List<PD_Anim>();

		public PD_AnimCollection()
		{
		}

		public PD_AnimCollection(List<PD_Anim> animations)
		{
			this.animations = animations;
		}
	}

}
