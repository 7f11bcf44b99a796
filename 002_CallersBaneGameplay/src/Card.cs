using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// A card — a unit, spell or enchantment. Instances are identified by an <see cref="Id"/> and
    /// point to their <see cref="Type"/> (the card "template").
    /// </summary>
    public class Card
    {
        public readonly long Id;
        public readonly int Owner;
        public readonly CardType Type;
        public byte Level;
        public bool Tradable = true;

        public Card(long id, int owner, CardType type) { Id = id; Owner = owner; Type = type; }

        public virtual bool IsToken() => false;

        /// <summary>The id as sent over the wire.</summary>
        public virtual long WireId => Id;

        public bool IsUnit() => Type.IsUnit;
        public bool IsCreature() => Type.IsCreature;
        public bool IsStructure() => Type.IsStructure;
        public bool IsSpell() => Type.IsSpell;
        public bool IsEnchantment() => Type.IsEnchantment;

        /// <summary>
        /// Type identity is by reference, which relies on each card type existing once in the
        /// database.
        /// </summary>
        public bool IsSameType(Card other) => ReferenceEquals(Type, other.Type);
        public bool IsSameType(CardType other) => ReferenceEquals(Type, other);
        public bool IsSubType(SubType t) => Type.IsSubType(t);
        /// <summary>
        /// Returns a copy so callers can change it without touching the shared card type.
        /// </summary>
        public SortedSet<SubType> SubTypes() => new SortedSet<SubType>(Type.SubTypeSet);
        public List<RuleSpec> GetRules() => Type.Rules;
        public Resources Cost() => Type.Cost();
        public ResourceType? Color() => Type.Color();
        public CardType GetType_() => Type;

        public override string ToString() => Type.Name + "#" + Id;

        public static bool JavaEquals(Card a, Card b)
        {
            if (ReferenceEquals(a, b)) return true;
            // Cards equal by wire id only when of the same runtime class, so a token never equals
            // a regular card.
            if (a == null || b == null || a.GetType() != b.GetType()) return false;
            return a.WireId == b.WireId;
        }
    }

    /// <summary>A temporary card on the battlefield, not acquired by a real player.</summary>
    public sealed class TokenCard : Card
    {
        /// <summary>
        /// All tokens share id -1, so JavaEquals treats any two tokens as equal.
        /// </summary>
        public TokenCard(CardType type, int owner) : base(-1L, owner, type) { }
        public override bool IsToken() => true;
    }
}
