/*
 * A named point tied to a frame, with an optional position record. Pos holds x, y, rotation and
 * two scale factors.
 */
using asset.animation.serialization.proto;
using com.dyuproject.protostuff;

namespace asset.animation.serialization.proto
{

	public class PD_AnimLocator
	{
		[Tag(1)]
		public string name;
		[Tag(2)]
		public int frame;
		[Tag(3)]
		public Pos pos;

		public class Pos
		{
			[Tag(1)]
			public float x;
			[Tag(2)]
			public float y;
			[Tag(3)]
			public float rot;
			[Tag(4)]
			public float sx;
			[Tag(5)]
			public float sy;

			/// <summary>
			/// The no-argument form places the point at the origin with zero rotation.
			/// </summary>
			public Pos() : this(0.0f, 0.0f, 0.0f)
			{
			}

			/// <summary>
			/// Scale defaults to 1 on both axes when only position and rotation are given.
			/// </summary>
			public Pos(float x, float y, float rotation) : this(x, y, rotation, 1.0f, 1.0f)
			{
			}

			public Pos(float x, float y, float rotation, float sx, float sy)
			{
				this.x = x;
				this.y = y;
				this.rot = rotation;
				this.sx = sx;
				this.sy = sy;
			}
		}

		public PD_AnimLocator()
		{
		}

		public PD_AnimLocator(string name, int frame)
		{
			this.name = name;
			this.frame = frame;
		}
	}

}
