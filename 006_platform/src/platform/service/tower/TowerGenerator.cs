/*
 * Builds a seeded tower challenge for two sides, P1 and P2, and turns it into a script string of
 * functions. The constructor creates a theme and a ThemeGenerator for each side, and both share
 * one JavaRandom made from the seed. It records fixed opening functions, lets each generator add
 * its begin functions, and then builds a setup-only game from that code for the generators' main
 * step. CreateGame rebuilds a battle from the current code every time it is called. IsValid,
 * GetDescription and callers elsewhere rely on this to check or play the result after the
 * generators change.
 */
using CallersBane.Gameplay;
using java.lang;
using org.apache.commons.lang3;
using platform.model.entity;
using platform.model.entity.deck;
using platform.model.entity.vars;
using platform.util;
using platform.util.function;
using Console = System.Console;
using DeckEntity = platform.model.entity.deck.DeckEntity;
using Function = platform.util.function.Function;

namespace platform.service.tower
{
    public class TowerGenerator
    {
        private static readonly GameSetupPipeDescriber gameSetupPipeDescriber = 
            new GameSetupPipeDescriber(Target.P1);

        private readonly int seed;
        /// <summary>
        /// Fixed opening functions: the AI difficulty and its display name, the starting side, the
        /// gold reward and the seed. They always come first in GetCode.
        /// </summary>
        private readonly System.Collections.Generic.List<Function> begin =
            new System.Collections.Generic.List<Function>();
        private readonly Theme theme1;
        private readonly Theme theme2;
        private readonly ThemeGenerator generator1;
        private readonly ThemeGenerator generator2;
        private readonly JavaRandom random;

        public TowerGenerator(int seed, AiDifficulty difficulty)
        {
            this.seed = seed;
            // Both themes and both generators draw from this single seeded sequence, in the order
            // they are constructed here.
            random = new JavaRandom(seed);

            theme1 = new Theme(Target.P1, random);
            theme2 = new Theme(Target.P2, random);

            // The two strengths add up to 1. For MEDIUM, P1 gets 0.8 and P2 gets 0.2.
            double strengthP1 = GetStrengthP1(difficulty);

            generator1 = new ThemeGenerator(theme1, random, strengthP1);
            generator2 = new ThemeGenerator(theme2, random, 1 - strengthP1);

            string lowercase = JavaEnums.ToString(difficulty);
            begin.Add(new Function("ai", lowercase, "Daily " + StringUtils.Capitalize(lowercase.ToLowerInvariant())));
            begin.Add(new Function("starts", Target.P1.ToString()));
            begin.Add(new Function("gold", GetGold(difficulty).ToString()));
            begin.Add(new Function("dailySeed", seed.ToString()));

            // Begin runs before CreateGame, so the game handed to Main is built from the opening
            // and begin functions produced so far.
            generator1.Begin();
            generator2.Begin();

            battle.Game game = CreateGame(false);
            generator1.Main(game);
            generator2.Main(game);
        }

        public string Describe()
        {
            return "Seed: " + seed + "\n" + theme1.Describe() + "\n" + theme2.Describe();
        }

        public Theme GetTheme2()
        {
            return theme2;
        }

        public ThemeGenerator GetGenerator1()
        {
            return generator1;
        }

        public ThemeGenerator GetGenerator2()
        {
            return generator2;
        }

        public string GetCode()
        {
            // The order is: opening functions, both generators' begin lists, both main lists, then
            // a closing towerEnd.
            var fs = new System.Collections.Generic.List<Function>();
            fs.AddRange(begin);
            fs.AddRange(generator1.GetBegin());
            fs.AddRange(generator2.GetBegin());
            fs.AddRange(generator1.GetMain());
            fs.AddRange(generator2.GetMain());
            fs.Add(new Function("towerEnd"));

            string code = "";
            foreach (var function in fs)
            {
                // Functions named "nop" add nothing to the script.
                if (!function.name.Equals("nop"))
                {
                    code += function.ToCode();
                }
            }

            return code;
        }

        public battle.Game CreateGame(bool start)
        {
            // Closes the current entity manager before the profile and deck lookups below.
            Dao.SafeCloseEntityManager();

            string code = GetCode();

            AiDifficulty difficultyP1 = AiDifficulty.HARD;
            Profile robotProfile = ProfileUtil.FindRobotHard();
            Profile robotProfileTower = ProfileUtil.FindRobotTower();
            // With start false, both sides get AiModules(false) and the game is only set up. With
            // start true, both get default HARD AI modules so a full game can be played.
            AiModules aiModulesP1 = start ?
                new DefaultAiFactory().Create(difficultyP1) : new AiModules(false);
            AiModules aiModulesP2 = start ?
                new DefaultAiFactory().Create(difficultyP1) : new AiModules(false);

            var player1 = new TowerGeneratorRobot(robotProfile, difficultyP1, aiModulesP1);
            var player2 = new TowerGeneratorRobot(robotProfileTower, difficultyP1, aiModulesP2);

            DeckEntity deck1 = DeckEntity.FindFor(robotProfile, theme2.GetDeckName(robotProfile));
            DeckEntity deck2 = DeckEntity.FindFor(robotProfile, theme2.GetDeckName(robotProfile));

            // Player 1 gets the deck directly, while player 2 gets the cards as borrowed cards
            // under its own id. The seed and the generated code drive the debug game's setup.
            return battle.GameFactory.CreateDebugGame(player1, player2,
                NewDeck(deck1), CreateBorrowedDeck(deck2, player2), seed, code);
        }

        private double GetStrengthP1(AiDifficulty difficulty)
        {
            if (difficulty == AiDifficulty.MEDIUM) return 0.8;
            if (difficulty == AiDifficulty.HARD) return 0.5;
            return 0.2;
        }

        /// <summary>
        /// Difficulties map one step down to reward names: MEDIUM pays the easy reward, HARD the
        /// medium one, anything else the hard one.
        /// </summary>
        public int? GetGold(AiDifficulty difficulty)
        {
            // This value becomes the "gold" entry among the opening functions.
            if (difficulty == AiDifficulty.MEDIUM) return Vars.RewardDailyEasy();
            if (difficulty == AiDifficulty.HARD) return Vars.RewardDailyMedium();
            return Vars.RewardDailyHard();
        }

        public string GetDescription()
        {
            // Builds a new setup-only game on every call and describes its core from P1's side.
            return gameSetupPipeDescriber.Describe(CreateGame(false).Core);
        }

        public bool IsValid()
        {
            try
            {
                // Valid means the built game holds exactly as many units as both generators expect
                // together. Any exception while building, including the stuck-turn abort of a
                // generator robot, counts as invalid.
                return CreateGame(false).AllUnits().Count == generator1.ExpectedUnits() + generator2.ExpectedUnits();
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public static void Main(string[] args)
        {
            // Manual run with a random seed from 0 up to, but not including, 500000: prints the
            // themes, the code, the game description and the validity check.
            var tower = new TowerGenerator(JavaMath.D2I(JavaRandoms.MathRandom() * 500000), AiDifficulty.HARD);

            Console.Out.WriteLine(tower.Describe() + "\n");
            Console.Out.WriteLine(tower.GetCode());
            Console.Out.WriteLine(tower.GetDescription());
            Console.Out.WriteLine("Valid: " + (tower.IsValid() ? "true" : "false"));
        }
        private static Deck NewDeck(DeckEntity de)
        {
            return new Deck(battle.setup.GameplayCards.ToGameplay(de.GetCards()), de.Id().Value);
        }

        private static Deck CreateBorrowedDeck(DeckEntity deckEntity, Profile newOwner)
        {
            // The borrowed cards are assigned to the new owner's profile id, while the deck keeps
            // the source entity's id.
            return new Deck(BorrowedCard.ToBorrowedCards(battle.setup.GameplayCards.ToGameplay(deckEntity.GetCards()),
                newOwner.Id().Value), deckEntity.Id().Value);
        }
    }
}
