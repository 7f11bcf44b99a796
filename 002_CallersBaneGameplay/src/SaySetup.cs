/*
 * Lets a robot side speak scripted chat lines at set moments of a match. The constructor reads
 * pairs of moment and line. Each OnMainBegin compares idol losses and the owner's boss unit
 * against the baselines taken at the first call, then emits at most one chat line. Each moment is
 * spoken at most once per setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay {

	// A line a robot says in chat, and if it's spoken depends on how the match is going.
	public sealed class SaySetup : MainBeginSetup {

		public const string Start = "start";
		public const string IdolLost = "idolLost";
		public const string LastStand = "lastStand";
		public const string IdolTaken = "idolTaken";
		public const string BossFalls = "bossFalls";
		public const string BossReturns = "bossReturns";

		/// <summary>
		/// Also sets the priority: when several moments are due at once, the one earliest in this
		/// list is spoken.
		/// </summary>
		public static readonly IReadOnlyList<string> Moments = new string[] {
			BossReturns, BossFalls, LastStand, IdolTaken, IdolLost, Start };

		private readonly Dictionary<string, string> lines = new Dictionary<string, string>();
		private readonly HashSet<string> passed = new HashSet<string>();
		private bool bossSeen;
		private bool bossFell;
		private int? ownAtStart;
		private int? otherAtStart;

		/// <summary>
		/// The list alternates moment names and lines, for example { "start", "Hello", "idolLost",
		/// "Ouch" }. An empty or odd-length list, an unknown moment or a repeated moment throws
		/// ArgumentException.
		/// </summary>
		public SaySetup(Target target, IReadOnlyList<string> momentsAndLines): base(target) {
			if (momentsAndLines == null) {
				throw new ArgumentNullException("momentsAndLines");
			}
			if (momentsAndLines.Count == 0 || momentsAndLines.Count % 2 != 0) {
				throw new ArgumentException("say takes a moment and a line, and more of them.", "momentsAndLines");
			}
			for (int i = 0; i < momentsAndLines.Count; i += 2) {
				string moment = momentsAndLines[i];
				if (!Moments.Contains(moment)) {
					throw new ArgumentException("No such moment to say a line at: '" + moment + "'.", "momentsAndLines");
				}
				if (lines.ContainsKey(moment)) {
					throw new ArgumentException("Two lines for one moment: '" + moment + "'.", "momentsAndLines");
				}
				lines[moment] = momentsAndLines[i + 1];
			}
		}

		public override List<Effect> OnMainBegin(Game game) {
			if (game == null) {
				throw new ArgumentNullException("game");
			}
			Player owner = game.SetupPipe().GetPlayer(GetTarget());
			Player other = game.SetupPipe().GetPlayer(Targets.Other(GetTarget()));
			int ownNow = owner.Board.CountDestroyedIdols();
			int otherNow = other.Board.CountDestroyedIdols();
			// The first call fixes the idol counts that later losses are measured against.
			ownAtStart = ownAtStart ?? ownNow;
			otherAtStart = otherAtStart ?? otherNow;
			bool boss = owner.Board.Units().Any(u => u.IsBoss());
			// The boss counts as fallen once a boss unit was seen at an earlier call and none is
			// on the owner's board now. bossFell then stays true, so a boss appearing later makes
			// BossReturns due.
			bossFell = bossFell || (bossSeen && !boss);
			bossSeen = bossSeen || boss;

			var due = Moments
				.Where(m => lines.ContainsKey(m) && !passed.Contains(m) && IsDue(m, owner, other, boss))
				.ToList();
			if (due.Count == 0) {
				return new List<Effect>();
			}
			// Every due moment is marked passed, including those not spoken. A moment that falls
			// due in the same call as a higher-priority one is therefore never said.
			passed.UnionWith(due);
			string speaker = Speaker(game, owner);
			// One line at a time, to avoid the chat from spamming too much.
			return new List<Effect> { new ChatEffect(speaker, lines[due[0]]) };
		}

		public override string Describe() {
			return string.Empty;
		}

		private bool IsDue(string moment, Player owner, Player other, bool boss) {
			switch (moment) {
				case LastStand:
					// All counted from the baselines: LastStand after the owner has lost two
					// idols, IdolLost after one, and IdolTaken after the other side has lost one.
					// Start, like any moment not listed here, is due at once.
					return (owner.Board.CountDestroyedIdols() - ownAtStart) >= 2;
				case IdolTaken:
					return (other.Board.CountDestroyedIdols() - otherAtStart) >= 1;
				case IdolLost:
					return (owner.Board.CountDestroyedIdols() - ownAtStart) >= 1;
				case BossReturns:
					return bossFell && boss;
				case BossFalls:
					return bossFell && !boss;
				default:
					return true;
			}
		}

		/// <summary>
		/// Falls back from the robot's name to the AI profile's name, and then to the target's
		/// name.
		/// </summary>
		private string Speaker(Game game, Player owner) {
			return game.RobotFor(owner)?.Name
				?? ((game.SetupPipe().GetSetupMap().GetProfileSetup(GetTarget()) as AiProfileSetup)?.Name)
				?? GetTarget().ToString();
		}
	}
}
