/*
 * Loads animation timing data from a JSON document and turns queued game events into estimated
 * playback durations in seconds. FromJson fills three lookup tables: builtin animations by name,
 * card-played animation names by card type id, and per-unit timings by card type id. DurationFor
 * dispatches on the event type string and finds the acting unit through a caller-supplied lookup
 * of which unit type stands on a tile. AttackFor works out board Z positions for attacker and
 * target and passes them to AttackSeconds, which combines charge distance, projectile flight and
 * hit frames. CreateDuration wraps all of this in an AnimationTimingTracker and hands back its
 * Duration delegate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CallersBane.Gameplay.Client
{
    public sealed class AnimationTimings
    {
        public const float ChargeSpeed = 7.4f;
        public const float StopDistance = 0.35f;
        public const float TileAttackOffset = 0.8f;
        public const float IdolAttackOffset = 0.6f;
        /// <summary>
        /// Scales a projectile locator's X offset into board units when AttackSeconds computes the
        /// release point.
        /// </summary>
        public const float UnitBaseScale = 1f / 7f;
        /// <summary>
        /// Normal projectiles take distance times this value, so 4 board units fly in 0.32 s.
        /// </summary>
        public const float ProjectileSecondsPerUnit = 0.08f;
        public const float FastProjectileBase = 0.05f;
        /// <summary>
        /// Fast projectiles first compress distance to base plus distance divided by this value, so
        /// 4 units become 1.05 and take 0.084 s.
        /// </summary>
        public const float FastProjectileDivisor = 4f;
        public const float SiegeProjectileSeconds = 1.19988f;
        public const float OpponentCardCastSeconds = 0.6f;
        /// <summary>
        /// Battle text durations are always divided by this rate, whatever the clip's own fps.
        /// </summary>
        public const float BattleTextFps = 32f;
        public const float TurnTextStartSeconds = 0.25f;
        public const float BattleStartTextStartSeconds = 2f;
        public const float AbilityTargetFeedbackSeconds = 0.5f;

        /// <summary>
        /// Keyed by card type id; filled only by FromJson.
        /// </summary>
        private readonly Dictionary<int, UnitAnimationTiming> units = new Dictionary<int, UnitAnimationTiming>();
        private readonly Dictionary<string, BuiltinAnimation> builtins = new Dictionary<string, BuiltinAnimation>();
        /// <summary>
        /// Maps a card type id to the name of a builtin animation played on its target tiles.
        /// </summary>
        private readonly Dictionary<int, string> cardPlayedAnims = new Dictionary<int, string>();

        /// <summary>
        /// Requires the root keys builtin, cardPlayedAnims and units; a missing key, a wrong shape
        /// or a non-numeric id key makes a cast or int.Parse throw.
        /// </summary>
        public static AnimationTimings FromJson(string json)
        {
            var root = (Dictionary<string, object>)Json.Parse(json);
            var t = new AnimationTimings();
            foreach (var kv in (Dictionary<string, object>)root["builtin"])
                t.builtins[kv.Key] = new BuiltinAnimation((Dictionary<string, object>)kv.Value);
            foreach (var kv in (Dictionary<string, object>)root["cardPlayedAnims"])
                t.cardPlayedAnims[int.Parse(kv.Key, CultureInfo.InvariantCulture)] = (string)kv.Value;
            foreach (var kv in (Dictionary<string, object>)root["units"])
            {
                var ct = int.Parse(kv.Key, CultureInfo.InvariantCulture);
                t.units[ct] = new UnitAnimationTiming(ct, (Dictionary<string, object>)kv.Value);
            }
            return t;
        }

        /// <summary>
        /// Both lookups return null for unknown keys, so every caller has to check the result.
        /// </summary>
        public UnitAnimationTiming Unit(int cardTypeId) { UnitAnimationTiming u; return units.TryGetValue(cardTypeId, out u) ? u : null; }
        public BuiltinAnimation Builtin(string name) { BuiltinAnimation b; return builtins.TryGetValue(name, out b) ? b : null; }
        public IEnumerable<UnitAnimationTiming> Units { get { return units.Values; } }

        // summonUnit: start block + loops + end block.
        public float SummonSeconds(int loops = 0)
        {
            // All three summon builtins must be present, since Builtin returns null for an absent
            // name. With loops = 2 the result is start + 2 × loop + end.
            return Builtin("summon1-front-start").Seconds
                 + loops * Builtin("summon1-loop").Seconds
                 + Builtin("summon1-front-end").Seconds;
        }

        public float? BattleTextSeconds(string text)
        {
            if (text == null) return null;
            // The lookup name is lowercased, but the BattleStart test below compares the original
            // text case-sensitively.
            var anim = Builtin("battletexts/" + text.ToLowerInvariant());
            if (anim == null) return null;
            var startSeconds = text == "BattleStart" ? BattleStartTextStartSeconds : TurnTextStartSeconds;
            // Example: 40 frames at 32 fps for a turn text gives (40 + 32 × 0.25) / 32 = 1.5 s.
            return (anim.Frames + anim.Fps * startSeconds) / BattleTextFps;
        }

        // One attack occurrence (index is modulo the unit's attack variants).
        public float? AttackSeconds(UnitAnimationTiming u, int attackIndex, float unitZ, float targetZ, float offset, bool attackerLeft)
        {
            if (u == null || u.Attacks.Count == 0) return null;
            var attack = u.Attacks[attackIndex % u.Attacks.Count];
            // A left-side attacker stops on its own side of the target. Example: targetZ 5 with
            // tile offset 0.8 gives an attack point of 4.2.
            var attackPoint = targetZ + (attackerLeft ? -offset : offset);
            var before = 0f;
            if (!u.ProjectileUnit)
            {
                // Continuing the example with unitZ 0: (4.2 − 0.35) / 7.4 ≈ 0.52 s. A negative
                // value means the attacker already stands inside the stop distance, and the
                // duration is then unknown.
                var charge = (Math.Abs(unitZ - attackPoint) - StopDistance) / ChargeSpeed;
                if (charge < 0) return null;
                // Preattack is counted only for the first attack in a sequence.
                before = (attackIndex == 0 ? u.Preattack : 0f) + charge;
            }

            // The attack action, the projectile release point and the hit frame all count.
            float? resolution = attack.LastHit;
            var outward = attackerLeft ? -1f : 1f;
            foreach (var p in attack.Projectiles)
            {
                // The projectile leaves from the unit's outward side, offset by the locator X
                // scaled to board units.
                var release = unitZ + outward * p.X * UnitBaseScale;
                var arrives = p.Seconds + ProjectileFlightSeconds(u, Math.Abs(release - targetZ));
                // The earliest of the hit frame and all projectile arrivals decides when the
                // attack resolves.
                resolution = resolution.HasValue ? Math.Min(resolution.Value, arrives) : arrives;
            }
            // Melee units are also capped by the end of the attack clip. Projectile units have no
            // such cap and do no charge.
            if (!u.ProjectileUnit) resolution = resolution.HasValue ? Math.Min(resolution.Value, attack.Seconds) : attack.Seconds;
            if (!resolution.HasValue) return null;
            return before + resolution.Value;
        }

        public static float ProjectileFlightSeconds(UnitAnimationTiming u, float distance)
        {
            // Siege units ignore distance entirely.
            if (u.Siege) return SiegeProjectileSeconds;
            if (u.FastProjectile) distance = FastProjectileBase + distance / FastProjectileDivisor;
            return distance * ProjectileSecondsPerUnit;
        }

        public float? AbilitySeconds(UnitAnimationTiming u)
        {
            return u == null ? null : (float?)u.AbilitySeconds;
        }

        /// <summary>
        /// Null when the builtin is absent or carries no effect value.
        /// </summary>
        public float? AbilityFeedbackSeconds { get { var a = Builtin("ability_activate"); return a == null ? (float?)null : a.Effect; } }

        // Target feedback for the card just applied.
        public float? SelectedTilesFeedbackSeconds(int cardTypeId, string area, int tileCount, bool afterAbility)
        {
            // A null area counts as a tile area. Any other named area gets no feedback time.
            if (area != null && area != "TILE" && area != "UNDEFINED") return 0f;
            string name;
            if (cardPlayedAnims.TryGetValue(cardTypeId, out name))
            {
                // A card with a played animation but no selected tiles has an unknown duration.
                if (tileCount == 0) return null;
                var anim = Builtin(name);
                return anim == null ? null : anim.Effect;
            }
            // Otherwise the fixed half second applies only when tiles were selected right after an
            // ability.
            return tileCount > 0 && afterAbility ? AbilityTargetFeedbackSeconds : 0f;
        }

        // Duration of one queued event, given which unit type stands on each tile when it
        // starts. Events the renderer resolves instantly return zero; unknown durations return null.
        public float? DurationFor(QueuedEffect e, Func<string, int, int, int?> unitTypeAt,
                                  string leftColor = "white")
        {
            var snapshot = new AnimationTimingTracker.Snapshot { UnitTypeAt = unitTypeAt, LeftColor = leftColor };
            return DurationFor(e, snapshot);
        }

        internal float? DurationFor(QueuedEffect e, AnimationTimingTracker.Snapshot s)
        {
            switch (e.Type)
            {
                // Summons driven by events are timed with zero loops.
                case "SummonUnit": return SummonSeconds(0);
                case "BattleText": return BattleTextSeconds(e.Text);
                // Only opponent card plays take time to show.
                case "CardPlayed": return s.RealPlayerActive ? 0f : OpponentCardCastSeconds;
                case "UnitActivateAbility":
                    // Move-like abilities are resolved instantly.
                    if (ClientEffectQueue.IsMoveLike(e.Field("name"))) return 0f;
                    var ability = Tile.From(e.Data, "unit");
                    return ability == null ? null : AbilitySeconds(UnitAt(s, ability));
                case "UnitPlayAnimation":
                    var playedAnimation = e.Field("animation");
                    // Only ACTION with a tile yields a duration; HIT is instant and other
                    // animations are unknown.
                    if (playedAnimation == "HIT") return 0f;
                    var played = Tile.From(e.Data, "tile");
                    return playedAnimation == "ACTION" && played != null ? AbilitySeconds(UnitAt(s, played)) : null;
                case "UnitAttackTile": case "UnitAttackIdol": case "SiegeAttackTiles": return AttackFor(e, s);
                case "Feedback":
                    // Feedback is timed by the event it belongs to; feedback with no owner is
                    // instant.
                    var owner = e.FeedbackFor;
                    if (owner == null) return 0f;
                    if (owner.Type == "UnitActivateAbility") return AbilityFeedbackSeconds;
                    if (owner.Type == "SelectedTiles")
                    {
                        object cardValue; var card = owner.Data.TryGetValue("card", out cardValue) ? cardValue as Dictionary<string, object> : null;
                        // A missing card or typeId gives −1, which matches no card-played
                        // animation in the table.
                        var cardTypeId = card != null && card.ContainsKey("typeId") ? Convert.ToInt32(card["typeId"], CultureInfo.InvariantCulture) : -1;
                        object tilesValue; var tiles = owner.Data.TryGetValue("tiles", out tilesValue) ? tilesValue as List<object> : null;
                        return SelectedTilesFeedbackSeconds(cardTypeId, owner.Field("area"), tiles == null ? 0 : tiles.Count, s.LastActionWasAbility);
                    }
                    return 0f;
                default:
                    // Any other event type gets its duration from the queue's default rule.
                    return ClientEffectQueue.DefaultDuration(e);
            }
        }

        private float? AttackFor(QueuedEffect e, AnimationTimingTracker.Snapshot s)
        {
            // Idol attacks name their source attacker; tile and siege attacks use source.
            var source = Tile.From(e.Data, e.Type == "UnitAttackIdol" ? "attacker" : "source");
            if (source == null) return null;
            var u = UnitAt(s, source); if (u == null) return null;
            // Side is decided by comparing tile colour with the snapshot's left colour.
            var attackerLeft = source.Color == s.LeftColor;
            float targetZ; float offset;
            if (e.Type == "UnitAttackTile")
            {
                var target = Tile.From(e.Data, "target");
                if (target == null) return null;
                targetZ = BoardLayout.TilePosition(target.Color == s.LeftColor, target.Row, target.Column).Z;
                offset = TileAttackOffset;
            }
            else if (e.Type == "UnitAttackIdol")
            {
                // The idol sits on the side opposite the attacker. The idol key must be present,
                // otherwise the indexer throws.
                targetZ = BoardLayout.IdolPosition(!attackerLeft, Convert.ToInt32(e.Data["idol"], CultureInfo.InvariantCulture)).Z;
                offset = IdolAttackOffset;
            }
            else
            {
                // Splash attacks charge to the centre of the hit area.
                object targetsValue; var targetList = e.Data.TryGetValue("targets", out targetsValue) ? targetsValue as List<object> : null;
                var targets = targetList == null ? null : targetList.Select(o => Tile.From(o as Dictionary<string, object>)).Where(t => t != null).ToList();
                if (targets == null || targets.Count == 0) return null;
                // Mean target Z, for example targets at Z 2 and 4 give 3.
                targetZ = targets.Sum(t => BoardLayout.TilePosition(t.Color == s.LeftColor, t.Row, t.Column).Z) * (1f / targets.Count);
                offset = TileAttackOffset;
            }
            // A position the snapshot already knows for the attacker wins over its spawn position.
            var unitZ = s.AttackerZ ?? BoardLayout.UnitSpawnPosition(attackerLeft, source.Row, source.Column).Z;
            return AttackSeconds(u, s.AttackIndex, unitZ, targetZ, offset, attackerLeft);
        }

        public Func<QueuedEffect, float?> CreateDuration(ClientEffectQueue queue, string playerColor, ClientMode mode,
                                                         Func<string, int, int, int?> unitTypeAt = null)
        {
            return new AnimationTimingTracker(this, queue, playerColor, mode, unitTypeAt).Duration;
        }

        /// <summary>
        /// A board tile parsed from event data, given as a colour plus a "row,column" position
        /// string.
        /// </summary>
        internal sealed class Tile
        {
            public string Color;
            public int Row, Column;
            public static Tile From(Dictionary<string, object> data, string key)
            {
                object v;
                return data != null && data.TryGetValue(key, out v) ? From(v as Dictionary<string, object>) : null;
            }
            public static Tile From(Dictionary<string, object> d)
            {
                if (d == null || !d.ContainsKey("color") || !d.ContainsKey("position")) return null;
                // The position must contain a comma and two integers, otherwise indexing or
                // parsing throws.
                var p = ((string)d["position"]).Split(',');
                return new Tile { Color = (string)d["color"], Row = int.Parse(p[0], CultureInfo.InvariantCulture), Column = int.Parse(p[1], CultureInfo.InvariantCulture) };
            }
            /// <summary>
            /// Example key: white:1,2.
            /// </summary>
            public string Key { get { return Color + ":" + Row + "," + Column; } }
        }

        private UnitAnimationTiming UnitAt(AnimationTimingTracker.Snapshot s, Tile t)
        {
            // Null when no lookup is supplied, no unit stands on the tile, or its type has no
            // timing entry.
            var ct = s.UnitTypeAt == null ? null : s.UnitTypeAt(t.Color, t.Row, t.Column);
            return ct == null ? null : Unit(ct.Value);
        }
    }

    /// <summary>
    /// Keys anim, frames, fps and seconds are required; effect is optional.
    /// </summary>
    public sealed class BuiltinAnimation
    {
        public readonly string Anim;
        public readonly int Frames;
        public readonly float Fps;
        public readonly float Seconds;
        public readonly float? Effect;
        internal BuiltinAnimation(Dictionary<string, object> d)
        {
            Anim = (string)d["anim"];
            Frames = Convert.ToInt32(d["frames"], CultureInfo.InvariantCulture);
            Fps = UnitAnimationTiming.F(d["fps"]);
            Seconds = UnitAnimationTiming.F(d["seconds"]);
            Effect = d.ContainsKey("effect") ? UnitAnimationTiming.F(d["effect"]) : (float?)null;
        }
    }

    /// <summary>
    /// The hit key must exist but may hold null. Each projectile entry is a [seconds, x] pair.
    /// </summary>
    public sealed class AttackAnimation
    {
        public readonly string Name;
        public readonly int Frames;
        public readonly float Fps;
        public readonly float Seconds;
        public readonly float? LastHit;
        public readonly IReadOnlyList<ProjectileLocator> Projectiles;
        internal AttackAnimation(Dictionary<string, object> d)
        {
            Name = (string)d["anim"];
            Frames = Convert.ToInt32(d["frames"], CultureInfo.InvariantCulture);
            Fps = UnitAnimationTiming.F(d["fps"]);
            Seconds = UnitAnimationTiming.F(d["seconds"]);
            // Null marks a clip with no hit frame, so only projectiles or the clip end resolve it.
            LastHit = d["hit"] == null ? (float?)null : UnitAnimationTiming.F(d["hit"]);
            Projectiles = ((List<object>)d["projectiles"]).Cast<List<object>>()
                .Select(p => new ProjectileLocator { Seconds = UnitAnimationTiming.F(p[0]), X = UnitAnimationTiming.F(p[1]) }).ToList();
        }
    }

    public sealed class UnitAnimationTiming
    {
        public readonly int CardTypeId;
        public readonly string Name;
        public readonly string Art;
        public readonly bool ProjectileUnit;
        public readonly bool Siege;
        public readonly bool FastProjectile;
        public readonly float Preattack;
        public readonly IReadOnlyList<AttackAnimation> Attacks;
        public readonly AttackAnimation Action;
        public readonly float? ActionLocator;
        public readonly float AbilitySeconds;
        internal UnitAnimationTiming(int id, Dictionary<string, object> d)
        {
            CardTypeId = id;
            Name = (string)d["name"];
            Art = (string)d["art"];
            // Unit art assets are missing: no attack or action timing is available.
            if (d.ContainsKey("missing"))
            {
                Attacks = new List<AttackAnimation>();
                return;
            }
            ProjectileUnit = (bool)d["projectileUnit"];
            Siege = (bool)d["siege"];
            FastProjectile = (bool)d["fastProjectile"];
            Preattack = F(d["preattack"]);
            Attacks = ((List<object>)d["attacks"]).Select(a => new AttackAnimation((Dictionary<string, object>)a)).ToList();
            // The action is optional; without it AbilitySeconds stays 0.
            var act = d["action"] as Dictionary<string, object>;
            if (act != null)
            {
                Action = new AttackAnimation(act);
                ActionLocator = act["ability"] == null ? (float?)null : F(act["ability"]);
                var seconds = Action.Seconds;
                // The ability time is the earliest of clip end, ability locator and hit. For
                // example, 1.2, 0.7 and 0.9 give 0.7.
                if (ActionLocator.HasValue) seconds = Math.Min(seconds, ActionLocator.Value);
                if (Action.LastHit.HasValue) seconds = Math.Min(seconds, Action.LastHit.Value);
                AbilitySeconds = seconds;
            }
        }
        /// <summary>
        /// Converts with invariant culture, so numeric strings with a period parse the same on
        /// every locale.
        /// </summary>
        internal static float F(object o) { return Convert.ToSingle(o, CultureInfo.InvariantCulture); }
    }
}
