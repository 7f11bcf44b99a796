/*
 * One frame of an animation: its index and the parts drawn in it. It is built by PD_Anim's
 * grouping, and the parts list is held by reference.
 */
using asset.animation.serialization.proto;
using com.dyuproject.protostuff;
using System.Collections.Generic;

namespace asset.animation.serialization.proto
{

	public class PD_AnimFrame
	{
		[Tag(1)]
		public int frame = 0;
		[Tag(2)]
		public List<PD_AnimFramePart> parts = new List<PD_AnimFramePart>();

		public PD_AnimFrame()
		{
		}

		public PD_AnimFrame(int frame, List<PD_AnimFramePart> parts)
		{
			this.frame = frame;
			this.parts = parts;
		}
	}

}
