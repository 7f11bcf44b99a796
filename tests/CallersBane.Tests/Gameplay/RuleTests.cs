/*
 * Checks single rules by applying text commands to games set up through GameJobTests.TextGame and
 * then asserting on player state. The rules covered are sacrifice, mulligan, refusal of illegal
 * actions, lane attacks with turn-long buffs, game-end timing and cost-table validation. Do
 * asserts that an action is accepted; Rejected asserts that it is refused and returns the error
 * text for matching.
 */
using System.Linq;
using CallersBane.Gameplay;
using Xunit;

namespace CallersBane.Tests.Gameplay
{
    /// The rules the game jobs rest on, driven through the text protocol.
    public class RuleTests
    {
        private static void Do(Game game, string action)
        {
            Assert.True(game.Apply(action, out string error), action + ": " + error);
        }

        private static string Rejected(Game game, string action)
        {
            Assert.False(game.Apply(action, out string error), action + " was accepted");
            return error;
        }

        /// <summary>
        /// First throws if no card of that name is in the hand.
        /// </summary>
        private static long InHand(Player p, string name) => p.Hand.Cards.First(c => c.Type.Name == name).Id;

        /// A game in white's first main phase.
        private static Game MainPhase(long id, CardDatabase cards = null, string white = GameJobTests.GrowthDeck,
            string black = GameJobTests.OrderDeck)
        {
            // After both ready commands, one "end" moves white into its main phase.
            Game game = GameJobTests.TextGame(id, cards ?? GameContent.Cards(false), white, black);
            Do(game, "end");
            Assert.Equal(GamePhaseType.Main, game.PhaseType);
            return game;
        }

        [Fact]
        public void SacrificeGivesOneResourceOrTwoCardsOncePerTurn()
        {
            Game game = MainPhase(31);
            Player white = game.White;
            long card = white.Hand.Cards[0].Id;
            // Sacrificing for growth raises both available and output growth by one and sends the
            // card to the graveyard.
            Do(game, "sac " + card + " GROWTH");
            Assert.Equal(1, white.Available.Get(ResourceType.GROWTH));
            Assert.Equal(1, white.Output.Get(ResourceType.GROWTH));
            Assert.Contains(white.Graveyard.Cards, c => c.Id == card);
            // A second sacrifice in the same turn is refused, whatever its type.
            Assert.Contains("Can not sacrifice more", Rejected(game, "sac " + white.Hand.Cards[0].Id + " CARDS"));

            for (int i = 0; i < 4; i++)
                Do(game, "end"); // white's main, black's turn, white's pre-main
            Assert.Same(white, game.ActivePlayer);
            int hand = white.Hand.Count;
            Do(game, "sac " + white.Hand.Cards[0].Id + " CARDS");
            // The hand loses the sacrificed card and gains SacrificeForCardsDraw cards. Available
            // growth is 1 again at the new turn, matching the output from the earlier sacrifice.
            Assert.Equal(hand - 1 + Game.SacrificeForCardsDraw, white.Hand.Count);
            Assert.Equal(1, white.Available.Get(ResourceType.GROWTH));
        }

        [Fact]
        public void MulliganIsAllowedOnlyAsTheFirstAction()
        {
            Game game = MainPhase(32);
            int hand = game.White.Hand.Count;
            Do(game, "mulligan");
            // A mulligan as the first action leaves the hand the same size; afterwards it is
            // neither accepted nor offered.
            Assert.Equal(hand, game.White.Hand.Count);
            Assert.Contains("first action", Rejected(game, "mulligan"));
            Assert.DoesNotContain("mulligan", game.LegalActions());
        }

        [Fact]
        public void IllegalActionsAreRejectedAndChangeNothing()
        {
            CardDatabase cards = GameContent.Cards(false);
            // No ready commands were given, so even "end" is refused.
            var idle = new Game(cards, 33, GameJobTests.Deck(cards, GameJobTests.GrowthDeck, 1, 1000),
                GameJobTests.Deck(cards, GameJobTests.OrderDeck, 2, 2000));
            Assert.Contains("EndPhase", Rejected(idle, "end"));

            Game game = MainPhase(33, cards);
            Player white = game.White;
            int hand = white.Hand.Count;
            Assert.Contains("not in hand", Rejected(game, "play 999999 W,2,1"));
            // The first hand card cannot be paid for with no resources yet. The refusal leaves the
            // hand and board as they were, and no play is offered.
            Assert.Contains("Not enough resources", Rejected(game, "play " + white.Hand.Cards[0].Id + " W,2,1"));
            Assert.Equal(hand, white.Hand.Count);
            Assert.Empty(white.Board.Units());
            Assert.DoesNotContain(game.LegalActions(), a => a.StartsWith("play "));
        }

        [Fact]
        public void AnAttackKillsTheUnitInItsLaneAndATurnLongBuffEndsWithTheTurn()
        {
            // Gusty Izulr (Haste, 3 attack) comes down for one growth; Ducal Skirmisher has 2 health.
            CardDatabase cards = GameContent.Cards(false);
            CostTable.Parse(CostTable.Header + "\nGusty Izulr,GROWTH,1,0").ApplyTo(cards);
            Game game = MainPhase(34, cards, "Gusty Izulr x30", "Ducal Skirmisher x15, Iron Whip x15");
            Player white = game.White, black = game.Black;
            // These two ends finish white's main phase and black's pre-main, giving black its main
            // phase.
            Do(game, "end");
            Do(game, "end");
            Do(game, "sac " + InHand(black, "Iron Whip") + " ORDER");
            Do(game, "play " + InHand(black, "Ducal Skirmisher") + " B,2,1");
            Do(game, "end");
            Do(game, "end");
            Do(game, "sac " + white.Hand.Cards[0].Id + " GROWTH");
            // Gusty takes row 2 on white's side, the same lane as the Skirmisher black placed at
            // B,2,1.
            Do(game, "play " + white.Hand.Cards[0].Id + " W,2,1");
            // Ending white's main phase lets the hasted Gusty attack at once, killing the 2-health
            // Skirmisher in its lane.
            Do(game, "end");
            Assert.Empty(black.Board.Units());
            Assert.Contains(black.Graveyard.Cards, c => c.Type.Name == "Ducal Skirmisher");

            Do(game, "end");
            Unit gusty = white.Board.Units().Single();
            // Iron Whip on Gusty raises its attack from 3 to 4 and costs it one health; the next
            // end removes the attack bonus.
            Do(game, "play " + InHand(black, "Iron Whip") + " W,2,1");
            Assert.Equal(4, gusty.Ap());
            Assert.Equal(gusty.Card.Type.Hp - 1, gusty.Hp());
            Do(game, "end");
            Assert.Equal(3, gusty.Ap());
        }

        [Fact]
        public void AGameDecidedAtTheStartOfATurnDrawsNoCard()
        {
            CardDatabase cards = GameContent.Cards(false);
            var game = new Game(cards, 35, GameJobTests.Deck(cards, GameJobTests.GrowthDeck, 1, 1000),
                GameJobTests.Deck(cards, GameJobTests.OrderDeck, 2, 2000), setupCode: "ecSurvive(P2,2)");
            Do(game, "ready white");
            Do(game, "ready black");
            for (int i = 0; i < 4; i++)
                Do(game, "end"); // white's turn and black's turn
            int hand = game.White.Hand.Count;
            Do(game, "end"); // round 2 begins: black has survived
            Assert.True(game.IsGameOver);
            Assert.Equal(GamePhaseType.End, game.PhaseType);
            // The game is decided at the start of the turn, before the draw, so white's hand does
            // not change.
            Assert.Equal(hand, game.White.Hand.Count);
        }

        [Fact]
        public void ACostTableThatDisagreesWithTheCardsIsNotApplied()
        {
            CardDatabase cards = GameContent.Cards(false);
            // One row names a resource that disagrees with Kinfolk Brave, and the other names an
            // unknown card. Check reports both rows.
            var table = CostTable.Parse(CostTable.Header + "\nKinfolk Brave,ORDER,1,1\nNo Such Card,GROWTH,1,0");
            Assert.Equal(2, table.Check(cards).Count);
            // ApplyTo refuses a table with problems and changes no card, so Kinfolk Brave still
            // costs 2 growth.
            Assert.Throws<System.InvalidOperationException>(() => table.ApplyTo(cards));
            Assert.Equal(2, cards.ByName("Kinfolk Brave").CostGrowth);
        }
    }
}
