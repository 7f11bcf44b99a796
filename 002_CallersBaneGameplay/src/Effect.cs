using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay {
    /// Something that happened in a game, in the shape a game is told about it.
    public abstract class Effect {
        /// What the family knows about this one, as fields of the object named after it.
        /// A game is told what happened as this object, so the names here are the contract.
        protected abstract void Fields(Dictionary<string, object> o);

        /// The name a game calls this effect by. It is the name of the class: the game
        /// says what happened in words that say what happened.
        public string Name {
            get { return GetType().Name; }
        }

        /// Whether a game is told about this one at all.
        ///
        /// An internal effect does not cross the wire.
        public virtual bool IsInternal {
            get { return false; }
        }

        /// Whether this effect is sent to the given profile. Every effect is.
        public virtual bool AllowFor(int profileId) {
            return true;
        }

        /// The effect in the shape a game reads it in: the name of the class, over the
        /// fields of it.
        ///
        /// A field that came back empty is left off.
        public Dictionary<string, object> ToWire() {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            Fields(fields);
            // The null keys are gathered into a list first because a Dictionary cannot be changed
            // while it is being enumerated. For example, an ability with no name goes out with no
            // "name" key at all.
            foreach (string key in fields.Where(kv => kv.Value == null).Select(kv => kv.Key).ToList()) {
                fields.Remove(key);
            }
            Dictionary<string, object> wire = new Dictionary<string, object>();
            // The whole record is a single key, the class name, over its fields. Renaming an
            // Effect class changes what is sent on the wire.
            wire.Add(Name, fields);
            return wire;
        }

        /// The tile in the shape a game reads one in: whose it is, and where it is.
        internal static Dictionary<string, object> TileJson(Tile t) {
            // A null tile becomes null, and ToWire then drops that field. Inside a list, or inside
            // a teleport pair, the null stays.
            if (t == null) return null;
            Dictionary<string, object> o = new Dictionary<string, object>();
            o.Add("color", ColorName(t.Color));
            o.Add("position", t.Position.ToString());
            return o;
        }

        internal static List<object> TilesJson(IEnumerable<Tile> tiles) {
            return new List<object>(tiles.Select(t => (object)TileJson(t)));
        }

        /// A damage type goes over the wire as the class a game reads it as, and not as the
        /// number this game keeps for it. There are three classes, and this is the only place
        /// the number is read as one.
        internal static string DamageTypeJson(DamageType t) {
            // Physical is tested first, then Terminal. Any type that is neither is sent as
            // Magical.
            return (DamageTypes.IsPhysical(t) ? DamageType.PHYSICAL
                : DamageTypes.IsTerminal(t) ? DamageType.TERMINAL : DamageType.MAGICAL).ToString();
        }

        /// A card in the shape a game reads one in: its id, what it is, whether it is tradable,
        /// whether it is a token, and its level.
        internal static Dictionary<string, object> CardJson(Card c) {
            if (c == null) return null;
            Dictionary<string, object> o = new Dictionary<string, object>();
            // The id is taken from WireId rather than Id. The integer fields are widened to long,
            // as are the other numbers on the wire.
            o.Add("id", c.WireId);
            o.Add("typeId", (long)c.Type.Id);
            o.Add("tradable", c.Tradable);
            o.Add("isToken", c.IsToken());
            o.Add("level", (long)c.Level);
            return o;
        }

        /// An idol in the shape a game reads one in: whose it is, where it stands, and what
        /// is left of it out of what it could take.
        internal static Dictionary<string, object> IdolJson(Idol i) {
            // Unlike TileJson and CardJson, this method does not test for null, so a null idol
            // throws.
            Dictionary<string, object> o = new Dictionary<string, object>();
            o.Add("color", ColorName(i.Color));
            o.Add("position", (long)i.Position);
            o.Add("hp", (long)i.Hp);
            o.Add("maxHp", (long)i.MaxHp);
            return o;
        }

        /// Whose it is, in the words a game reads a player's by. There are two of them,
        /// so whatever is not one of them is the other, not an error.
        internal static string ColorName(PlayerColor c) {
            return c == PlayerColor.WHITE ? "white" : "black";
        }
    }

    public sealed class CardPlayed : Effect {
        public readonly PlayerColor Color;
        public readonly Card Card;

        public CardPlayed(Card card, PlayerColor color) {
            Card = card;
            Color = color;
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["color"] = ColorName(Color);
            o["card"] = CardJson(Card);
        }
    }

    public sealed class CardSacrificed : Effect {
        public readonly PlayerColor Color;
        public readonly SacrificeType Resource;

        public CardSacrificed(PlayerColor color, SacrificeType resource) {
            Color = color;
            Resource = resource;
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["color"] = ColorName(Color);
            o["resource"] = ResourceTypes.JavaName(Resource);
        }
    }

    /// A card took its tiles: what the choice was made over, which tiles were taken,
    /// and the area the taking covered.
    public sealed class SelectedTiles : Effect {
        public readonly Card Card;
        public readonly PlayerColor Color;
        public readonly List<Tile> Tiles;
        public readonly TargetArea Area;

        public SelectedTiles(Card card, PlayerColor color, IEnumerable<Tile> tiles, TargetArea area) {
            Card = card;
            Color = color;
            Tiles = new List<Tile>(tiles);
            Area = area;
        }

        protected override void Fields(Dictionary<string, object> o) {
            o["card"] = CardJson(Card);
            o["tiles"] = TilesJson(Tiles);
            o["area"] = Area.ToString();
            o["color"] = ColorName(Color);
        }
    }

    /// What a card is about to reach: every tile the effect will _try_ to affect (maybe
    /// none of them is actually affected afterwards), the card, and the area.
    public sealed class TargetTiles : Effect {
        public readonly Card Card;
        public readonly List<Tile> Targets;
        public readonly TargetArea Area;
        public readonly AnimationType AnimationType;

        public TargetTiles(Card card, IEnumerable<Tile> targets, TargetArea area,
                           AnimationType animationType) {
            Card = card;
            Targets = new List<Tile>(targets);
            Area = area;
            AnimationType = animationType;
        }

        protected override void Fields(Dictionary<string, object> o) {
            o["card"] = CardJson(Card);
            o["targets"] = TilesJson(Targets);
            o["area"] = Area.ToString();
            o["animationType"] = AnimationType.ToString();
        }
    }

    /// A unit put into play, with the tile it stands on and its card.
    public sealed class SummonUnit : Effect {
        public readonly Unit Unit;
        private readonly Tile target;
        public readonly Card Card;

        public SummonUnit(Unit unit) {
            Unit = unit;
            // The tile is recorded when the effect is created. A unit that moves later is still
            // reported on the tile where it was summoned.
            target = unit.Tile();
            Card = unit.Card;
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["target"] = TileJson(target);
            o["card"] = CardJson(Card);
        }
    }

    public sealed class UnsummonUnit : Effect {
        public readonly Tile Target;

        public UnsummonUnit(Tile target) {
            Target = target;
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["target"] = TileJson(Target);
        }
    }

    public sealed class MoveUnit : Effect {
        public readonly Tile From;
        public readonly Tile To;
        public readonly Unit Unit;

        public MoveUnit(Tile from, Tile to) {
            From = from;
            To = to;
            // The unit is read from To when the effect is created, so it must already be standing
            // on the destination. It is not sent.
            Unit = to.Unit;
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["from"] = TileJson(From);
            o["to"] = TileJson(To);
        }
    }

    public sealed class TeleportUnits : Effect {
        private readonly List<KeyValuePair<Tile, Tile>> units =
            new List<KeyValuePair<Tile, Tile>>();

        public TeleportUnits() { }

        public TeleportUnits(Tile from, Tile to) {
            Add(from, to);
        }

        public static TeleportUnits Create() {
            return new TeleportUnits();
        }

        public TeleportUnits Add(Tile from, Tile to) {
            units.Add(new KeyValuePair<Tile, Tile>(from, to));
            return this;
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["units"] = new List<object>(units.Select(u => {
                Dictionary<string, object> pair = new Dictionary<string, object>();
                pair.Add("from", TileJson(u.Key));
                pair.Add("to", TileJson(u.Value));
                return (object)pair;
            }));
        }
    }

    /// A unit on a tile activating an ability, optionally named.
    public sealed class UnitActivateAbility : Effect {
        public readonly Tile Unit;
        public readonly String AbilityName;

        public UnitActivateAbility(Tile unit, string name = null) {
            Unit = unit;
            AbilityName = name;
        }

        public Tile GetTile() {
            return Unit;
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["unit"] = TileJson(Unit);
            o["name"] = AbilityName;
        }
    }

    /// The animation a unit on a tile should play: an action or a hit.
    public sealed class UnitPlayAnimation : Effect {
        public enum Animation { ACTION, HIT }

        private readonly Tile tile;
        private readonly Animation animation;

        private UnitPlayAnimation(Tile tile, Animation animation) {
            this.tile = tile;
            this.animation = animation;
        }

        public static UnitPlayAnimation Action(Tile tile) {
            // An action plays the same ACTION animation as an ability does.
            return Ability(tile);
        }

        public static UnitPlayAnimation Ability(Tile tile) {
            return new UnitPlayAnimation(tile, Animation.ACTION);
        }

        public static UnitPlayAnimation Hit(Tile tile) {
            return new UnitPlayAnimation(tile, Animation.HIT);
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["tile"] = TileJson(tile);
            o["animation"] = animation.ToString();
        }
    }

    public sealed class UnitAcModified : Effect {
        public readonly Unit Unit;
        public readonly int From;
        public readonly int To;

        public UnitAcModified(Unit unit, int from, int to) {
            Unit = unit;
            From = from;
            To = to;
        }

        public int Diff() {
            return To - From;
        }

        /// <summary>
        /// This effect is internal, so it is never sent and has no fields.
        /// </summary>
        public override bool IsInternal {
            get { return true; }
        }

        protected override void Fields(Dictionary<string, object> o) { }
    }

    /// Top-most effect of a card dealing damage to one or more tiles. That might affect
    /// units or the idol.
    public sealed class UnitAttackTile : Effect {
        public readonly Tile Source;
        public readonly Tile Target;

        public UnitAttackTile(Tile source, Tile target) {
            Source = source;
            Target = target;
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["source"] = TileJson(Source);
            o["target"] = TileJson(Target);
        }
    }

    /// Top-most effect of a unit dealing damage to the idol.
    public sealed class UnitAttackIdol : Effect {
        public readonly Tile Attacker;
        public readonly int IdolPosition;

        public UnitAttackIdol(Tile attacker, Idol idol) {
            Attacker = attacker;
            IdolPosition = idol.Position;
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["attacker"] = TileJson(Attacker);
            o["idol"] = (long)IdolPosition;
        }
    }

    public sealed class UnitAttackDone : Effect {
        public readonly Tile Source;

        public UnitAttackDone(Tile source) {
            Source = source;
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["source"] = TileJson(Source);
        }
    }

    /// A card that attacks from its tile across a line of tiles: the source tile and every
    /// tile of the attack line.
    public sealed class SiegeAttackTiles : Effect {
        public readonly Tile Source;
        public readonly List<Tile> Targets;

        public SiegeAttackTiles(Tile source, IEnumerable<Tile> targets) {
            Source = source;
            Targets = new List<Tile>(targets);
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["source"] = TileJson(Source);
            o["targets"] = TilesJson(Targets);
        }
    }

    /// A unit receiving damage.
    public sealed class DamageUnit : Effect {
        public readonly Tile TargetTile;
        /// The unit that attacks.
        public readonly Unit AttackerUnit;
        /// The unit on the target tile, or null if there is none.
        public readonly Unit TargetUnit;
        public int Amount;
        public readonly int Hp;
        /// Whether the target unit dies after the damage is applied.
        public readonly bool Kill;
        /// Type of sources of the damage.
        public readonly AttackType AttackType;
        /// Type of the damage being dealt.
        public readonly DamageType DamageType;
        public readonly Card SourceCard;
        /// The amount CapAmount caps the damage to.
        public readonly int CappedDamage;
        public readonly int ApMod;
        /// Damage before any absorption.
        public readonly int DamageAmountBeforeAbsorption;

        public DamageUnit(Unit attacker,
                          Tile targetTile,
                          AttackType at,
                          DamageType dt,
                          int amount,
                          int hp,
                          bool kill,
                          Card sourceCard,
                          int cappedDamage,
                          int apMod,
                          int damageAmountBeforeAbsorption = 0) {
            AttackerUnit = attacker;
            TargetTile = targetTile;
            // The target unit is read from the tile when the effect is created. The amount is the
            // one field left writable, so CapAmount can lower it later.
            TargetUnit = targetTile.Unit;
            AttackType = at;
            DamageType = dt;
            Amount = amount;
            Hp = hp;
            Kill = kill;
            SourceCard = sourceCard;
            CappedDamage = cappedDamage;
            ApMod = apMod;
            DamageAmountBeforeAbsorption = damageAmountBeforeAbsorption;
        }

        public void CapAmount() {
            Amount = CappedDamage;
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["targetTile"] = TileJson(TargetTile);
            // The amount is the value at the time of sending, so it is the capped value if
            // CapAmount has already run.
            o["amount"] = (long)Amount;
            o["hp"] = (long)Hp;
            o["kill"] = Kill;
            o["attackType"] = AttackType.ToString();
            o["damageType"] = DamageTypeJson(DamageType);
            o["sourceCard"] = CardJson(SourceCard);
        }
    }

    public sealed class TerminateUnit : Effect {
        public readonly Tile TargetTile;
        /// The unit that attacks.
        public readonly Unit AttackerUnit;
        /// The unit on the target tile.
        public readonly Unit TargetUnit;
        public int Amount;
        public readonly int Hp;
        /// Type of sources of the damage.
        public readonly AttackType AttackType;
        /// Type of the damage being dealt.
        public readonly DamageType DamageType;
        public readonly Card SourceCard;
        /// The amount CapAmount caps the damage to.
        public readonly int CappedDamage;
        public readonly int ApMod;
        /// Damage before any absorption.
        public readonly int DamageAmountBeforeAbsorption;

        private readonly bool wasInCombat;

        public TerminateUnit(Unit attacker,
                             Tile targetTile,
                             AttackType at,
                             DamageType dt,
                             int amount,
                             int hp,
                             Card sourceCard,
                             int cappedDamage,
                             int apMod,
                             int damageAmountBeforeAbsorption = 0) {
            AttackerUnit = attacker;
            TargetTile = targetTile;
            TargetUnit = targetTile.Unit;
            AttackType = at;
            DamageType = dt;
            Amount = amount;
            Hp = hp;
            SourceCard = sourceCard;
            CappedDamage = cappedDamage;
            ApMod = apMod;
            DamageAmountBeforeAbsorption = damageAmountBeforeAbsorption;
            // This is computed at construction, so it reflects the phase in which the unit was
            // terminated. TargetUnit must not be null here, or this line throws.
            wasInCombat = Phases.IsCombat(TargetUnit.Game.CurrentPhase);
        }

        public bool DestroyedInCombat() {
            return wasInCombat;
        }

        public void CapAmount() {
            Amount = CappedDamage;
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["targetTile"] = TileJson(TargetTile);
            o["amount"] = (long)Amount;
            o["hp"] = (long)Hp;
            o["attackType"] = AttackType.ToString();
            o["damageType"] = DamageTypeJson(DamageType);
            o["sourceCard"] = CardJson(SourceCard);
        }
    }

    /// A unit removed from the battlefield: either destroyed or removed.
    public sealed class RemoveUnit : Effect {
        public readonly Tile Tile;
        public readonly Unit Unit;
        public readonly RemovalType RemovalType;

        private RemoveUnit(Tile tile, Unit unit, RemovalType type) {
            Tile = tile;
            Unit = unit;
            RemovalType = type;
        }

        public static RemoveUnit Destroy(Tile tile, Unit unit) {
            return new RemoveUnit(tile, unit, CallersBane.Gameplay.RemovalType.DESTROY);
        }

        public static RemoveUnit Remove(Tile tile, Unit unit) {
            return new RemoveUnit(tile, unit, CallersBane.Gameplay.RemovalType.REMOVE);
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["tile"] = TileJson(Tile);
            o["removalType"] = RemovalType.ToString();
        }
    }

    public sealed class HealUnit : Effect {
        public readonly Tile Source;
        public readonly Tile Target;
        public readonly int Amount;
        public readonly int Hp;
        public readonly Card SourceCard;
        private readonly bool healed;

        public HealUnit(Tile source,
                        Tile target,
                        int amount,
                        int hp,
                        Card sourceCard,
                        bool healed) {
            Source = source;
            Target = target;
            Amount = amount;
            Hp = hp;
            SourceCard = sourceCard;
            this.healed = healed;
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["source"] = TileJson(Source);
            o["target"] = TileJson(Target);
            o["amount"] = (long)Amount;
            o["hp"] = (long)Hp;
            o["sourceCard"] = CardJson(SourceCard);
            o["healed"] = healed;
        }
    }

    // An idol receiving damage.
    public sealed class DamageIdol : Effect {
        public readonly Tile Attacker;
        public readonly Unit AttackerUnit;
        public readonly AttackType AttackType;
        public readonly DamageType DamageType;
        public readonly Card SourceCard;
        public readonly int CappedDamage;
        public readonly Idol Idol;
        /// The amount of damage.
        public readonly int Amount;
        public readonly bool Kill;

        public DamageIdol(Tile attacker,
                          Idol idol,
                          AttackType at,
                          DamageType dt,
                          int amount,
                          bool kill,
                          Card sourceCard,
                          int capped) {
            Attacker = attacker;
            // The attacker tile may be null, for damage that comes from no unit. AttackerUnit is
            // then null as well.
            AttackerUnit = attacker?.Unit;
            AttackType = at;
            DamageType = dt;
            // A snapshot keeps the idol's hp as it was when the effect was made, so later damage
            // does not change what is sent.
            Idol = idol.Snapshot();
            Amount = amount;
            Kill = kill;
            SourceCard = sourceCard;
            CappedDamage = capped;
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["attackType"] = AttackType.ToString();
            o["idol"] = IdolJson(Idol);
            o["amount"] = (long)Amount;
        }
    }

    public sealed class HealIdol : Effect {
        public readonly Tile Source;
        public readonly Idol Idol;
        public readonly int Amount;

        // The idol is kept as a snapshot.
        public HealIdol(Tile source, Idol idol, int amount) {
            Source = source;
            Idol = idol.Snapshot();
            Amount = amount;
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["source"] = TileJson(Source);
            o["idol"] = IdolJson(Idol);
            o["amount"] = (long)Amount;
        }
    }

    public sealed class EnchantUnit : Effect {
        public readonly Tile Target;
        public readonly List<String> EnchantTags;

        public EnchantUnit(Tile target, EnchantmentRule rule) {
            Target = target;
            EnchantTags = rule.Tags();
        }

        protected override void Fields(System.Collections.Generic.Dictionary<string, object> o) {
            o["target"] = TileJson(Target);
            o["enchantTags"] = new List<object>(EnchantTags.Cast<object>());
        }
    }
}
