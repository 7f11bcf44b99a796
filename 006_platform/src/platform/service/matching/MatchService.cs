/*
 * Pairs players from per-game-type matchmaking queues and runs the accept handshake before sending
 * both players to a battle server. Each MatchingQueue keeps waiting players in a map keyed by
 * profile id. A player's entry scans the others for a mutually acceptable rating on Add and then
 * about once a second on a shared wheel timer. A found pair becomes a pending Match, stored in
 * pendingMatches under both profiles. AcceptMatch, DeclineMatch or a background sweep of matches
 * older than 20 s resolves the match, requeueing only players who are still connected.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using io.netty.util;
using java.lang;
using java.util;
using java.util.concurrent;
using battle;
using platform.message;
using platform.message.cluster;
using platform.message.match;
using platform.model.entity;
using platform.model.entity.limited;
using platform.model.entity.setup;
using platform.model.entity.vars;
using platform.util;
using GameType = battle.Game.GameType;
using Thread = System.Threading.Thread;
using Timeout = io.netty.util.Timeout;
using TimerTask = io.netty.util.TimerTask;

namespace platform.service.matching
{
 using Server = platform.model.entity.Server;
 public class MatchService
{
 public MatchService()
{
}
 
    /// <summary>
    /// Each pending match is stored twice, once per player, so Get works from either side. Put and
    /// Remove change both keys together under a lock on this map.
    /// </summary>
    private static readonly JavaHashMap<Profile, MatchService.Match> pendingMatches = new JavaHashMap<Profile, MatchService.Match>();
    private class Match : IJavaHashCode
    {
     public Match(Profile a, string aDeck, Profile b, string bDeck, GameType type)
    {
        this.a = a;
        this.b = b;
        this.aDeck = aDeck;
        this.bDeck = bDeck;
        this.type = type;
    }
     /// <summary>
     /// Every match returns the same hash, so hashed collections such as the JavaHashSet built in
     /// the timeout sweep rely on equality alone to tell matches apart.
     /// </summary>
     public int JavaHashCode()
    {
        
        return 1;
    }
     /// <summary>
     /// Throws if p is neither player. Accepting twice just sets the same flag again.
     /// </summary>
     public void SetAccept(Profile p)
    {
        
        if (p.Equals(a))
        {
            aAccepted = true;
        }
        else if (p.Equals(b))
        {
            bAccepted = true;
        }
        else
        {
            throw new RuntimeException("Bad code");
        }
    }
     public bool HasAccepted(Profile p)
    {
        
        if (p.Equals(a))
        {
            return aAccepted;
        }
        else if (p.Equals(b))
        {
            return bAccepted;
        }
        throw new RuntimeException("Bad code");
    }
     internal bool IsAcceptedByBoth()
    {
        
        return aAccepted && bAccepted;
    }
     public Profile[] Profiles()
    {
        
        return new Profile[]{a, b};
    }
     /// <summary>
     /// Returns the opponent; DeclineMatch uses it to choose whom to requeue.
     /// </summary>
     internal Profile Other(Profile p)
    {
        
        if (p.Equals(a))
        {
            return b;
        }
        else if (p.Equals(b))
        {
            return a;
        }
        throw new RuntimeException("Bad code");
    }
     internal readonly Profile a;
     internal readonly Profile b;
     internal readonly string aDeck;
     internal readonly string bDeck;
     internal bool aAccepted;
     internal bool bAccepted;
     internal readonly GameType type;
     /// <summary>
     /// Creation time in milliseconds, which the sweep compares against MATCH_TIMEOUT_MS.
     /// </summary>
     internal readonly long time = Now();
    }
    private const long MATCH_TIMEOUT_MS = 20 * 1000;
     /// <summary>
     /// Runs once, on first use of MatchService. It starts the timeout thread and then registers
     /// one queue per game type. Quickmatch and ranked share one LinearRatingMatcher instance, so
     /// Vars updates reach both, and they differ only in which rating they read. The limited queue
     /// uses one LimitedMatcher both to pick and to compare ratings.
     /// </summary>
     static MatchService()
    {
        new MatchTimeoutThread().Start();
        // The starting values 50 and 4 are replaced straight away by the Vars values on the next
        // line.
        mutableDefaultMatcher = new MatchingQueue.LinearRatingMatcher(50, 4);
        UpdateDefaultMatcherFromVars();
        AddQueue(new MatchingQueue(GameType.MP_QUICKMATCH, mutableDefaultMatcher, new MatchingQueue.QuickRatingPicker()));
        AddQueue(new MatchingQueue(GameType.MP_RANKED, mutableDefaultMatcher, new MatchingQueue.RankedRatingPicker()));
        var limitedMatcher = new MatchingQueue.LimitedMatcher(60);
        if (Config.IsProdTestMode())
        {
            // With 6 instead of 60, limited pairs of any rating distance open after 24 s instead
            // of 240 s.
            limitedMatcher = new MatchingQueue.LimitedMatcher(6); // Used for testing
        }
        AddQueue(new MatchingQueue(GameType.MP_LIMITED, limitedMatcher, limitedMatcher));
    }
private static readonly Dictionary<GameType, MatchingQueue>matchQueues = new Dictionary<GameType, MatchingQueue>();
    private static readonly object @lock = new object();
    private const string RETURNED_TO_FRONT = "You will be returned to the front of the queue.";
    private static readonly MatchingQueue.LinearRatingMatcher mutableDefaultMatcher;
    /// <summary>
    /// Reread on every timeout sweep, so Vars changes reach live queues within about 200 ms.
    /// Negative values are clamped to 0 by the setters.
    /// </summary>
    private static void UpdateDefaultMatcherFromVars()
    {
        mutableDefaultMatcher.SetDiff((float)Vars.RatingMatcherInitialDiff());
        mutableDefaultMatcher.SetAdditionalDiffPerSecond(Vars.RatingMatcherAdditionalDiffPerSecond());
    }
    private static void AddQueue(MatchingQueue queue)
    {
        // A second queue for the same game type replaces the first.
        matchQueues[queue.gameType] = queue;
    }
    public static void AddToQueue(GameType gameType, Profile p, string deckName)
    {
        // Throws IllegalActionException for a game type with no queue, before any status is
        // posted.
        GetQueueForGameType(gameType).Add(p, deckName);
        MessageCenter.Post(new GameMatchQueueStatus(true, gameType), p);
    }
    public static void RemoveFromQueue(GameType gameType, Profile p)
    {
        GetQueueForGameType(gameType).Remove(p);
        MessageCenter.Post(new GameMatchQueueStatus(false, gameType), p);
    }
    public static int GetQueueSize(GameType gameType)
    {
        return GetQueueForGameType(gameType).Size();
    }
    private static MatchingQueue GetQueueForGameType(GameType gameType)
    {
        MatchService.MatchingQueue matchingQueue;
        if (!matchQueues.TryGetValue(gameType, out matchingQueue) || matchingQueue == null)
        {
            throw new IllegalActionException("Invalid GameType: " + JavaEnums.ToString(gameType));
        }
        return matchingQueue;
    }
    /// <summary>
    /// Called from TryFindMatch while it holds the waitingLock. The pair stays in pendingMatches
    /// until both accept, one declines or 20 s pass.
    /// </summary>
    private static void CreateMatch(Profile a, string aDeck, Profile b, string bDeck, GameType type)
    {
        MatchService.Match match = new MatchService.Match(a, aDeck, b, bDeck, type);
        Put(match);
        MessageCenter.Post(new GameMatch(type), a, b);
    }
    public static void AcceptMatch(Profile p)
    {
        // Taking @lock means two players accepting at once can't both see the match as accepted by
        // both and start two battles.
        lock (@lock)
        { 
            MatchService.Match match = Get(p);
            if (match == null)
            {
                throw new IllegalActionException("Match missing. Can't accept.");
            }
            match.SetAccept(p);
            if (match.IsAcceptedByBoth())
            {
                // The match is dropped before deck checks, so an invalid deck ends it; only the
                // player whose deck passed goes back to the queue.
                Remove(match);
                QueueService.RemoveFromAllQueues(p);
                if (match.type != GameType.MP_LIMITED)
                {
                    // Limited matches skip deck checks. If a's deck fails, b's deck is never
                    // checked and b rejoins; if only b's deck fails, a rejoins.
                    bool aValid = ValidateDeck(match.a, match.aDeck, match.b);
                    if (!aValid || !ValidateDeck(match.b, match.bDeck, match.a))
                    {
                        if (aValid) Rejoin(match.type, match.a, match.aDeck);
                        else Rejoin(match.type, match.b, match.bDeck);
                        return;
                    }
                }
                // The setup is looked up by the lower-case game type name. Both players receive
                // the prepared server's IP and port.
                SetupPipeEntity setup = SetupPipeEntity.Find(JavaEnums.ToString(match.type).ToLowerInvariant());
                Server server = ClusterService.Prepare(match.type, match.a, match.b, match.aDeck, match.bDeck, setup, null);
                MessageCenter.Post(new BattleRedirect(server.Ip(), server.port), match.a, match.b);
            }
        }
    }
    public static void DeclineMatch(Profile p)
    {
        DeclineMatch(p, true);
    }
    /// <summary>
    /// The decliner is only told it is out of the queue. The opponent gets a cancel message and is
    /// requeued if connected. False for throwIfMatchNotExists turns a missing match into a no-op.
    /// </summary>
    public static void DeclineMatch(Profile p, bool throwIfMatchNotExists)
    {
        MatchService.Match match = Get(p);
        if (match == null)
        {
            if (throwIfMatchNotExists)
            {
                throw new IllegalActionException("Match missing. Can't decline.");
            }
        }
        else
        {
            Remove(match);
            MessageCenter.Post(new GameMatchQueueStatus(false, match.type), p);
            Profile q = match.Other(p);
            MessageCenter.Post(new GameMatchCancelled(RETURNED_TO_FRONT), q);
            if (q.Equals(match.a))
            {
                Rejoin(match.type, match.a, match.aDeck);
            }
            else
            {
                Rejoin(match.type, match.b, match.bDeck);
            }
        }
    }
    /// <summary>
    /// Collects expired matches under the map lock but requeues them only after releasing it, so
    /// AddToQueue and any new match it forms run outside that lock.
    /// </summary>
    private static void TimeoutExpiredChallenges()
    {
        UpdateDefaultMatcherFromVars();
        List<MatchService.Match> rejoin = new List<MatchService.Match>();
        lock (pendingMatches)
        {
            // Copying the values first lets Remove edit pendingMatches during the loop.
            foreach (MatchService.Match match in new JavaHashSet<MatchService.Match>(pendingMatches.ValuesInOrder()))
            {
                // Example: a match created at 1,000,000 ms expires once Now passes 1,020,000 ms,
                // and the 200 ms sweep notices it within about that much afterward.
                if (Now() > match.time + MATCH_TIMEOUT_MS)
                {
                    Remove(match);
                    foreach (Profile p in match.Profiles())
                    {
                        // Players who had accepted get a cancel and are requeued below. Those who
                        // hadn't get a timeout and are not requeued.
                        if (match.HasAccepted(p))
                        {
                            MessageCenter.Post(new GameMatchCancelled(RETURNED_TO_FRONT), p);
                        }
                        else
                        {
                            MessageCenter.Post(new GameMatchTimeout(), p);
                        }
                    }
                    rejoin.Add(match);
                }
            }
        }
        foreach (MatchService.Match match in rejoin)
        {
            if (match.aAccepted)
            {
                Rejoin(match.type, match.a, match.aDeck);
            }
            if (match.bAccepted)
            {
                Rejoin(match.type, match.b, match.bDeck);
            }
        }
    }
    private static void Rejoin(GameType gt, Profile p, string d)
    {
        // A disconnected player is dropped silently instead of being requeued.
        if (UserRegistry.IsConnected(p))
        {
            AddToQueue(gt, p, d);
        }
    }
    private static void Put(MatchService.Match m)
    {
        lock (pendingMatches)
        {
            pendingMatches.Put(m.a, m);
            pendingMatches.Put(m.b, m);
        }
    }
    private static void Remove(MatchService.Match m)
    {
        lock (pendingMatches)
        {
            pendingMatches.RemoveKey(m.a);
            pendingMatches.RemoveKey(m.b);
        }
    }
    private static MatchService.Match Get(Profile key)
    {
        lock (pendingMatches)
        {
            return pendingMatches.Get(key);
        }
    }
    private static long Now()
    {
        return JavaSystem.CurrentTimeMillis();
    }
#region Deck validation
    private static bool ValidateDeck(Profile profile, string deckName, Profile other)
    {
        // Only the first error reaches the player's message. A failing deck is also marked invalid
        // before both sides are told.
        List<DeckUtil.ValidationError> errors = DeckUtil.Validate(profile, deckName);
        if (errors.Count == 0)
        {
            return true;
        }
        platform.model.entity.deck.DeckEntity.SetInvalid(profile, deckName);
        MessageCenter.Post(new GameMatchCancelled("The deck " + deckName + " is invalid: " + errors[0].msg + " You will be returned to the front of the queue."), profile);
        MessageCenter.Post(new GameMatchCancelled("The opponent deck is invalid. You will be returned to the front of the queue."), other);
        return false;
    }
#endregion
    /// <summary>
    /// One queue per game type. IRatingPicker turns a player into a number on entry, and
    /// IRatingMatcher decides from the two numbers and one side's wait in seconds whether they
    /// pair.
    /// </summary>
    public class MatchingQueue
    {
#region Interfaces
        public interface IRatingMatcher
        {
            bool Matches(int rating1, int rating2, float seconds);
        }
        public interface IRatingPicker
        {
            int PickRating(RatingData data);
        }
#endregion
        public class RatingData
        {
            internal readonly Profile profile;
            internal readonly ProfileData profileData;
            internal readonly string deckName;
            public RatingData(Profile profile, string deckName)
            {
                this.profile = profile;
                this.profileData = ProfileData.FindOrCreate(profile);
                this.deckName = deckName;
            }
        }
        public class LinearRatingMatcher : MatchingQueue.IRatingMatcher
        {
            public LinearRatingMatcher(float diff, float additionalDiffPerSecond)
            {
                this.diff = diff;
                this.additionalDiffPerSecond = additionalDiffPerSecond;
            }
            public bool Matches(int rating1, int rating2, float seconds)
            {
                // The allowed gap grows linearly with the wait. Example: diff 50, 4 per second and
                // 10 s waited give 90, so 1500 matches 1590 but not 1591.
                int diff = JavaMath.D2I(this.diff + seconds * additionalDiffPerSecond);
                return System.Math.Abs(rating1 - rating2) <= diff;
            }
            public void SetDiff(float diff)
            {
                
                this.diff = System.Math.Max(0, diff);
            }
            public void SetAdditionalDiffPerSecond(float additionalDiffPerSecond)
            {
                
                this.additionalDiffPerSecond = System.Math.Max(0, additionalDiffPerSecond);
            }
            private float diff;
            private float additionalDiffPerSecond;
        }
        /// <summary>
        /// Encodes limited progress as games × 1000 + wins, so 3 games left and 2 wins gives 3002;
        /// players with equal games left compare by wins.
        /// </summary>
        internal class LimitedMatcher : MatchingQueue.IRatingPicker, MatchingQueue.IRatingMatcher
        {
            private readonly float secondsPerWinDifference;
            private const int PerGameRating = 1000;
            public LimitedMatcher(int secondsPerWinDifference)
            {
                if (secondsPerWinDifference <= 0)
                {
                    throw new ArgumentException("secondsPerDifference must be positive");
                }
                this.secondsPerWinDifference = secondsPerWinDifference;
            }
            public int PickRating(MatchingQueue.RatingData data)
            {
                LimitedEntity le = LimitedEntity.FindUnclaimed(data.profile, data.deckName);
                return GetRating((int)le.gamesLeft, (int)le.wins);
            }
            /// <summary>
            /// Only rating1 exceeding rating2 is limited, by one more point per
            /// secondsPerWinDifference seconds waited. Beyond four steps anything matches. Because
            /// a game's difference is 1000, different game counts pair only once the higher-rated
            /// side has passed that cutoff.
            /// </summary>
            public bool Matches(int rating1, int rating2, float seconds)
            {
                if (seconds > 4 * secondsPerWinDifference)
                {
                    return true;
                }
                return rating1 - rating2 <= JavaMath.D2I(seconds / secondsPerWinDifference);
            }
            private static int GetRating(int games, int wins)
            {
                return games * PerGameRating + wins;
            }
        }
        internal class RankedRatingPicker : MatchingQueue.IRatingPicker
        {
            internal RankedRatingPicker()
            {
                
            }
            /// <summary>
            /// Reads the ProfileData loaded when the RatingData was built, so later rating changes
            /// don't affect a waiting player.
            /// </summary>
            public int PickRating(MatchingQueue.RatingData data)
            {
                return data.profileData.rating;
            }
        }
        internal class QuickRatingPicker : MatchingQueue.IRatingPicker
        {
            internal QuickRatingPicker()
            {
                
            }
            public int PickRating(MatchingQueue.RatingData data)
            {
                return data.profileData.realRatingQuick;
            }
        }
        /// <summary>
        /// Static, so scans and map edits in every queue serialize on this one lock, not just
        /// within one game type.
        /// </summary>
        private static readonly object waitingLock = new object();
        /// <summary>
        /// A single timer serves all queues, with 100 ms ticks and 128 wheel slots.
        /// </summary>
        private static readonly HashedWheelTimer timer = new HashedWheelTimer(100, TimeUnit.MILLISECONDS, 128);
        public MatchingQueue(GameType gameType, MatchingQueue.IRatingMatcher ratingMatcher, MatchingQueue.IRatingPicker ratingPicker)
        {
            
            this.gameType = gameType;
            this.ratingMatcher = ratingMatcher;
            this.ratingPicker = ratingPicker;
        }
        internal class MatchProfileItem
        {
            internal readonly Profile profile;
            internal readonly string deck;
            internal readonly int rating;
            
            private readonly long startTime;
            public MatchProfileItem(Profile profile, string deck, int rating)
            {
                this.profile = profile;
                this.deck = deck;
                this.rating = rating;
                startTime = JavaSystem.CurrentTimeMillis();
            }
            /// <summary>
            /// Converts milliseconds since entry to seconds, so 2500 ms gives 2.5.
            /// </summary>
            public float ElapsedTime()
            {
                return (JavaSystem.CurrentTimeMillis() - startTime) * 0.001f;
            }
            /// <summary>
            /// Equal by profile id, which lets TryFindMatch skip a player's own waiting entry.
            /// </summary>
            public bool Equals(MatchingQueue.MatchProfileItem o)
            {
                return profile.Id().Equals(o.profile.Id());
            }
        }
        /// <summary>
        /// Each waiting player owns one task, which re-arms itself every 1000 ms until a scan
        /// succeeds or Cancel is called.
        /// </summary>
        internal class MatchProfileTask : TimerTask
        {
            private readonly MatchingQueue queue;
            private readonly HashedWheelTimer timer;
            private const int TIMER_RECHECK_MILLISECONDS = 1000;
            private readonly MatchingQueue.MatchProfileItem item;
            private Timeout timeout;
            public MatchProfileTask(MatchingQueue queue, HashedWheelTimer timer, MatchingQueue.MatchProfileItem item)
            {
                this.queue = queue;
                this.timer = timer;
                
                this.item = item;
                Reschedule();
            }
            /// <summary>
            /// A failed scan re-arms the task, while a success or a thrown exception ends it. The
            /// entity manager is closed after every run either way.
            /// </summary>
            public void Run(Timeout timeout)
            {
                try
                {
                    if (!queue.TryFindMatch(item))
                    {
                        Reschedule();
                    }
                }
                finally
                {
                    Dao.CloseEntityManager();
                }
            }
            private void Reschedule()
            {
                // Inside Run the current timeout already counts as expired, so only a second
                // scheduling of a live timeout throws.
                if (timeout != null && !timeout.IsExpired())
                {
                    throw new InvalidOperationException("Previous Timeout isn't expired!");
                }
                timeout = timer.NewTimeout(this, TIMER_RECHECK_MILLISECONDS, TimeUnit.MILLISECONDS);
            }
            public void Cancel()
            {
                timeout.Cancel();
            }
            public MatchingQueue.MatchProfileItem GetItem()
            {
                return item;
            }
        }
        /// <summary>
        /// Scans a snapshot under the waiting lock, so no two scans match the same waiting player;
        /// the match's queue removals change the map meanwhile. Both sides must accept the other's
        /// rating, each using its own waiting time.
        /// </summary>
        private bool TryFindMatch(MatchingQueue.MatchProfileItem profile)
        {
            List<KeyValuePair<int?, MatchingQueue.MatchProfileTask>> items;
            lock (waitingLock)
            {
                items = new List<KeyValuePair<int?, MatchingQueue.MatchProfileTask>>(this.items);
                foreach (KeyValuePair<int?, MatchingQueue.MatchProfileTask> itemKV in items)
                {
                    MatchingQueue.MatchProfileItem item = itemKV.Value.GetItem();
                    if (!profile.Equals(item) &&
                        ratingMatcher.Matches(profile.rating, item.rating, profile.ElapsedTime()) &&
                        ratingMatcher.Matches(item.rating, profile.rating, item.ElapsedTime()))
                    {
                        try
                        {
                            // The finally block removes both players from the multiplayer queues
                            // even when CreateMatch throws.
                            CreateMatch(profile.profile, profile.deck, item.profile, item.deck, gameType);
                        }
                        finally
                        {
                            QueueService.RemoveFromMpQueues(profile.profile);
                            QueueService.RemoveFromMpQueues(item.profile);
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The newcomer scans before being stored, so an immediate pair never enters the map. The
        /// task arms its timer in its constructor, before the Put. Storing under the profile id
        /// replaces any earlier entry in this queue, and the replaced task is cancelled.
        /// </summary>
        public void Add(Profile profile, string deckName)
        {
            MatchingQueue.RatingData data = new MatchingQueue.RatingData(profile, deckName);
            MatchingQueue.MatchProfileItem item = new MatchingQueue.MatchProfileItem(profile, deckName, ratingPicker.PickRating(data));
            if (!TryFindMatch(item))
            {
                // A disconnected player is still queued; the mismatch is only logged.
                if (!UserRegistry.IsConnected(profile))
                {
                    LogUtil.game.Error("Adding a profile to a queue when the user is not in the registry. Profile id: " + profile.Id());
                }
                MatchingQueue.MatchProfileTask task = new MatchingQueue.MatchProfileTask(this, timer, item);
                MatchingQueue.MatchProfileTask prev;
                lock (waitingLock)
                {
                    prev = items.Put(profile.Id(), task);
                }
                if (prev != null)
                {
                    prev.Cancel();
                }
            }
        }
        /// <summary>
        /// Removing a player who isn't waiting does nothing.
        /// </summary>
        public void Remove(Profile profile)
        {
            MatchingQueue.MatchProfileTask task;
            lock (waitingLock)
            {
                task = items.RemoveKey(profile.Id());
            }
            if (task != null)
            {
                task.Cancel();
            }
        }
        public int Size()
        {
            return items.Count;
        }
        internal readonly GameType gameType;
        private readonly JavaHashMap<int?, MatchingQueue.MatchProfileTask> items = new JavaHashMap<int?, MatchingQueue.MatchProfileTask>();
        private readonly MatchingQueue.IRatingMatcher ratingMatcher;
        private readonly MatchingQueue.IRatingPicker ratingPicker;
    }
        /// <summary>
        /// A background thread, so it doesn't keep the process alive. It sweeps expired matches
        /// about every 200 ms, logs only the message of any exception, keeps looping and closes the
        /// entity manager after each sweep.
        /// </summary>
        internal class MatchTimeoutThread
        {
            private readonly Thread thread;

        internal MatchTimeoutThread()
        {
            thread = new Thread(Run)
            {
                IsBackground = true,
                Name = "MatchTimeoutThread"
            };
        }
        public void Start()
        {
            thread.Start();
        }
        public void Run()
        {
            while (true)
            {
                try
                {
                    MatchService.TimeoutExpiredChallenges();
                }
                catch (System.Exception ex)
                {
                    LogUtil.game.Error("MatchTimeoutThread threw exception: " + ex.Message);
                }
                finally
                {
                    Dao.CloseEntityManager();
                }
                Delay();
            }
        }
        private void Delay()
        {
            try
            {
                // An interrupt only cuts this pause short.
                Thread.Sleep(200);
            }
            catch (ThreadInterruptedException)
            {
            }
        }
    }
}
}
