/*
 * Scoring terms for a simulated game state, each mapping an AiGameState to a number seen from
 * gs.Player. ScoreEvaluator adds the terms for the scored side and subtracts those for the
 * opponent, so a higher value raises gs.Player's standing either way. All but UnitPositionFitness
 * take a weight in the constructor; IdolFitness, UnitFitness and WinFitness also use gs.Trust, so
 * their effect changes for states further into the simulated future.
 */
namespace CallersBane.Gameplay
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    public abstract class Fitness
    {
        public abstract double Evaluate(AiGameState gs);
    }

    public class HandFitness : Fitness
    {
        private readonly double modifier;

        public HandFitness(double modifier)
        {
            this.modifier = modifier;
        }

        public override double Evaluate(AiGameState gs)
        {
            double score = gs.Player.Hand.Size();
            return modifier * score;
        }
    }

    public class IdolFitness : Fitness
    {
        private readonly double hpModifier;

        public IdolFitness(double hpModifier)
        {
            this.hpModifier = hpModifier;
        }

        public override double Evaluate(AiGameState gs)
        {
            double score = 0;
            int destroyed = 0;
            // Each idol's HP counts, weighted by hpModifier, whether it is destroyed or not.
            foreach (Idol idol in gs.Player.Board.Idols)
            {
                double hp = idol.Hp;
                score += hpModifier * (hp);
                if (idol.IsDestroyed())
                {
                    destroyed++;
                }
            }

            // to get AI a bit more reluctant to loose idols
            if (destroyed == 1)
            {
                // The penalty steps by count: at trust 1, one lost idol costs 10, two cost 2000
                // and three cost 3000; at trust 0 the same counts cost 1, 200 and 300.
                score -= 1 + 9 * gs.Trust;
            } else if (destroyed == 2)
            {
                score -= 2 * (100 + 900 * gs.Trust);
            } else 
            if (destroyed >= 3)
            {
                score -= destroyed * (100 + 900 * gs.Trust);
            }
            return score;

        }
    }

    public class LibraryFitness : Fitness
    {
        private readonly double modifier;

        public LibraryFitness(double modifier)
        {
            this.modifier = modifier;
        }

        public override double Evaluate(AiGameState gs)
        {
            double lib = gs.Player.Library.Size();
            double deckSize = gs.Player.Deck.GetCards().Count;
            // Share of the deck no longer in the library: a 50-card deck with 40 cards left gives
            // 0.2.
            double score = 1 - lib / deckSize;
            return modifier * score;
        }
    }

    public class MoveFitness : Fitness
    {
        private readonly double modifier;

        public MoveFitness(double modifier)
        {
            this.modifier = modifier;
        }

        public override double Evaluate(AiGameState gs)
        {
            double score = 0;
            foreach (Unit u in gs.Units)
            {
                // Negative usage counts are clamped to 0.
                score += Math.Max(0, u.MoveAbility().GetMaxUsages());
            }

            return modifier * score;
        }
    }

    public class ResourceFitness : Fitness
    {
        private readonly double modifier;

        public ResourceFitness(double modifier)
        {
            this.modifier = modifier;
        }

        public override double Evaluate(AiGameState gs)
        {
            double total = gs.Player.Output.Total();
            return modifier * total;
        }
    }

    public class UnitFitness : Fitness
    {
        private readonly double modifier;

        public UnitFitness(double modifier)
        {
            this.modifier = modifier;
        }

        public override double Evaluate(AiGameState gs)
        {
            double total = 0;
            foreach (Unit c in gs.Units)
            {
                // Units for which Underfoot.Is holds add nothing.
                if (Underfoot.Is(c))
                {
                    continue;
                }

                // Units without an attack rule are scored as if their AP were 0.
                if (c.HasAttackRule())
                {
                    total += GetUnitScore(c.Ap(), c.Ac(), c.Hp(), c.Card.IsCreature());
                }
                else
                {
                    total += GetUnitScore(0, c.Ac(), c.Hp(), c.Card.IsCreature());
                }
            }

            // Trust scales the sum, so at trust 0 units add nothing; the modifier is applied per
            // unit in GetUnitScore.
            return gs.Trust * total;
        }

        public double GetUnitScore(double unitAp, double unitAc, double unitHp, bool isCreature)
        {
            double b = isCreature ? 1 : 0.5;
            double ap = Math.Max(0, unitAp) + 1; // make 0 ap draw score
            double ac = Math.Max(0, unitAc) + 1; // make 0 ac draw score
            double hp = Math.Max(0, unitHp);
            // Example with modifier 1: a creature with AP 3, AC 1, HP 4 scores 1 * (4 / 2 + 4) =
            // 6; the same stats on a non-creature score 3.
            return modifier * b * (ap / ac + hp);
        }
    }

    public class UnitPositionFitness : Fitness
    {
        /// <summary>
        /// Unweighted: there is no modifier, and the sum of per-unit position scores is returned as
        /// is.
        /// </summary>
        public override double Evaluate(AiGameState gs)
        {
            double score = 0;
            foreach (Unit unit in gs.Units)
            {
                if (Underfoot.Is(unit))
                {
                    continue;
                }

                score += GetUnitPositionScore(unit, gs.Player.Board.Idols, gs.OtherPlayer.Board.Idols);
            }

            return score;
        }

        private double GetUnitPositionScore(Unit unit, IReadOnlyList<Idol> idols, IReadOnlyList<Idol> otherIdols)
        {
            return SameRow(unit) + GetUnitRowScore(unit, idols, otherIdols) + GetUnitColScore(unit);
        }

        /**
         * Reward specific positions inside a lane
         */
        private double GetUnitColScore(Unit unit)
        {
            // Example: two occupied tiles above or below give 1 - 2/4 = 0.5, plus up to 0.1 from
            // GetUnitHealthCol.
            return 1.0 - GetBlocking(unit.Tile()) / 4.0 // blocking
                    + 0.1 * GetUnitHealthCol(unit);
        }

        /**
		 * Reward positions next to another friendly unit on specific tiles
		 */
        private double SameRow(Unit unit)
        {
            var units = unit.Tile().Row().UnitFilter();
            // Twice the count of units UnitFilter returns for this unit's row.
            return units.Count() * 2;
        }

        /**
         *  low health units on one side of the lane, medium health mid of lane, high health on the other side
         */
        private double GetUnitHealthCol(Unit unit)
        {
            double hp = unit.Hp();
            int col = unit.Tile().Position.Column;
            // For columns 0, 1 and 2 this is 0, 0.5 and 1.
            double rightSide = col / 2.0;
            if (hp <= 2)
            {
                return rightSide;
            }

            if (hp <= 4)
            {
                // HP 3 or 4 scores 1 only in column 1 and 1/3 elsewhere; HP 2 or less favours
                // higher columns and HP 5 or more favours lower ones.
                if (col == 1)
                {
                    return 1.0;
                }

                return 1.0 / 3.0;
            }

            return 1.0 - rightSide;
        }

        /**
         * Counts occupied tiles above and below
         */
        private double GetBlocking(Tile tile)
        {
            double just = 0;
            foreach (Tile up in tile.Above())
            {
                if (up.IsOccupied)
                {
                    just++;
                }
            }

            foreach (Tile down in tile.Below())
            {
                if (down.IsOccupied)
                {
                    just++;
                }
            }

            return just;
        }

        /**
		 * Reward middle of lane
		 */
        private double GetUnitRowScore(Unit unit, IReadOnlyList<Idol> idols, IReadOnlyList<Idol> otherIdols)
        {
            // Rows 0 to 4 each sum GetRowScore for their own row and neighbours, with a bonus of
            // 0.05 for row 2 and 0.025 for rows 1 and 3. Example: row 2 with every idol intact
            // gives 0.05 + 2 + 2 + 2 = 6.05, row 0 gives 2 + 2 = 4, and any other row gives 0.
            int row = unit.Tile().Position.Row;
            if (row == 0)
            {
                return GetRowScore(0, idols, otherIdols) + GetRowScore(1, idols, otherIdols);
            }

            if (row == 1)
            {
                return 0.025 + GetRowScore(1, idols, otherIdols) + GetRowScore(0, idols, otherIdols) +
                       GetRowScore(2, idols, otherIdols);
            }

            if (row == 2)
            {
                return 0.05 + GetRowScore(2, idols, otherIdols) + GetRowScore(1, idols, otherIdols) +
                       GetRowScore(3, idols, otherIdols);
            }

            if (row == 3)
            {
                return 0.025 + GetRowScore(3, idols, otherIdols) + GetRowScore(2, idols, otherIdols) +
                       GetRowScore(4, idols, otherIdols);
            }

            if (row == 4)
            {
                return GetRowScore(4, idols, otherIdols) + GetRowScore(3, idols, otherIdols);
            }

            return 0;
        }

        // [0, 1, 2] per row
        private double GetRowScore(int row, IReadOnlyList<Idol> idols, IReadOnlyList<Idol> otherIdols)
        {
            // Both idol lists must have an entry at index row.
            return (!idols[row].IsDestroyed() ? 1 : 0) + (!otherIdols[row].IsDestroyed() ? 1 : 0);
        }
    }

    public class UnitRuleFitness : Fitness
    {
        private readonly double modifier;

        public UnitRuleFitness(double modifier)
        {
            this.modifier = modifier;
        }

        public override double Evaluate(AiGameState gs)
        {
            double score = 0;
            foreach (Unit unit in gs.Units)
            {
                foreach (EventRule rule in unit.EventRules())
                {
                    // Only rules implementing IAiValuedUnitRule add a value; others are ignored.
                    if (rule is IAiValuedUnitRule valued)
                    {
                        score += valued.AiValue();
                    }
                }

                foreach (EnchantmentRule rule in unit.EnchantmentRules())
                {
                    if (rule is IAiValuedUnitRule valued)
                    {
                        score += valued.AiValue();
                    }
                }
            }

            return modifier * score;
        }
    }

    public class WinFitness : Fitness
    {
        private readonly double modifier;

        public WinFitness(double modifier)
        {
            this.modifier = modifier;
        }

        public override double Evaluate(AiGameState gs)
        {
            // Nonzero only when the game is over and the winner is this exact Player object: the
            // full modifier at trust 1, 0.1 times it at trust 0.
            return gs.Game.IsGameOver && gs.Game.Winner == gs.Player ? modifier * (0.1 + 0.9 * gs.Trust) : 0;
        }
    }
}
