namespace CallersBane.Gameplay.Client
{
	/// <summary>
	/// The motion constants the live and headless clients share.
	/// </summary>
	public static class MotionConstants
	{
		/// <summary>
		/// How long a step between cells takes (0.26 s).
		/// </summary>
		public const float MoveTweenSeconds = 0.26f;

		/// <summary>
		/// How close the unit gets to its target when attacking.
		/// </summary>
		public const float AttackStopDistance = 0.35f;

		/// <summary>
		/// The approach speed of a melee attack (world units/s).
		/// </summary>
		public const float AttackApproachSpeed = 7.4f;

		/// <summary>The held beat at the target.</summary>
		public const float AttackStopTime = 0.19f;

		/// <summary>Delay before the impact dust at the target.</summary>
		public const float AttackDustDelay = 0.065f;

		/// <summary>Time to walk back after an attack.</summary>
		public const float AttackRetreatSeconds = 0.25f;

		/// <summary>
		/// Z offset for attacks on a tile.
		/// </summary>
		public const float AttackTileZOffset = 0.8f;

		/// <summary>Z offset for attacks on an idol.</summary>
		public const float AttackIdolZOffset = 0.6f;
	}

	/// <summary>One key of a projectile animation's travel curve.</summary>
	public struct ProjectileLocator
	{
		/// <summary>
		/// Time into the animation, in seconds.
		/// </summary>
		public float Seconds;
		public float X;
	}
}
