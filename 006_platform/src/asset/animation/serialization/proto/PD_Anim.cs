/*
 * Protobuf-tagged animation with a name, fps, frames and locators. The parts-based constructor
 * first groups flat parts into frames by their frame index. It then hands off to the full
 * constructor, which keeps the defaults for a null name or a non-positive fps.
 */
using asset.animation.serialization.proto;
using com.dyuproject.protostuff;
using System.Collections.Generic;

namespace asset.animation.serialization.proto
{

	public class PD_Anim
	{
		[Tag(1)]
		public string name = "Unnamed";
		[Tag(2)]
		public float fps = 24.0f;
		[Tag(3)]
		public List<PD_AnimFrame> frames = new List<PD_AnimFrame>();
		[Tag(4)]
		public List<PD_AnimLocator> locators = new List<PD_AnimLocator>();

		public PD_Anim()
		{
		}

		public PD_Anim(string name, List<PD_AnimFramePart> parts, List<PD_AnimLocator> locators, float fps) : this(name, GetFramesFor(parts), locators, fps, 0)
		{
		}

		/// <summary>
		/// The int parameter only gives this overload its own signature; its value is never read.
		/// </summary>
		public PD_Anim(string name, List<PD_AnimFrame> frames, List<PD_AnimLocator> locators, float fps, int _dummy)
		{
			if (name != null)
			{
				this.name = name;
			}
			if (fps > 0.0f)
			{
				this.fps = fps;
			}
			this.frames = frames;
			this.locators = locators;
		}

		/// <summary>
		/// Builds a dense frame list from 0 to the highest part.frame. For example, parts with
		/// frames 0, 2, 2 yield three frames, with frame 1 empty and frame 2 holding both parts in
		/// input order. An empty list yields no frames, a null list throws, and a negative frame
		/// index fails on indexing.
		/// </summary>
		private static List<PD_AnimFrame> GetFramesFor(List<PD_AnimFramePart> parts)
		{
			List<List<PD_AnimFramePart>> partsByFrame = new List<List<PD_AnimFramePart>>();
			foreach (PD_AnimFramePart part in parts)
			{
				int frame = part.frame;
				if (frame >= partsByFrame.Count)
				{
					// Pads with empty lists up to and including the part's frame index.
					for (int i = partsByFrame.Count; i <= frame; i++)
					{
						partsByFrame.Add(new List<PD_AnimFramePart>());
					}
				}
				partsByFrame[frame].Add(part);
			}
			List<PD_AnimFrame> frames = new List<PD_AnimFrame>(partsByFrame.Count);
			for (int i = 0; i < partsByFrame.Count; i++)
			{
				frames.Add(new PD_AnimFrame(i, partsByFrame[i]));
			}
			return frames;
		}
	}

}
