/*
 * Tracks the hit points of one idol on a board and reports damage and healing as lists of effects.
 * Damage clamps hp at zero and records how much hp was actually lost, and Kill deals damage equal
 * to the current hp. Once hp reaches zero, damage and healing both return empty lists, so a
 * destroyed idol stays destroyed.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public sealed class Idol
    {
        public const int StartHp = 10;

        public int Hp { get; internal set; } = StartHp;
        public int MaxHp { get; internal set; } = StartHp;
        public readonly PlayerColor Color;
        public readonly int Position;

        public Idol(PlayerColor color, int position)
        {
            this.Color = color;
            this.Position = position;
        }

        public bool IsDestroyed()
        {
            return Hp <= 0;
        }

        public void SetHp(int hp)
        {
            Hp = hp;
        }

        public void SetMaxHp(int hp)
        {
            MaxHp = hp;
        }

        /// <summary>
        /// Creates a separate Idol with the same color, position, hp and max hp.
        /// </summary>
        public Idol Snapshot()
        {
            return new Idol(Color, Position)
            {
                Hp = Hp,
                MaxHp = MaxHp
            };
        }

        public List<Effect> Damage(int amount, Card sourceCard)
        {
            return Damage(null, amount, sourceCard);
        }

        public List<Effect> Damage(Tile source, int amount, Card sourceCard)
        {
            return Damage(source, AttackType.UNDEFINED, DamageType.MAGICAL, amount, sourceCard);
        }

        /// <summary>
        /// A negative amount throws. Zero is accepted and produces a damage effect with no hp lost.
        /// </summary>
        public List<Effect> Damage(Tile source, AttackType attackType, DamageType damageType, int amount, Card sourceCard)
        {
            if (amount < 0)
                throw new InvalidOperationException("amount must be greater than 0");

            if (IsDestroyed())
                return new List<Effect>();

            var oldHp = Hp;
            // For example, with Hp 3 and amount 5, Hp becomes 0 and the effect carries amount 5,
            // hp lost 3, and destroyed true.
            Hp = Math.Max(0, Hp - amount);

            return new List<Effect>()
            {
                new DamageIdol(source, this, attackType, damageType, amount, IsDestroyed(), sourceCard, oldHp - Hp)
            };
        }

        public List<Effect> Heal(Tile healer, int amount)
        {
            if (amount < 0)
                throw new InvalidOperationException("amount must be greater than 0");

            if (Hp <= 0)
                return new List<Effect>();

            // Healing is capped at MaxHp. For example, Hp 8 with MaxHp 10 and a heal of 5 gives Hp
            // 10, while the effect still reports 5.
            Hp = Math.Min(MaxHp, Hp + amount);

            return new List<Effect>()
            {
                new HealIdol(healer, this, amount)
            };
        }

        /// <summary>
        /// On an already destroyed idol, this passes 0 and returns an empty list, because the
        /// destroyed check runs first.
        /// </summary>
        public List<Effect> Kill(Card sourceCard)
        {
            return Damage(Hp, sourceCard);
        }

        public List<Effect> Kill(Tile source, Card sourceCard)
        {
            return Damage(source, Hp, sourceCard);
        }
        
        public override string ToString()
        {
            return Position.ToString();
        }
    }
}
