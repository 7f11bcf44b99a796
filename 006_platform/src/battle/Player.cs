/*
 * Binds a gameplay-core player to its platform Game and Profile, and passes through the core's
 * board, hand, card stacks, deck, resources, units and surrender state.
 */
using System.Collections.Generic;
using battle.ai.profile;
using CallersBane.Gameplay;
using platform.model.entity;
using Robot = battle.ai.profile.Robot;

namespace battle
{
	public class Player
	{
		/// <summary>
		/// Holds the core's array reference, so both names share one array.
		/// </summary>
		public static readonly float[] TierRewardMultiplierDelta = CallersBane.Gameplay.Player.TierRewardMultiplierDelta;
		
		public Profile profile;
		private readonly Game game;
		private readonly CallersBane.Gameplay.Player core;

		
		public Player(Game game, CallersBane.Gameplay.Player core, Profile profile)
		{
			this.game = game;
			this.core = core;
			this.profile = profile;
			// The core's flag is computed once, from the profile passed here: true for robots and
			// system profiles.
			core.IsRobotOrSystemProfile = profile is Robot || profile.IsSystemProfile();
		}

		public CallersBane.Gameplay.Player Core
		{
			get { return core; }
		}

		public Board board
		{
			get { return core.Board; }
		}

		public Hand hand
		{
			get { return core.Hand; }
		}

		public CardStack library
		{
			get { return core.Library; }
		}

		public CardStack graveyard
		{
			get { return core.Graveyard; }
		}

		public Deck deck
		{
			get { return core.Deck; }
		}

		public Resources resourcesAvailable { get { return core.Available; } }
		
		public Resources resourcesOutput { get { return core.Output; } }

		public Game GetGame()
		{
			return game;
		}

		public bool IsRobot()
		{
			return profile is Robot;
		}

		public bool IsMulliganAllowed()
		{
			return core.IsMulliganAllowed;
		}

		public List<Unit> Units()
		{
			return core.Units();
		}


		public Surrender.SurrenderState GetSurrenderState()
		{
			return core.GetSurrenderState();
		}

		public bool HasSurrendered()
		{
			return core.HasSurrendered;
		}

		public float TierRewardMultiplier()
		{
			return core.TierRewardMultiplier();
		}

		public override string ToString()
		{
			// Only WHITE prints "white"; every other color prints "black".
			switch (core.Color)
			{
				case PlayerColor.WHITE: return "white";
				default: return "black";
			}
		}
	}
}
