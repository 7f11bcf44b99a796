/*
 * Turns a Theme into two ordered lists of setup Functions, "begin" and "main", that describe a
 * generated tower battle. The constructor rolls how many buffs, units, bosses and spells to start
 * with, plus idol HP and starting resources, scaled by strength. Begin fills the begin list with
 * deck borrowing, resources, idols and buffs. Main places the rolled units, bosses and spells, and
 * Strengthen adds one more unit or boss per call. Unit and boss creation go through
 * Theme.CreateUnit, which plays the card on the given game. Each placement therefore changes where
 * later units can go.
 */
using System.Collections.Generic;
using java.lang;
using org.apache.commons.lang3;
using CallersBane.Gameplay;
using platform.model.entity;
using platform.util;
using platform.util.function;
using Function = platform.util.function.Function;

namespace platform.service.tower
{
    public class ThemeGenerator
    {
        /// <summary>
        /// Placeholder returned when a step has nothing to do, such as default idols or a unit that
        /// could not be placed.
        /// </summary>
        private static readonly Function Nop = new Function("nop");
        private const int MaxBossApMod = 11;
        private const int MaxBossHpMod = 13;
        /// <summary>
        /// Cumulative probability thresholds read by RandomInt. For example, BuffDist gives 0 buffs
        /// at 60%, 1 at 35% and 2 at 5%.
        /// </summary>
        private static readonly double[] BuffDist = new double[] { 0.6, 0.95, 1.0 };
        /// <summary>
        /// The second threshold is 0.0, which no roll is below, so 1 is never returned here. Rolls
        /// below 0.8 give 0, rolls from 0.8 to 0.97 give 2, and the rest give 3.
        /// </summary>
        private static readonly double[] UnitsDist = new double[] { 0.8, 0.0, 0.97, 1.0 };
        private static readonly double[] BossDist = new double[] { 0.9, 0.97, 0.99, 1.0 };
        private static readonly double[] SpellDist = new double[] { 0.9, 0.95, 1.0 };
        private readonly Theme theme;
        private readonly JavaRandom random;
        private int startBuffs;
        private int startUnits;
        private int startBosses;
        private int startSpells;
        private readonly int startIdolHp;
        private readonly int startResources;
        private readonly List<Function> begin = new List<Function>();
        private readonly List<Function> main = new List<Function>();
        private readonly HashSet<CardType> usedBuffs = new HashSet<CardType>();
        private readonly HashSet<CardType> usedSpells = new HashSet<CardType>();

        public ThemeGenerator(Theme theme, JavaRandom random, double strength)
        {
            this.theme = theme;
            this.random = random;
            // Rerolls all four counts until at least one is nonzero, so a theme always produces
            // some content.
            while (startBuffs + startUnits + startBosses + startSpells == 0)
            {
                startBuffs = RandomInt(BuffDist);
                startUnits = RandomInt(UnitsDist);
                startBosses = RandomInt(BossDist);
                startSpells = RandomInt(SpellDist);
            }
            // Weaker themes are more likely to lower idol HP. At strength 0 there is a 30% chance
            // of 3 to 7 HP, and at strength 1 there is none. Otherwise the value is 10, which
            // Idols treats as no change.
            startIdolHp = ((random.NextDouble() < 0.3 * (1.0 - strength)) ? (3 + random.NextInt(5)) : 10);
            // Stronger themes are more likely to grant starting resources: at strength 1 there is
            // a 30% chance of 1 to 5, otherwise 0.
            startResources = ((random.NextDouble() < 0.3 * strength) ? (1 + random.NextInt(5)) : 0);
        }

        /// <summary>
        /// 80% of the time adds a regular unit. If the target then has exactly one unit on the live
        /// board, a second unit is added. Otherwise adds a boss. The matching start count is
        /// bumped, which raises ExpectedUnits.
        /// </summary>
        public void Strengthen(battle.Game game)
        {
            if (random.NextDouble() < 0.8)
            {
                main.Add(Unit(game));
                if (game.SetupPipe().GetPlayer(theme.GetTarget()).Units().Count == 1)
                {
                    main.Add(Unit(game));
                }
                startUnits++;
                return;
            }
            main.Add(Boss(game));
            startBosses++;
        }

        public void Begin()
        {
            Profile profile = ProfileUtil.FindRobotHard();
            // Only a P2 target borrows a deck, matched to the theme resource, from the hard robot
            // profile.
            if (theme.GetTarget() == Target.P2)
            {
                begin.Add(new Function("borrowDeck", new string[]
                {
                Target.P2.ToString(),
                profile.userUuid,
                theme.GetDeckName(ProfileUtil.FindRobotHard())!
                }));
            }
            begin.Add(Resources());
            begin.Add(Idols());
            for (int i = 0; i < startBuffs; i++)
            {
                BuffUnitCreated();
            }
        }

        /// <summary>
        /// Appends units, then bosses, then spells. Each unit or boss is placed on the live game
        /// before the next is chosen.
        /// </summary>
        public void Main(battle.Game game)
        {
            for (int i = 0; i < startUnits; i++)
            {
                main.Add(Unit(game));
            }
            for (int i = 0; i < startBosses; i++)
            {
                main.Add(Boss(game));
            }
            for (int i = 0; i < startSpells; i++)
            {
                main.Add(Spell(game));
            }
        }

        public int ExpectedUnits()
        {
            return startBosses + startUnits;
        }

        private Function Boss(battle.Game game)
        {
            Unit? unit = theme.CreateUnit(game, true);
            if (unit == null)
            {
                return Nop;
            }
            // Bosses without an attack rule get no extra attack. Otherwise 2 plus a roll in [0, 1)
            // times a random value from 0 to 10 is converted to int. For example, 0.5 * 6 gives 2
            // + 3.0, which is 5.
            var extraAp = unit.HasAttackRule() ? JavaMath.D2I(2.0 + random.NextDouble() * random.NextInt(MaxBossApMod)) : 0;
            // Extra health is 2 to 14, since NextInt(13) returns 0 to 12.
            var extraHp = 2 + random.NextInt(MaxBossHpMod);
            return new Function("boss", new string[]
            {
                theme.GetTarget().ToString(),
                Escape(unit.GetName()),
                unit.Tile().Position.Row.ToString(),
                unit.Tile().Position.Column.ToString(),
                extraAp.ToString(),
                extraHp.ToString(),
                "false"
            });
        }

        private Function Unit(battle.Game game)
        {
            Unit? unit = theme.CreateUnit(game, false);
            if (unit == null)
            {
                return Nop;
            }
            return new Function("unit", new string[]
            {
                theme.GetTarget().ToString(),
                Escape(unit.GetName()),
                unit.Tile().Position.Row.ToString(),
                unit.Tile().Position.Column.ToString()
            });
        }

        private Function Resources()
        {
            if (startResources == 0)
            {
                return Nop;
            }
            return new Function("resources", new string[]
            {
                theme.GetTarget().ToString(),
                startResources.ToString()
            });
        }

        private Function Idols()
        {
            if (startIdolHp == 10)
            {
                return Nop;
            }
            return new Function("idols", new string[]
            {
                theme.GetTarget().ToString(),
                startIdolHp.ToString()
            });
        }

        private void BuffUnitCreated()
        {
            CardType anyEnchantment = theme.GetAnyEnchantment();
            // Keeps drawing until an enchantment not used before in this generator is found, so no
            // buff repeats.
            while (!usedBuffs.Add(anyEnchantment))
            {
                anyEnchantment = theme.GetAnyEnchantment();
            }
            begin.Add(new Function("buffUnitCreated", new string[]
            {
                theme.GetTarget().ToString(),
                Escape(anyEnchantment.Name)
            }));
        }

        private Function Spell(battle.Game game)
        {
            CardType anySpell = theme.GetAnySpell(game);
            // As with buffs, redraws until a spell not yet used by this generator comes up.
            while (!usedSpells.Add(anySpell))
            {
                anySpell = theme.GetAnySpell(game);
            }
            return new Function("spell", new string[]
            {
                theme.GetTarget().ToString(),
                Escape(anySpell.Name),
                (1 + random.NextInt(4)).ToString()
            });
        }

        public List<Function> GetBegin()
        {
            return begin;
        }

        public List<Function> GetMain()
        {
            return main;
        }

        private string Escape(string s)
        {
            // Puts a backslash before each comma, so "a,b" becomes "a\,b".
            return StringUtils.Replace(s, ",", "\\,");
        }

        /// <summary>
        /// Returns the index of the first threshold that the roll is below. For SpellDist, a roll
        /// of 0.92 fails 0.9 and passes 0.95, giving 1. The array length is returned only if the
        /// roll reaches the last threshold.
        /// </summary>
        private int RandomInt(double[] probDist)
        {
            double roll = random.NextDouble();
            for (int i = 0; i < probDist.Length; i++)
            {
                if (roll < probDist[i])
                {
                    return i;
                }
            }
            return probDist.Length;
        }
    }
}
