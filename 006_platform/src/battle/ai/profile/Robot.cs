/*
 * Abstract profile for computer players. It copies the id, uuid, name and user uuid from a given
 * profile and marks its local data as a system profile. Incoming platform messages are wrapped in
 * PlatformMessage and passed to the core robot returned by CoreRobot. Equality and hashing go by
 * instance identity, so two robots built from the same profile are not equal.
 */
using CallersBane.Gameplay;
using platform.message;
using platform.model.entity;
using battle.ai.profile;
using java.lang;
using System.Collections.Generic;

namespace battle.ai.profile
{

	public abstract class Robot : Profile, java.util.IJavaHashCode
	{
		private Game game;

		public abstract CallersBane.Gameplay.Robot CoreRobot();

		protected Robot(Profile robotProfile) : base(robotProfile.Id(), robotProfile.GetUuid(), robotProfile.name, robotProfile.userUuid)
		{
			LocalData().SetSystemProfile();
		}

		protected Robot(Profile robotProfile, Game game) : this(robotProfile)
		{
			this.game = game;
		}

		public Game GetGame()
		{
			return game;
		}

		public virtual void SetGame(Game game)
		{
			this.game = game;
		}

		public void Handle(platform.message.Message msg)
		{
			CallersBane.Gameplay.Robot robot = CoreRobot();
			// With no core robot the message is not delivered; the empty block only takes and
			// releases this instance's monitor.
			if (robot == null)
			{
				lock (this)
				{
				}
			}
			else
			{
				robot.Handle(new PlatformMessage(msg));
			}
		}

		public sealed class PlatformMessage : CallersBane.Gameplay.Message
		{
			public readonly platform.message.Message Msg;

			public PlatformMessage(platform.message.Message msg)
			{
				this.Msg = msg;
			}
		}

		/// <summary>
		/// By default, the effects are returned unchanged; subclasses such as AiRobot hand them to
		/// their core robot.
		/// </summary>
		public virtual List<Effect> RespondTo(List<Effect> effects)
		{
			return effects;
		}

		public override bool Equals(object other)
		{
			// Identity comparison: a Robot equals only itself.
			return other is Robot && (object)this == other;
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		/// <summary>
		/// Java-style hash, also based on identity, consistent with Equals.
		/// </summary>
		int java.util.IJavaHashCode.JavaHashCode()
		{
			return java.util.JavaHash.IdentityHashCode(this);
		}

	}

}
