/*
 * Builds games from deck specs over the shipped card catalog and plays them to the end, either
 * with two AI robots or with random text commands. Deck, TextGame and PlayRandomly are also used
 * by RuleTests and ClientJobTests.
 */
using System.Collections.Generic;
using CallersBane.Gameplay;
using Xunit;

namespace CallersBane.Tests.Gameplay
{
    /// A game between two decks of the shipped catalog, played to its end.
    public class GameJobTests
    {
        /// <summary>
        /// A spec is comma-separated "name xN" parts; each of the two decks totals 30 cards.
        /// </summary>
        internal const string GrowthDeck = "Kinfolk Brave x8, Beast Rat x8, Ragged Wolf x6, Brother of the Wolf x4, Gusty Izulr x4";
        internal const string OrderDeck = "Ducal Skirmisher x8, Crossbowman x8, Royal Skirmisher x6, Stormknight x4, Obelisk x2, Iron Whip x2";

        /// <summary>
        /// Card ids are idBase plus the running count, so idBase 1000 yields ids 1000 to 1029. Each
        /// name is resolved through ByName.
        /// </summary>
        internal static List<Card> Deck(CardDatabase cards, string spec, int owner, long idBase)
        {
            var deck = new List<Card>();
            foreach (string part in spec.Split(','))
            {
                // For example, "Beast Rat x8" splits into the name "Beast Rat" and the count 8.
                string[] nameCount = part.Trim().Split(" x");
                for (int i = 0; i < int.Parse(nameCount[1]); i++)
                    deck.Add(new Card(idBase + deck.Count, owner, cards.ByName(nameCount[0])));
            }
            return deck;
        }

        /// A game of the text protocol with both players ready; the listener hears every effect.
        internal static Game TextGame(long id, CardDatabase cards, string white = GrowthDeck, string black = OrderDeck,
            System.Action<IReadOnlyList<Effect>> listener = null)
        {
            // White is owner 1 with ids from 1000; black is owner 2 with ids from 2000.
            var game = new Game(cards, id, Deck(cards, white, 1, 1000), Deck(cards, black, 2, 2000));
            // The listener is attached before the ready commands, so it also hears the effects
            // those commands post.
            if (listener != null) game.EffectsPosted += listener;
            Assert.True(game.Apply("ready white", out _));
            Assert.True(game.Apply("ready black", out _));
            return game;
        }

        [Fact]
        public void RobotsPlayAGameToItsEnd()
        {
            CardDatabase cards = GameContent.Cards(false);
            Game game = GameFactory.CreateDebugGame(cards, 1, 2, Deck(cards, GrowthDeck, 1, 1000),
                Deck(cards, OrderDeck, 2, 2000), 7, "starts(P1)");
            var posted = new List<Effect>();
            game.EffectsPosted += posted.AddRange;

            // AttachRobots plays the whole game before returning, which is why the next line can
            // expect it over.
            game.AttachRobots(AiRobot.Create(1, AiDifficulty.EASY), AiRobot.Create(2, AiDifficulty.MEDIUM));

            Assert.True(game.IsGameOver);
            Assert.Equal(Game.IdolsToWin, game.Loser.Board.CountDestroyedIdols());
            foreach (Player side in game.Players())
                Assert.Contains(posted, e => e is SummonUnit s && s.Unit.Player() == side);
        }

        [Fact]
        public void TextCommandsPlayAGameToItsEnd()
        {
            CardDatabase cards = GameContent.Cards(false);
            // Overrides Gusty Izulr's cost row before the game is built from the catalog.
            CostTable.Parse(CostTable.Header + "\nGusty Izulr,GROWTH,2,2").ApplyTo(cards);
            Game game = TextGame(11, cards);
            PlayRandomly(game, 11);
            Assert.True(game.IsGameOver);
            Assert.Empty(game.LegalActions());
            // The catalog from Cards(false) lacks Hollow Idol, and the one from Cards(true) has
            // it.
            Assert.Null(cards.FindByNameNoThrow("Hollow Idol"));
            Assert.NotNull(GameContent.Cards(true).FindByNameNoThrow("Hollow Idol"));
        }

        /// Plays offered actions until the game ends: "end" comes first, and any other offered
        /// action is taken four times out of five. Every offered action must be accepted.
        internal static void PlayRandomly(Game game, long seed, System.Action<List<string>> offered = null)
        {
            // The seed fixes every choice, so the same seed replays the same game.
            var random = new JavaRandom(seed);
            // At most 5000 actions; a game still running after that fails the caller's IsGameOver
            // assertion.
            for (int i = 0; i < 5000 && !game.IsGameOver; i++)
            {
                List<string> legal = game.LegalActions();
                offered?.Invoke(legal);
                // legal[0] is taken as "end". With three legal actions, NextInt(5) > 0 holds four
                // times in five, and then NextInt(2) picks index 1 or 2.
                string action = legal.Count > 1 && random.NextInt(5) > 0 ? legal[1 + random.NextInt(legal.Count - 1)] : "end";
                Assert.True(game.Apply(action, out string error), action + ": " + error);
            }
        }
    }
}
