/*
 * Keeps at most one open game challenge per challenger, in a lock-guarded map keyed by the
 * challenger's profile id. Players are notified through MessageCenter when a challenge is created,
 * accepted, declined, cancelled or times out. A background thread started by the static
 * constructor sweeps the map every 200 ms. It drops challenges older than 20 seconds, or 45
 * seconds for custom ones that carry a setup code. Accepting removes both players from all queues,
 * checks the bet errors from the setup code and redirects both players to a prepared unranked
 * battle server.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using static battle.Game;
using battle.setup.function;
using java.lang;
using java.util;
using platform.message;
using platform.message.challenge;
using platform.message.cluster;
using platform.model.entity;
using platform.model.entity.customgame;
using platform.model.entity.setup;
using platform.util;

namespace platform.service {
	public class ChallengeService {
		// ReSharper disable once CollectionNeverUpdated.Local
		// It's actually updated, but guarded by locking.
		private static readonly JavaHashMap<int?, Challenge> challenges;
		private const long CHALLENGE_TIMEOUT_MS = 20 * 1000;
		private const long CUSTOM_CHALLENGE_TIMEOUT_MS = 45 * 1000;

		/// <summary>
		/// Throws if the sender already has an open challenge. The notification is posted after the
		/// lock is released.
		/// </summary>
		public static void CreateChallenge(Profile from, Profile to, string deck, string setupCode, CustomGameEntity cge) {
			lock (challenges) {
				if (challenges.Get(from.Id()) != null) {
					throw new IllegalActionException("can't have more than one open challenge");
				}

				challenges.Put(from.Id(), new Challenge(from, to, deck, setupCode));
			}

			MessageCenter.Post(new GameChallenge(from, cge), to);
		}

		public static string AcceptChallenge(Profile from, Profile to, string deck) {
			Challenge challenge;
			lock (challenges) {
				// The entry is removed first and put back if the accepter isn't its target, so a
				// mismatched caller leaves the challenge open and gets the same error as for a
				// missing one.
				challenge = challenges.RemoveKey(from.Id());
				if (challenge == null) {
					throw new IllegalActionException("challenge not active");
				}
				if (!challenge.to.Equals(to)) {
					challenges.Put(from.Id(), challenge);
					throw new IllegalActionException("challenge not active");
				}
			}
			QueueService.RemoveFromAllQueues(from);
			QueueService.RemoveFromAllQueues(to);

			MessageCenter.Post(GameChallengeResponse.Accept(from, to), from);

			var setupPipeEntity = SetupPipeEntity.Find(JavaEnums.ToString(GameType.MP_UNRANKED).ToLowerInvariant());
			string errors = new SetupMap(challenge.setupCode).GetBet().GetErrors(from, to);

			// A non-empty error string is returned to the caller, and no server is prepared or
			// redirect sent. The accept message has already been posted by this point.
			if (errors.Length != 0) {
				return errors;
			}

			var server = ClusterService.Prepare(GameType.MP_UNRANKED, from, to, challenge.fromDeck, deck, setupPipeEntity, challenge.setupCode);
			MessageCenter.Post(new BattleRedirect(server.Ip(), server.port), from, to);
			return "";
		}

		public static void DeclineChallenge(Profile from, Profile to) {
			lock (challenges) {
				Challenge c = challenges.RemoveKey(from.Id());
				if (c == null) {
					throw new IllegalActionException("challenge not active");
				}
				if (!c.to.Equals(to)) {
					challenges.Put(from.Id(), c);
					throw new IllegalActionException("challenge not active");
				}
			}
			MessageCenter.Post(GameChallengeResponse.Decline(from, to), from);
		}

		private static void TimeoutExpiredChallenges() {
			lock (challenges) {
				// The entries are copied into a list so that keys can be removed while the loop
				// runs without changing the collection being enumerated.
				var keyValues = new List<KeyValuePair<int?, Challenge>>(challenges);
				foreach (var e in keyValues) {
					var challenge = e.Value;
					long timeout = challenge.IsCustom() ? CUSTOM_CHALLENGE_TIMEOUT_MS : CHALLENGE_TIMEOUT_MS;
					// Example: a standard challenge created at time t expires on the first sweep
					// after t + 20000 ms. With sweeps every 200 ms, it can remain up to about 200
					// ms longer.
					if (Now() > challenge.time + timeout) {
						challenges.RemoveKey(e.Key);
						MessageCenter.Post(GameChallengeResponse.Timeout(challenge.from, challenge.to), challenge.from, challenge.to);
					}
				}
			}
		}

		public static void CancelChallenge(Profile from) {
			lock (challenges) {
				// With no open challenge, cancelling does nothing, whereas accept and decline
				// throw.
				Challenge c = challenges.RemoveKey(from.Id());
				if (c == null) {
					return;
				}

				MessageCenter.Post(GameChallengeResponse.Cancel(from, c.to), c.to);
			}
		}

		private static long Now() {
			return JavaSystem.CurrentTimeMillis();
		}

		static ChallengeService() {
			challenges = new JavaHashMap<int?, Challenge>();
			new ChallengeTimeoutThread().Start();
		}

		// ReSharper disable once RedundantNameQualifier
		internal class ChallengeTimeoutThread {
			private readonly Thread thread;

			// ReSharper disable once RedundantNameQualifier
			internal ChallengeTimeoutThread() {
				thread = new Thread(Run) {
					IsBackground = true,
					Name = "ChallengeTimeoutThread"
				};
			}

			public void Start() {
				this.thread.Start();
			}

			/// <summary>
			/// An exception that escapes a sweep is logged and ends the loop, so no further
			/// timeouts are processed after it.
			/// </summary>
			public void Run() {
				try {
					while (true) {
						TimeoutExpiredChallenges();
						Delay();
					}
				} catch (Exception e) {
					LogUtil.game.Error("Exception in thread \"" + Thread.CurrentThread.Name + "\" " + JavaThrowable.ToString(e), e);
				}
			}

			private void Delay() {
				// ReSharper disable once RedundantNameQualifier
				try {
					Thread.Sleep(200);
				} catch (ThreadInterruptedException) {
				}
			}
		}

		[Serializable]
		internal class Challenge {
			internal readonly Profile		from;
			internal readonly Profile		to;
			internal readonly string	fromDeck;
			internal readonly	string	setupCode;
			/// <summary>
			/// Creation time in milliseconds, set when the object is built; the sweep compares it
			/// with the current time.
			/// </summary>
			internal readonly long time = Now();

			public Challenge(Profile from, Profile to, string fromDeck, string setupCode) {
				this.from		= from;
				this.to			= to;
				this.fromDeck		= fromDeck;
				this.setupCode	= setupCode;
			}

			public bool IsCustom() {
				return setupCode != null;
			}
		}
	}
}
