/*
 * Turns server game messages into a timed presentation queue, and plays frame-based unit
 * animations read from protobuf data. ClientEffectQueue converts each wire message to a
 * QueuedEffect, and AddEffect appends it along with any Delay, Feedback, BattleText or idol
 * effects it implies. Update then advances a clock, finishes elapsed delays and timed effects, and
 * starts at most one queued effect, while the host calls EffectDone for effects with no fixed
 * duration. AnimationSerializer fills Atlas and AnimCollection objects. FrameAnimation tracks a
 * clip's current frame and the locators crossed on the way to it, and AnimPlayer advances a
 * fractional frame position and reports those locators and the animation's end to an ICallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay.Client
{
	/// <summary>
	/// Receives server wire messages and sorts/delays them into a presentation
	/// order. Hosts observe Started/Finished, supply durations and signal
	/// EffectDone when a visual effect completes.
	/// </summary>
	public sealed class ClientEffectQueue
	{
		/// <summary>
		/// Seconds values: most become the DelaySeconds of a queued Delay effect, and
		/// FeedbackSeconds, SurrenderIdolSeconds and TweenResourceSeconds are returned by
		/// DefaultDuration.
		/// </summary>
		public const float DefaultAiDelay = 0.5f;
		public const float OpponentCardPlayedDelay = 0.6f;
		public const float SelectedTilesDelay = 0.35f;
		public const float SummonDelay = 0.5f;
		public const float SiftCloseDelay = 3.0f;
		public const float HandGrowDelay = 1.5f;
		public const float ReplaySacrificeDelay = 0.7f;
		public const float TurnTextDelay = 0.5f;
		public const float ReplayTurnTextDelay = 1.2f;
		public const float FeedbackSeconds = 0.5f;
		public const float SurrenderIdolSeconds = 0.15f;
		public const float TweenResourceSeconds = 0.5f;

		/// <summary>
		/// Pending effects in presentation order; RunEffect always takes index 0, while AddEffect
		/// may insert ahead of existing entries.
		/// </summary>
		private readonly List<QueuedEffect> queue = new List<QueuedEffect>();
		/// <summary>
		/// The packet being processed and the index of the message being added; the index is -1
		/// outside ReceiveNewEffects, so lookahead is off for effects queued from ReceiveGameState.
		/// </summary>
		private List<QueuedEffect> tmpEffects;
		private int tmpEffectId = -1;
		/// <summary>
		/// Set by CardPlayed and UnitActivateAbility and reset by TurnBegin; SelectedTiles uses it
		/// to decide on feedback.
		/// </summary>
		private string lastActionType = "None";
		private QueuedEffect lastActivatedAbility;
		/// <summary>
		/// Starts at -1, so the first own HandUpdate always adds a delay, even for an empty hand (0
		/// &gt; -1).
		/// </summary>
		private int lastHandSize = -1;
		/// <summary>
		/// EffectDone compares these two ids to decide whether the current effect still needs
		/// finishing.
		/// </summary>
		private int lastStartedSequenceId;
		private int lastFinishedSequenceId;
		private float delayTime;
		private float delayTimerStart;
		/// <summary>
		/// Queue time at which Current started; the timed finish and the watchdog both measure from
		/// it.
		/// </summary>
		private float currentEffectStartTime;

		/// <summary>
		/// Set when a TurnBegin effect runs, not when it is queued; Delay compares it with
		/// leftColor.
		/// </summary>
		public string ActiveColor { get; private set; } = "unknown";

		// Number of effects that may still be started.
		public int ReplayNexts = 99999999;
		/// <summary>
		/// Taken from the latest HandUpdate of either player.
		/// </summary>
		public int MaxScrollsForCycle { get; private set; }

		public string LastActionType { get { return lastActionType; } }

		// Effect duration by wire type. Hosts may replace it with their own model.
		public Func<QueuedEffect, float?> Duration = DefaultDuration;

		// Current queue clock, advanced by Update.
		public float Time { get; private set; }
		public QueuedEffect Current { get; private set; }

		public event Action<QueuedEffect> Started;
		public event Action<QueuedEffect> Finished;
		/// <summary>
		/// Raised by FixedUpdate just before it forces EffectDone.
		/// </summary>
		public event Action<QueuedEffect> WatchdogFired;

		private readonly string playerColor;
		private readonly string leftColor;
		private readonly int playerProfileId;
		private readonly bool singlePlayer;
		private readonly ClientMode mode;

		public ClientEffectQueue(string playerColor, int playerProfileId, bool singlePlayer,
			ClientMode mode = ClientMode.Play)
		{
			this.playerColor = playerColor;
			// Any color other than "black", including null, gives "white"; opponent-only delays
			// wait only while ActiveColor differs from this value.
			this.leftColor = playerColor == "black" ? "black" : "white";
			this.playerProfileId = playerProfileId;
			this.singlePlayer = singlePlayer;
			this.mode = mode;
		}

		public IReadOnlyList<QueuedEffect> Pending { get { return queue; } }
		private bool IsReplay { get { return mode == ClientMode.Replay; } }

		/// <summary>ReceiveNewEffects: consume one packet and queue each message.</summary>
		public void ReceiveNewEffects(
			IEnumerable<Dictionary<string, object>> wireEffects)
		{
			// Only the first key/value pair of each dictionary is used: the key becomes the type
			// and the value the data, which is null when it is not a dictionary; an empty
			// dictionary makes First throw. ToList materializes the packet so lookahead can index
			// it.
			tmpEffects = wireEffects.Select(e => new KeyValuePair<string, object>[] { e.First() })
				.Select(e => new QueuedEffect(e[0].Key, e[0].Value as Dictionary<string, object>)).ToList();
			tmpEffectId = 0;
			// The index lives in a field so NextImportantEffectIs can look ahead from the message
			// being added.
			while (tmpEffectId < tmpEffects.Count)
			{
				AddEffect(tmpEffects[tmpEffectId]);
				++tmpEffectId;
			}
			tmpEffectId = -1;
		}

		/// <summary>ReceiveGameState: live play starts with a silent turn begin,
		/// other modes queue the game state itself.</summary>
		public void ReceiveGameState(Dictionary<string, object> gameState)
		{
			if (mode != ClientMode.Play)
			{
				AddEffect(new QueuedEffect("GameState", gameState));
				return;
			}
			object color;
			object turn;
			object hasSacrificed;
			// Synthetic turn start: showText false means AddEffect queues no BattleText or delay,
			// a missing turn becomes 0L, and hasSacrificed is true only when the stored value
			// equals true.
			AddEffect(new QueuedEffect("TurnBegin", new Dictionary<string, object>
			{
				["color"] = gameState.TryGetValue("activeColor", out color) ? color : null,
				["turn"] = gameState.TryGetValue("turn", out turn) ? turn : 0L,
				["hasSacrificed"] = gameState.TryGetValue("hasSacrificed", out hasSacrificed) && Equals(hasSacrificed, true),
				["showText"] = false,
				["sendEndPhase"] = false,
				["isFake"] = true
			}));
		}

		/// <summary>
		/// Example: for a packet [SummonUnit, StatsUpdate, SummonUnit, MoveUnit], at index 0 the
		/// StatsUpdate is skipped and SummonUnit follows, so no delay; at index 2 MoveUnit follows,
		/// so the delay is added there.
		/// </summary>
		private bool NextImportantEffectIs(string type)
		{
			if (tmpEffectId < 0) return false;
			for (int i = tmpEffectId + 1; i < tmpEffects.Count; ++i)
			{
				var e = tmpEffects[i];
				// Delay and StatsUpdate are skipped; the first other effect decides, so a run of
				// summons or enchants gets a single delay after the last one.
				if (e.Type == "Delay" || e.Type == "StatsUpdate") continue;
				return e.Type == type;
			}
			return false;
		}

		private void AddEffect(QueuedEffect msg)
		{
			// The effect is appended first, so delays added below land after it, while
			// InsertBefore puts Feedback ahead of it.
			queue.Add(msg);
			switch (msg.Type)
			{
				case "CardPlayed":
					lastActionType = "CardPlayed";
					OpponentDelay(OpponentCardPlayedDelay);
					break;
				case "UnitActivateAbility":
					lastActionType = "ActivateAbility";
					lastActivatedAbility = msg;
					// Abilities with a null or empty name, or a move-like name, get no Feedback;
					// every ability still gets the AI delay.
					if (!string.IsNullOrEmpty(msg.Field("name")) && !IsMoveLike(msg.Field("name")))
						InsertBefore(new QueuedEffect("Feedback", null) { FeedbackFor = msg }, msg);
					AiDelay(DefaultAiDelay);
					break;
				case "SelectedTiles":
					// Tiles get feedback and a short delay only after a card play or a non-move
					// ability since the last TurnBegin; lastActivatedAbility is set whenever
					// lastActionType is "ActivateAbility".
					if (lastActionType == "CardPlayed"
						|| (lastActionType == "ActivateAbility" && !IsMoveLike(lastActivatedAbility.Field("name"))))
					{
						InsertBefore(new QueuedEffect("Feedback", null) { FeedbackFor = msg }, msg);
						AiDelay(SelectedTilesDelay);
					}
					break;
				case "SummonUnit":
					if (!NextImportantEffectIs("SummonUnit"))
						AiDelay(DefaultAiDelay);
					break;
				case "EnchantUnit":
					if (!NextImportantEffectIs("EnchantUnit"))
						AiDelay(DefaultAiDelay);
					break;
				case "MoveUnit":
					AiDelay(DefaultAiDelay);
					break;
				case "SiftClose":
					AiDelay(SiftCloseDelay);
					break;
				case "HandUpdate":
					// Needs maxScrollsForCycle, cards (as List<object>) and profileId in the data;
					// a missing key throws KeyNotFoundException and a cards value of another type
					// throws InvalidCastException.
					MaxScrollsForCycle = Convert.ToInt32(msg.Data["maxScrollsForCycle"]);
					var cards = (List<object>)msg.Data["cards"];
					var isOwn = Convert.ToInt32(msg.Data["profileId"]) == playerProfileId;
					if (isOwn)
					{
						// Own hand delays only when it grows, e.g. 5 to 6 cards delays and 6 to 5
						// does not; the other player's hand updates always delay.
						if (cards.Count > lastHandSize) AiDelay(HandGrowDelay);
						lastHandSize = cards.Count;
					}
					else
					{
						AiDelay(HandGrowDelay);
					}
					break;
				case "CardSacrificed":
					if (IsReplay && msg.Field("color") == playerColor)
						AddDelay(ReplaySacrificeDelay, false);
					break;
				case "TurnBegin":
					lastActionType = "None";
					// A missing showText counts as true; a present one must be a bool or the cast
					// throws. BattleText goes through AddEffect, matches no case, and is followed
					// by a delay that is not opponent-only.
					if (!msg.Data.TryGetValue("showText", out var showText) || (bool)showText)
					{
						var op = msg.Field("color") == playerColor ? "YourTurn" : "OpponentTurn";
						AddEffect(new QueuedEffect("BattleText", null) { Text = op });
						AddDelay(IsReplay ? ReplayTurnTextDelay : TurnTextDelay, false);
					}
					break;
				case "SurrenderEffect":
					// Five idol effects: in Play each is inserted at the front, so the queue
					// begins with ids 4,3,2,1,0 ahead of everything pending; other modes append
					// ids 4,3,2,1,0 at the end, giving the same id order.
					for (var i = 0; i < 5; i++)
					{
						if (mode == ClientMode.Play)
							queue.Insert(0, new QueuedEffect("SurrenderIdolEffect", null)
							{
								Color = msg.Field("color"),
								IdolId = i
							});
						else
							queue.Add(new QueuedEffect("SurrenderIdolEffect", null)
							{
								Color = msg.Field("color"),
								IdolId = 4 - i
							});
					}
					break;
				case "EndGame":
					// EndGame is moved to just after the last idol effect so it cannot start
					// before them; with none queued it goes back to the end.
					queue.Remove(msg);
					var last = queue.FindLastIndex(e => e.Type == "SurrenderIdolEffect");
					if (last >= 0) queue.Insert(last + 1, msg);
					else queue.Add(msg);
					break;
			}
		}

		public static bool IsMoveLike(string abilityName)
		{
			// Move-like abilities get no Feedback and a zero default duration.
			return abilityName == "Move" || abilityName == "Flying";
		}

		/// <summary>
		/// Replay always queues the delay, live single-player queues it as opponent-only, and live
		/// multiplayer queues nothing.
		/// </summary>
		private void AiDelay(float delay)
		{
			if (IsReplay) AddDelay(delay, false);
			else if (singlePlayer) OpponentDelay(delay);
		}

		private void OpponentDelay(float delay)
		{
			AddDelay(delay, true);
		}

		private void AddDelay(float delay, bool opponentOnly)
		{
			queue.Add(new QueuedEffect("Delay", null) { DelaySeconds = delay, OpponentOnly = opponentOnly });
		}

		private void InsertBefore(QueuedEffect e, QueuedEffect following)
		{
			// Searches from the end, where the just-appended effect is; if it is absent the new
			// effect is appended.
			var i = queue.LastIndexOf(following);
			if (i >= 0) queue.Insert(i, e);
			else queue.Add(e);
		}

		/// <summary>Watchdog: finishes the current effect once it exceeds its timeout.</summary>
		public void FixedUpdate()
		{
			// Measured on the queue clock, so the watchdog only advances as Update adds deltaTime.
			if (Current != null && Time - currentEffectStartTime >= Current.TimeoutSeconds)
			{
				WatchdogFired?.Invoke(Current);
				EffectDone();
			}
		}

		/// <summary>Advances the clock, finishes elapsed delays and timed effects,
		/// then starts the next queued effect.</summary>
		public void Update(float deltaTime)
		{
			Time += deltaTime;
			// A nonzero delayTime marks a running Delay; it is cleared before EffectDone ends that
			// Delay.
			if (delayTime != 0f && Time >= delayTimerStart + delayTime)
			{
				delayTime = 0f;
				EffectDone();
			}
			if (Current != null)
			{
				var duration = Duration(Current);
				// Delay effects are excluded because their timing runs through delayTime.
				if (duration.HasValue && Current.Type != "Delay" && Time >= currentEffectStartTime + duration.Value)
					EffectDone();
			}
			// Runs after the finish checks so the next effect can start in the same Update.
			RunEffect();
		}

		private void RunEffect()
		{
			// At most one effect starts per call, so even effects that finish on start take one
			// Update each.
			if (Current != null || ReplayNexts <= 0 || queue.Count == 0) return;
			var next = queue[0];
			queue.RemoveAt(0);
			--ReplayNexts;
			ForceRunEffect(next);
		}

		private void ForceRunEffect(QueuedEffect e)
		{
			Current = e;
			currentEffectStartTime = Time;
			lastStartedSequenceId = e.StampSequenceId();
			// Started fires before the type-specific handling, so hosts see effects that finish at
			// once, followed by Finished in the same call.
			Started?.Invoke(e);

			switch (e.Type)
			{
				case "Delay":
					// Example: player white and ActiveColor "black" makes an opponent-only delay
					// wait; with ActiveColor "white" it finishes at once.
					if (!e.OpponentOnly || ActiveColor != leftColor)
					{
						delayTimerStart = Time;
						delayTime = e.DelaySeconds;
					}
					else
					{
						EffectDone();
					}
					break;
				case "TurnBegin":
					ActiveColor = e.Field("color");
					EffectDone();
					break;
				default:
					var duration = Duration(e);
					// Only an exact zero finishes now; null waits for EffectDone and a positive
					// value is left to Update.
					if (duration.GetValueOrDefault() == 0f && duration.HasValue) EffectDone();
					break;
			}
		}

		public void EffectDone()
		{
			// Returns without effect when nothing is current or when the last started sequence id
			// is already recorded as finished.
			if (lastStartedSequenceId == lastFinishedSequenceId || Current == null) return;
			var finished = Current;
			lastFinishedSequenceId = finished.SequenceId;
			Current = null;
			// Current is cleared before Finished fires, so a handler sees the queue idle; the next
			// effect starts on a later RunEffect.
			Finished?.Invoke(finished);
		}

		/// <summary>Default duration per effect type; null means the effect runs
		/// until EffectDone is called.</summary>
		public static float? DefaultDuration(QueuedEffect e)
		{
			switch (e.Type)
			{
				case "MoveUnit": return 0.26f;
				case "Feedback": return FeedbackSeconds;
				case "TweenResource": return TweenResourceSeconds;
				case "SurrenderIdolEffect": return SurrenderIdolSeconds;
				case "Delay": return e.DelaySeconds;
				case "UnitActivateAbility":
					// Move-like abilities and the "HIT" animation finish on start; other abilities
					// and animations wait for EffectDone.
					return IsMoveLike(e.Field("name")) ? 0f : (float?)null;
				case "UnitPlayAnimation":
					return e.Field("animation") == "HIT" ? 0f : (float?)null;
				// Summon/cardplayed/battle-text/unit-attack wait for effect completion.
				case "SummonUnit":
				case "CardPlayed":
				case "BattleText":
				case "UnitAttackTile":
				case "UnitAttackIdol":
				case "SiegeAttackTiles":
					return null;
				// Any type not listed, such as HandUpdate or TurnBegin, finishes as it starts.
				default: return 0f;
			}
		}
	}
}

namespace CallersBane.Gameplay.Client.Art
{
	/// <summary>
	/// A named marker on one frame of an animation, with a position.
	/// </summary>
	public sealed class AnimLocator
	{
		public readonly string Name;
		public readonly int Frame;
		public readonly Position Pos;

		public AnimLocator(string name, int frame)
		{
			Name = name;
			Frame = frame;
			// Goes through Position, so the zero origin stays zero and the scale is 1.
			Pos = new Position(0f, 0f, 0f, 1f, 1f);
		}

		public AnimLocator(AnimLocatorData locator)
		{
			Name = locator.Name;
			Frame = locator.Frame;
			LocatorPos p = locator.Pos;
			Pos = new Position(p.X, p.Y, p.Rotation, p.Sx, p.Sy);
		}

		public sealed class Position
		{
			public readonly float X;
			public readonly float Y;
			public readonly float Rotation;
			public readonly float Sx;
			public readonly float Sy;

			/// <summary>
			/// X and Y are multiplied by 0.01, e.g. x = 250 becomes 2.5; rotation and scale are
			/// kept as given.
			/// </summary>
			public Position(float x, float y, float rotation, float sx, float sy)
			{
				X = 0.01f * x;
				Y = 0.01f * y;
				Rotation = rotation;
				Sx = sx;
				Sy = sy;
			}
		}

		/// <summary>
		/// Gives, e.g., "hit@12".
		/// </summary>
		public override string ToString() { return Name + "@" + Frame; }
	}

	public sealed class FrameAnimation
	{
		/// <summary>
		/// Sentinel meaning no override, so GetFps falls back to the clip's Fps.
		/// </summary>
		private const float NoFps = -1e10f;

		private readonly AnimClip data;
		private readonly int numFrames;
		private readonly List<AnimLocator> animLocators = new List<AnimLocator>();
		private readonly List<AnimLocator> hitLocators = new List<AnimLocator>();
		private FrameMesh combined;
		private float fps = NoFps;
		/// <summary>
		/// Starts at -999 so the first SetFrame always differs; a forward first call collects
		/// locators from -998 up, i.e. every one from frame 0.
		/// </summary>
		private int currentFrame = -999;

		public FrameAnimation(AnimClip data)
		{
			this.data = data;
			numFrames = data.NumFrames;
			foreach (AnimLocatorData locator in data.Locators)
			{
				animLocators.Add(new AnimLocator(locator));
			}
		}

		public AnimClip Clip { get { return data; } }
		public int Frame { get { return currentFrame; } }
		public int NumFrames { get { return numFrames; } }
		public FrameMesh Mesh { get { return combined; } }

		public void SetFps(float value)
		{
			fps = value;
		}

		public float GetFps()
		{
			return fps == NoFps ? data.Fps : fps;
		}

		/// <summary>
		/// Seconds, e.g. 48 frames at 24 fps gives 2.
		/// </summary>
		public float Length { get { return numFrames / GetFps(); } }

		public void SetFrame(int frame, bool roundTrip)
		{
			// Cleared on every call, so HitLocators holds only what the latest call passed;
			// repeating the same frame leaves it empty and keeps the mesh.
			hitLocators.Clear();
			if (frame == currentFrame)
				return;

			int oldFrame = currentFrame;
			currentFrame = frame;

			// Round trip collects every frame after the old one to the end, then 0 through the old
			// frame: one full loop.
			if (roundTrip)
			{
				AddLocators(oldFrame + 1, numFrames - 1);
				AddLocators(0, oldFrame);
			}
			else if (frame > oldFrame)
			{
				// Forward collects (old, new], e.g. 3 to 7 gives frames 4 to 7.
				AddLocators(oldFrame + 1, frame);
			}
			else if (frame < oldFrame)
			{
				// Going back is treated as wrapping, e.g. with 10 frames, 8 to 2 gives frame 9 and
				// then 0 to 2.
				AddLocators(oldFrame + 1, numFrames - 1);
				AddLocators(0, frame);
			}

			combined = data.GetMeshForFrame(frame);
		}

		/// <summary>
		/// Both bounds are inclusive; results follow the locator list order, not frame order.
		/// </summary>
		public List<AnimLocator> GetLocatorsForFrames(int from, int to)
		{
			var list = new List<AnimLocator>();
			foreach (AnimLocator locator in animLocators)
			{
				if (locator.Frame >= from && locator.Frame <= to)
					list.Add(locator);
			}
			return list;
		}

		public List<AnimLocator> GetLocatorsUpToFrame(int frame)
		{
			return GetLocatorsForFrames(currentFrame + 1, frame);
		}

		public List<AnimLocator> Locators { get { return animLocators; } }
		public List<AnimLocator> HitLocators { get { return hitLocators; } }

		private void AddLocators(int from, int to)
		{
			hitLocators.AddRange(GetLocatorsForFrames(from, to));
		}
	}

	public sealed class AnimPlayer
	{
		public interface ICallback
		{
			void AnimationDone(AnimPlayer player);
			void Locator(AnimPlayer player, AnimLocator locator);
		}

		private UnitAnimDescription unitDesc;
		private ICallback callBackTarget;
		private FrameAnimation anim;
		private int currentAnimId = -1;
		private bool hasCalledCallback;
		/// <summary>
		/// Fractional frame position; casting it to int gives the frame that is shown.
		/// </summary>
		private float fframe;
		private int lastUpdatedFrame = -1;
		private float speed = 1f;
		private bool waitTilNextUpdate;

		public string LastAnim = string.Empty;

		public UnitAnimDescription Description { get { return unitDesc; } }
		public FrameAnimation Animation { get { return anim; } }
		public int LastAnimationId { get { return currentAnimId; } }
		public float FramePosition { get { return fframe; } }
		public int Frame { get { return lastUpdatedFrame; } }

		public FrameMesh CurrentMesh
		{
			// Null before any animation is set or while the position is negative.
			get { return anim != null && fframe >= 0f ? anim.Mesh : null; }
		}

		public void SetDescription(UnitAnimDescription description, ICallback callback)
		{
			unitDesc = description;
			callBackTarget = callback;
		}

		public void SetSpeed(float s)
		{
			speed = s;
		}

		public void SetAnimationId(string name)
		{
			// LastAnim keeps the requested name when no matching id is found; the id overload
			// replaces it with the clip name when a clip exists.
			LastAnim = name;
			if (unitDesc != null && HasAnimationId(name))
				SetAnimationId(unitDesc.GetAnimationId(name));
		}

		public void SetAnimationId(int id)
		{
			currentAnimId = id;
			// The end callback is re-armed even when no clip is found, in which case the previous
			// animation stays.
			hasCalledCallback = false;
			if (unitDesc == null)
				return;

			AnimClip clip = unitDesc.GetAnimation(id);
			if (clip == null)
				return;

			// A fresh FrameAnimation starts at frame -999, so the first update reports locators
			// from frame 0.
			anim = new FrameAnimation(clip);
			fframe = 0f;
			LastAnim = clip.Name;
		}

		public bool HasAnimationId(string name)
		{
			return unitDesc != null && unitDesc.GetAnimationId(name) >= 0;
		}

		public bool HasLocator(params string[] names)
		{
			if (unitDesc == null || anim == null)
				return false;

			foreach (AnimLocator locator in anim.Locators)
			{
				foreach (string name in names)
				{
					if (locator.Name == name)
						return true;
				}
			}
			return false;
		}

		public string[] GetAnimationNames()
		{
			// Throws NullReferenceException when no description has been set.
			return unitDesc.GetAnimationNames();
		}

		public void WaitForUpdate()
		{
			waitTilNextUpdate = true;
		}

		public void SetFrame(float frame)
		{
			fframe = frame;
		}

		/// <summary>Advances the frame position and posts the locators passed.</summary>
		public void UpdateOnly(float deltaFrameTime)
		{
			if (anim == null)
				return;

			if (waitTilNextUpdate)
				waitTilNextUpdate = false;
			else
				fframe += speed * deltaFrameTime * anim.GetFps();

			// Only with a callback: at the end it shows the last frame, posts the locators passed
			// and calls AnimationDone once; without a callback the position keeps growing and the
			// frame stays clamped.
			if (callBackTarget != null && !hasCalledCallback && fframe >= anim.NumFrames)
			{
				hasCalledCallback = true;
				anim.SetFrame(anim.NumFrames - 1, false);
				PostLocators(anim.HitLocators);
				callBackTarget.AnimationDone(this);
			}

			// After AnimationDone no frames or locators are reported until SetAnimationId re-arms
			// the flag.
			if (!hasCalledCallback)
			{
				// Truncated and clamped to [0, NumFrames − 1], e.g. 3.9 shows frame 3.
				lastUpdatedFrame = (int)fframe;
				if (lastUpdatedFrame >= anim.NumFrames)
					lastUpdatedFrame = anim.NumFrames - 1;
				else if (lastUpdatedFrame < 0)
					lastUpdatedFrame = 0;

				anim.SetFrame(lastUpdatedFrame, false);
				PostLocators(anim.HitLocators);
			}
		}

		private void PostLocators(List<AnimLocator> locators)
		{
			if (callBackTarget == null)
				return;

			foreach (AnimLocator locator in locators)
			{
				callBackTarget.Locator(this, locator);
			}
		}
	}

	public sealed class AtlasItem
	{
		public short Id;
		public int X, Y, W, H, RealW, RealH;
	}

	public sealed class Atlas
	{
		public int Width, Height;
		public List<AtlasItem> Items;
	}

	public sealed class AnimFramePart
	{
		public int Frame;
		public short MeshId, Layer;
		/// <summary>
		/// This value stays when field 5 is absent from the data.
		/// </summary>
		public long ColorBits = unchecked((long)0xFFFFFFFFL);
		public float A, B, C, D, Tx, Ty;
		internal QuadMesh Quad;
	}

	public sealed class AnimFrame
	{
		public int Frame;
		public List<AnimFramePart> Parts = new List<AnimFramePart>();
	}

	public sealed class LocatorPos
	{
		public float X, Y, Rotation;
		public float Sx = 1f, Sy = 1f;
	}

	public sealed class AnimLocatorData
	{
		public string Name;
		public int Frame;
		public LocatorPos Pos = new LocatorPos();
	}

	public sealed class Anim
	{
		public string Name = "Unnamed";
		public float Fps = 24f;
		public List<AnimFrame> Frames = new List<AnimFrame>();
		public List<AnimLocatorData> Locators = new List<AnimLocatorData>();

		// Groups flat frame parts into per-frame lists.
		public Anim(string name, List<AnimFramePart> parts, List<AnimLocatorData> locators, float fps)
		{
			// Parts are bucketed by their Frame; gaps become empty frames, e.g. parts on frames 0
			// and 2 give three frames with frame 1 empty, and a negative Frame makes the indexer
			// throw.
			var grouped = new List<List<AnimFramePart>>();
			foreach (var part in parts)
			{
				while (grouped.Count <= part.Frame) grouped.Add(new List<AnimFramePart>());
				grouped[part.Frame].Add(part);
			}
			var frames = new List<AnimFrame>(grouped.Count);
			for (int i = 0; i < grouped.Count; i++)
				frames.Add(new AnimFrame { Frame = i, Parts = grouped[i] });
			// A null name or a non-positive fps keeps the defaults; locators are stored as given.
			if (name != null) Name = name;
			if (fps > 0) Fps = fps;
			Frames = frames;
			Locators = locators;
		}

		public Anim() {}
	}

	public sealed class AnimCollection
	{
		public List<Anim> Animations;
	}

	/// <summary>Protobuf readers for the atlas and the animation collection.</summary>
	public static class AnimationSerializer
	{
		public static Atlas ReadAtlas(byte[] spritesposBytes)
		{
			// Each entry point wraps the bytes in a ProtoReader and fills a new object.
			var r = new ProtoReader(spritesposBytes);
			return Read(new Atlas(), r);
		}

		public static AnimCollection ReadAnimCollection(byte[] animsBytes)
		{
			var r = new ProtoReader(animsBytes);
			return Read(new AnimCollection(), r);
		}

		private static Atlas Read(Atlas o, ProtoReader r)
		{
			// ReadFieldHeader yields field numbers until it returns zero or less; unknown fields
			// are skipped, and the item list is created on the first item.
			int f; while ((f = r.ReadFieldHeader()) > 0) { switch (f)
			{
				case 1: o.Width = r.ReadInt32(); break;
				case 2: o.Height = r.ReadInt32(); break;
				case 3: if (o.Items == null) o.Items = new List<AtlasItem>(); o.Items.Add(Sub(r, ReadItem)); break;
				default: r.SkipField(); break;
			} }
			return o;
		}

		private static AtlasItem ReadItem(ProtoReader r)
		{
			var o = new AtlasItem();
			int f; while ((f = r.ReadFieldHeader()) > 0) { switch (f)
			{
				case 1: o.Id = r.ReadInt16(); break;
				case 2: o.X = r.ReadInt32(); break;
				case 3: o.Y = r.ReadInt32(); break;
				case 4: o.W = r.ReadInt32(); break;
				case 5: o.H = r.ReadInt32(); break;
				case 6: o.RealW = r.ReadInt32(); break;
				case 7: o.RealH = r.ReadInt32(); break;
				default: r.SkipField(); break;
			} }
			return o;
		}

		private static AnimCollection Read(AnimCollection o, ProtoReader r)
		{
			int f; while ((f = r.ReadFieldHeader()) > 0) { if (f == 1)
			{
				// Animations stays null when the data holds no field 1.
				if (o.Animations == null) o.Animations = new List<Anim>();
				o.Animations.Add(Sub(r, ReadAnim));
			} else r.SkipField(); }
			return o;
		}

		private static Anim ReadAnim(ProtoReader r)
		{
			var o = new Anim();
			int f; while ((f = r.ReadFieldHeader()) > 0) { switch (f)
			{
				case 1: o.Name = r.ReadString(); break;
				case 2: o.Fps = r.ReadSingle(); break;
				case 3: o.Frames.Add(Sub(r, ReadFrame)); break;
				case 4: o.Locators.Add(Sub(r, ReadLocator)); break;
				default: r.SkipField(); break;
			} }
			return o;
		}

		private static AnimFrame ReadFrame(ProtoReader r)
		{
			var o = new AnimFrame();
			int f; while ((f = r.ReadFieldHeader()) > 0) { switch (f)
			{
				// The frame number comes from the data, not from the position in Frames.
				case 1: o.Frame = r.ReadInt32(); break;
				case 2: o.Parts.Add(Sub(r, ReadPart)); break;
				default: r.SkipField(); break;
			} }
			return o;
		}

		private static AnimFramePart ReadPart(ProtoReader r)
		{
			var o = new AnimFramePart();
			// Frame has no field here, so parts read this way keep Frame 0 and belong to their
			// enclosing AnimFrame.
			int f; while ((f = r.ReadFieldHeader()) > 0) { switch (f)
			{
				case 2: o.MeshId = r.ReadInt16(); break;
				case 3: o.Layer = r.ReadInt16(); break;
				case 5: o.ColorBits = r.ReadInt64(); break;
				case 10: o.A = r.ReadSingle(); break;
				case 11: o.B = r.ReadSingle(); break;
				case 12: o.C = r.ReadSingle(); break;
				case 13: o.D = r.ReadSingle(); break;
				case 14: o.Tx = r.ReadSingle(); break;
				case 15: o.Ty = r.ReadSingle(); break;
				default: r.SkipField(); break;
			} }
			return o;
		}

		private static AnimLocatorData ReadLocator(ProtoReader r)
		{
			var o = new AnimLocatorData();
			int f; while ((f = r.ReadFieldHeader()) > 0) { switch (f)
			{
				case 1: o.Name = r.ReadString(); break;
				case 2: o.Frame = r.ReadInt32(); break;
				// Position fields are read into the existing LocatorPos, so absent Sx or Sy keep
				// 1.
				case 3: { int end = r.StartSubItem(); ReadPos(o.Pos, r); r.EndSubItem(end); break; }
				default: r.SkipField(); break;
			} }
			return o;
		}

		private static void ReadPos(LocatorPos o, ProtoReader r)
		{
			int f; while ((f = r.ReadFieldHeader()) > 0) { switch (f)
			{
				case 1: o.X = r.ReadSingle(); break;
				case 2: o.Y = r.ReadSingle(); break;
				case 3: o.Rotation = r.ReadSingle(); break;
				case 4: o.Sx = r.ReadSingle(); break;
				case 5: o.Sy = r.ReadSingle(); break;
				default: r.SkipField(); break;
			} }
		}

		private static T Sub<T>(ProtoReader r, Func<ProtoReader, T> read)
		{
			// The token from StartSubItem must be handed back to EndSubItem after the nested read.
			int end = r.StartSubItem();
			var o = read(r);
			r.EndSubItem(end);
			return o;
		}
	}

	public sealed class BattleBackground
	{
		public readonly string Name;
		public readonly string Texture;
		public readonly uint ShadowColorHex;

		public BattleBackground(string name, string folder, uint shadowColorHex)
		{
			Name = name;
			Texture = "BattleMode/Backgrounds/" + folder + "/background";
			ShadowColorHex = shadowColorHex;
		}

		/// <summary>
		/// Takes the third path segment, which is the first segment of the folder, lowercased, e.g.
		/// folder "Forest" gives "forest.jpg".
		/// </summary>
		public string FileName { get { return Texture.Split('/')[2].ToLowerInvariant() + ".jpg"; } }
	}
}
