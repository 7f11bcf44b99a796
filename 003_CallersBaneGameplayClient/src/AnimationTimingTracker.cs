/*
 * Mirrors which unit type stands on each tile, and tracks per-tile attack counts and facing, so
 * queued animations can be timed. ReceiveGameState rebuilds tile entries from a full game state.
 * The queue's Started event runs OnStarted, which first times the effect from a Snapshot of the
 * mirror and only then applies the effect's board change through Apply. Because of that order, an
 * attack is timed against the attacks and facing recorded before it. Each computed duration is
 * kept from the effect's start until the queue's Finished event drops it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CallersBane.Gameplay.Client
{
    using Tile = CallersBane.Gameplay.Client.AnimationTimings.Tile;
    /// <summary>
    /// The client's bookkeeping for animation timing: it mirrors just enough of the
    /// board state - where every unit stands, which way it faces and how often it has
    /// attacked - to time each queued effect, and it records (and exposes) the duration
    /// used for every started effect.
    /// </summary>
    public sealed class AnimationTimingTracker
    {
        /// <summary>
        /// Tile key to the cardTypeId of the unit standing there; a missing key means the tile is
        /// treated as empty.
        /// </summary>
        private readonly Dictionary<string, int> board = new Dictionary<string, int>();
        /// <summary>
        /// Attacks started by the unit on a tile since its last UnitAttackDone; OnStarted passes
        /// this count to the timing snapshot as AttackIndex.
        /// </summary>
        private readonly Dictionary<string, int> attacks = new Dictionary<string, int>();
        /// <summary>
        /// The z a non-projectile attacker was last turned towards, kept until UnitAttackDone or
        /// until the unit leaves or is replaced.
        /// </summary>
        private readonly Dictionary<string, float> forwardZ = new Dictionary<string, float>();
        /// <summary>
        /// A stored null is returned as null by Duration; the queue default is used only when there
        /// is no entry at all.
        /// </summary>
        private readonly Dictionary<QueuedEffect, float?> durations = new Dictionary<QueuedEffect, float?>();
        private readonly AnimationTimings timings;
        private readonly ClientEffectQueue queue;
        private readonly string playerColor;
        private readonly string leftColor;
        private readonly ClientMode mode;
        private readonly Func<string, int, int, int?> unitTypeAt;
        /// <summary>
        /// Set by UnitActivateAbility and cleared by CardPlayed or TurnBegin; the snapshot reads it
        /// before the current effect updates it.
        /// </summary>
        private bool lastActionWasAbility;

        public AnimationTimingTracker(AnimationTimings timings, ClientEffectQueue queue,
            string playerColor, ClientMode mode, Func<string, int, int, int?> unitTypeAt = null)
        {
            this.timings = timings;
            this.queue = queue;
            this.playerColor = playerColor;
            // The player's own color is drawn on the left, except that any value other than
            // "black", null included, is treated as white.
            leftColor = playerColor == "black" ? "black" : "white";
            this.mode = mode;
            // An injected lookup replaces the mirrored board both in snapshots and in the
            // projectile check in Apply.
            this.unitTypeAt = unitTypeAt ?? BoardUnitTypeAt;
            queue.Started += OnStarted;
            // After this removal, Duration for a finished effect falls back to the queue default.
            queue.Finished += e => durations.Remove(e);
        }

        /// <summary>The duration used for an effect that has started, or the queue's default for it.</summary>
        public float? Duration(QueuedEffect e) =>
            durations.TryGetValue(e, out float? d) ? d : ClientEffectQueue.DefaultDuration(e);

        /// <summary>
        /// Updates the mirrored board from the units on each side's tiles in a gameState.
        /// </summary>
        public void ReceiveGameState(Dictionary<string, object> gameState)
        {
            foreach (string key in new[] { "whiteGameState", "blackGameState" })
            {
                // A side that is missing or has the wrong shape at any level is skipped without
                // touching the mirror.
                if (!gameState.TryGetValue(key, out object v) || !(v is Dictionary<string, object> st))
                    continue;
                if (!st.TryGetValue("board", out object bv) || !(bv is Dictionary<string, object> bd))
                    continue;
                string color = bd.TryGetValue("color", out object c) ? c as string : null;
                if (color == null || !bd.TryGetValue("tiles", out object tv) || !(tv is List<object> tiles))
                    continue;
                foreach (Dictionary<string, object> tile in tiles.OfType<Dictionary<string, object>>())
                {
                    // Tiles without a card carrying a typeId, or without a string position, are
                    // skipped rather than cleared.
                    if (!tile.TryGetValue("card", out object cv) || !(cv is Dictionary<string, object> unit)
                        || !unit.ContainsKey("typeId") || !tile.TryGetValue("position", out object pv)
                        || !(pv is string position))
                        continue;
                    string tileKey = color + ":" + position;
                    // The tile may now hold a different unit, so its old attack count and facing
                    // are dropped.
                    ForgetUnitState(tileKey);
                    // Convert.ToInt32 accepts any boxed numeric value or numeric string. For
                    // example, a typeId of 1264L becomes 1264.
                    board[tileKey] = Convert.ToInt32(unit["typeId"], CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>The cardTypeId of the unit on a tile, or null if the tile is empty.</summary>
        public int? BoardUnitTypeAt(string color, int row, int column) =>
            board.TryGetValue(color + ":" + row + "," + column, out int v) ? v : (int?)null;

        private void OnStarted(QueuedEffect e)
        {
            var snap = new Snapshot
            {
                UnitTypeAt = unitTypeAt,
                LeftColor = leftColor,
                RealPlayerActive = mode == ClientMode.Play && queue.ActiveColor == playerColor,
                LastActionWasAbility = lastActionWasAbility,
            };
            Tile attacker = null;
            if (e.Type == "UnitAttackTile" || e.Type == "UnitAttackIdol" || e.Type == "SiegeAttackTiles")
            {
                // Idol attacks name the attacking tile "attacker", while tile and siege attacks
                // name it "source".
                attacker = Tile.From(e.Data, e.Type == "UnitAttackIdol" ? "attacker" : "source");
                if (attacker != null)
                {
                    // The first attack by a unit sees 0. A second attack by the same unit before
                    // its UnitAttackDone sees 1.
                    snap.AttackIndex = attacks.TryGetValue(attacker.Key, out int n) ? n : 0;
                    snap.AttackerZ = forwardZ.TryGetValue(attacker.Key, out float z) ? z : (float?)null;
                }
            }
            // Timing runs before Apply, so the snapshot describes the board as it was just before
            // this effect.
            durations[e] = timings.DurationFor(e, snap);
            Apply(e, attacker);
        }

        private void Apply(QueuedEffect e, Tile attacker)
        {
            switch (e.Type)
            {
                // Only card plays, ability activations and turn starts change the ability flag.
                // Other effect types leave it as it was.
                case "CardPlayed":
                    lastActionWasAbility = false;
                    break;
                case "UnitActivateAbility":
                    lastActionWasAbility = true;
                    break;
                case "TurnBegin":
                    lastActionWasAbility = false;
                    break;
                case "SummonUnit":
                {
                    Tile target = Tile.From(e.Data, "target");
                    var card = e.Data.TryGetValue("card", out object cv)
                        ? cv as Dictionary<string, object> : null;
                    if (target != null && card != null && card.ContainsKey("typeId"))
                    {
                        // A summon replaces whatever was recorded on the target tile, together
                        // with its attack state.
                        ForgetUnitState(target.Key);
                        board[target.Key] = Convert.ToInt32(card["typeId"], CultureInfo.InvariantCulture);
                    }
                    break;
                }
                case "MoveUnit":
                    Move(Tile.From(e.Data, "from"), Tile.From(e.Data, "to"));
                    break;
                case "TeleportUnits":
                {
                    List<object> list = e.Data.TryGetValue("units", out object lv) ? lv as List<object> : null;
                    // Entries that are not dictionaries, or that lack a readable from or to tile,
                    // are dropped.
                    var pairs = (list ?? new List<object>())
                        .Select(o => o as Dictionary<string, object>)
                        .Select(d => new { From = Tile.From(d, "from"), To = Tile.From(d, "to") })
                        .Where(p => p.From != null && p.To != null).ToList();
                    // Every source is read before anything moves, so a swap does not read
                    // a destination that is about to be vacated.
                    List<int?> boardTypes = pairs.Select(p => board.TryGetValue(p.From.Key, out int v) ? v : (int?)null).ToList();
                    List<int?> attacksFrom = pairs.Select(p => attacks.TryGetValue(p.From.Key, out int v) ? v : (int?)null).ToList();
                    // All sources are vacated before any destination is written. For a swap of A
                    // at t1 and B at t2, both are read, both are cleared, and then t2 gets A and
                    // t1 gets B.
                    foreach (var p in pairs)
                    {
                        board.Remove(p.From.Key);
                        ForgetUnitState(p.From.Key);
                    }
                    for (int i = 0; i < pairs.Count; i++)
                    {
                        if (boardTypes[i].HasValue) board[pairs[i].To.Key] = boardTypes[i].Value;
                        // Attack counts travel with the unit, but facing does not.
                        if (attacksFrom[i].HasValue) attacks[pairs[i].To.Key] = attacksFrom[i].Value;
                    }
                    break;
                }
                case "RemoveUnit":
                    Remove(Tile.From(e.Data, "tile"));
                    break;
                case "UnsummonUnit":
                    Remove(Tile.From(e.Data, "target"));
                    break;
                case "UnitAttackDone":
                {
                    Tile source = Tile.From(e.Data, "source");
                    if (source != null)
                    {
                        // Ending the attack sequence resets the unit, so its next attack is timed
                        // with index 0 and no facing.
                        attacks.Remove(source.Key);
                        forwardZ.Remove(source.Key);
                    }
                    break;
                }
                case "UnitAttackTile":
                case "UnitAttackIdol":
                case "SiegeAttackTiles":
                    if (attacker != null)
                    {
                        // The count rises only after timing, so this attack's snapshot saw the
                        // previous count.
                        attacks[attacker.Key] = (attacks.TryGetValue(attacker.Key, out int n) ? n : 0) + 1;
                        float? z = AttackToZ(e, attacker);
                        int? type = unitTypeAt(attacker.Color, attacker.Row, attacker.Column);
                        UnitAnimationTiming timing = type.HasValue ? timings.Unit(type.Value) : null;
                        // Facing is stored only when the target z and the unit's timing are both
                        // known and the unit is not a projectile unit.
                        if (z.HasValue && timing != null && !timing.ProjectileUnit)
                            forwardZ[attacker.Key] = z.Value;
                    }
                    break;
            }
        }

        /// <summary>
        /// The z a unit faces while attacking something: straight at a single tile,
        /// towards the middle of a siege's targets, or towards an idol elsewhere.
        /// </summary>
        private float? AttackToZ(QueuedEffect e, Tile attacker)
        {
            bool left = attacker.Color == leftColor;
            // The sign pulls the facing point back towards the attacker's side. A left attacker
            // targeting right tile row 0, column 0 (z 0.7) gets 0.7 - 0.8 = -0.1.
            float pf = left ? -1f : 1f;
            if (e.Type == "UnitAttackTile")
            {
                Tile t = Tile.From(e.Data, "target");
                return t == null ? (float?)null
                    : BoardLayout.TilePosition(t.Color == leftColor, t.Row, t.Column).Z + pf * 0.8f;
            }
            if (e.Type == "UnitAttackIdol")
            {
                // The indexer requires an "idol" entry. The idol is looked up on the side opposite
                // the attacker; for a left attacker, idol z 4.6 becomes 4.0.
                int idolId = Convert.ToInt32(e.Data["idol"], CultureInfo.InvariantCulture);
                return BoardLayout.IdolPosition(!left, idolId).Z + pf * 0.6f;
            }
            List<object> list = e.Data.TryGetValue("targets", out object tv) ? tv as List<object> : null;
            List<Tile> targets = list == null ? null
                : list.Select(o => Tile.From(o as Dictionary<string, object>)).Where(t => t != null).ToList();
            // With a missing or empty target list, no facing is recorded.
            if (targets == null || targets.Count == 0) return null;
            // The facing point is the mean target z. Right tiles at row 0, columns 0 and 1 give z
            // 0.7 and 1.85, a mean of 1.275, or 0.475 for a left attacker.
            float mean = targets.Sum(t => BoardLayout.TilePosition(t.Color == leftColor, t.Row, t.Column).Z)
                * (1f / targets.Count);
            return mean + pf * 0.8f;
        }

        private void Move(Tile from, Tile to)
        {
            // Nothing happens unless the source tile holds a unit in the mirror.
            if (from == null || to == null || !board.TryGetValue(from.Key, out int type)) return;
            bool hadAttacks = attacks.TryGetValue(from.Key, out int n);
            board.Remove(from.Key);
            ForgetUnitState(from.Key);
            board[to.Key] = type;
            // Leftover state on the destination is cleared, then only the mover's attack count is
            // carried over.
            ForgetUnitState(to.Key);
            if (hadAttacks) attacks[to.Key] = n;
        }

        private void Remove(Tile t)
        {
            if (t == null) return;
            board.Remove(t.Key);
            ForgetUnitState(t.Key);
        }

        /// <summary>Clears the attack count and facing kept for a tile.</summary>
        private void ForgetUnitState(string key)
        {
            attacks.Remove(key);
            forwardZ.Remove(key);
        }

        internal struct Snapshot
        {
            public Func<string, int, int, int?> UnitTypeAt;
            public string LeftColor;
            public bool RealPlayerActive;
            public bool LastActionWasAbility;
            public int AttackIndex;
            public float? AttackerZ;
        }
    }
}
