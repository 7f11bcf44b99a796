/*
 * Tests the tournament deck builder's rules without the engine loop: how TableZones splits a table
 * between deck and sideboard, how TournamentTable checks a deck in each mode and reports problems
 * as player-facing sentences, and how BracketLayout links and places a single-elimination bracket.
 * TournamentModel's round names are checked with the same generated bracket. Place(id, true) puts
 * a scroll in the sideboard and Place(id, false) in the deck.
 */
extern alias client;
using System;
using System.Linq;
using client::CallersBane.Client.Expansion.Tournament;
using UnityEngine;
using Xunit;
using Card = client::Card;

namespace CallersBane.Tests.Client.Tournament
{
    /// <summary>The tournament deck builder's zones and limits in each mode, and the bracket's layout.</summary>
    public class TournamentRulesTests
    {
        /// <summary>
        /// Only the ids differ between the scrolls; all share type 1.
        /// </summary>
        private static Card[] Cards(params long[] ids) => ids.Select(id => new Card { id = id, typeId = 1 }).ToArray();

        [Fact]
        public void TheSideboardZoneTakesAShareOfTheTableAtLeastTwoAndAHalfCardsAndAtMostHalf()
        {
            // A card 100 wide, so two and a half cards make 250.
            var card = new Vector2(100f, 140f);
            var wide = new TableZones(new Rect(0f, 0f, 1000f, 400f), card);
            // A 1000-wide table puts the line at 700, which leaves a sideboard 300 wide. That lies
            // between the 250 floor and the 500 half.
            Assert.Equal(700f, wide.Line);
            // The line itself counts as sideboard: x 700 is in and x 699 is not.
            Assert.True(wide.InSideboard(700f));
            Assert.False(wide.InSideboard(699f));
            Assert.Equal(640f, wide.DeckStacks.width);
            // The sideboard's stacks start 60 to the right of the line.
            Assert.Equal(760f, wide.SideboardStacks.x);
            // At 600 wide the floor wins: 600 - 250 = 350.
            Assert.Equal(350f, new TableZones(new Rect(0f, 0f, 600f, 400f), card).Line);
            // At 400 wide the cap wins: half of 400 puts the line at 200, although 250 would push
            // it to 150.
            Assert.Equal(200f, new TableZones(new Rect(0f, 0f, 400f, 400f), card).Line);
        }

        [Fact]
        public void ACheckInStartsEmptyAndNeedsTheSmallestDeckAndAtMostTheLargestSideboard()
        {
            // A check-in begins with an empty table, so passing a deck throws.
            Assert.Throws<ArgumentException>(() => new TournamentTable(TournamentDeckMode.CheckIn, 3, 1, Cards(1), null));
            var table = new TournamentTable(TournamentDeckMode.CheckIn, 3, 1, null, null);
            Assert.True(table.CanMoveScrolls && table.CanReturnScrolls);
            // Nothing placed gives a single problem asking for the deck.
            Assert.StartsWith("Put your deck on the table", Assert.Single(table.Problems(Cards())));

            var scrolls = Cards(1, 2, 3, 4);
            // With 3 and 4 in the sideboard, 1 and 2 remain as the deck, so both limits fail (deck
            // 2 < 3, sideboard 2 > 1).
            table.Place(3, true);
            table.Place(4, true);
            Assert.Equal(new[] { "Your deck has 2 scrolls: it needs at least 3.",
                "Your sideboard has 2 scrolls: it holds at most 1. Move 1 to your deck or back to your collection." }, table.Problems(scrolls));
            // Moving 3 to the deck gives deck 3 and sideboard 1, both within their limits.
            table.Place(3, false);
            Assert.Empty(table.Problems(scrolls));
            Assert.Equal(new long[] { 4 }, table.Sideboard(scrolls).Select(c => c.getId()));
            // A scroll taken off the table leaves the sideboard too.
            table.Keep(Cards(1, 2, 3));
            Assert.Empty(table.Sideboard(scrolls));
        }

        [Fact]
        public void ASwapKeepsTheDeckAtTheSizeItWasCheckedInWithAndTheLockedViewMovesNothing()
        {
            // In Swap mode the limits of 50 and 10 play no part. The target is the size of the
            // registered deck, 3.
            var table = new TournamentTable(TournamentDeckMode.Swap, 50, 10, Cards(1, 2, 3), Cards(4));
            var scrolls = table.Registered;
            Assert.Equal(3, table.DeckSize);
            Assert.True(table.CanMoveScrolls);
            // Scrolls can be moved between the zones but not sent back to the collection.
            Assert.False(table.CanReturnScrolls);
            Assert.Empty(table.Problems(scrolls));

            // Deck 2, sideboard 2: one short of the registered 3.
            table.Place(1, true);
            Assert.Equal("Your deck has 2 scrolls: move 1 from your sideboard into it, so that it keeps its 3.", Assert.Single(table.Problems(scrolls)));
            table.Place(4, false);
            // Deck 1, 2, 3, 4: one too many.
            table.Place(1, false);
            Assert.Equal("Your deck has 4 scrolls: move 1 to your sideboard, so that it keeps its 3.", Assert.Single(table.Problems(scrolls)));
            // Sending 2 to the sideboard gives deck 1, 3, 4 and restores 3. That differs from the
            // registered deck, so Changed is true until Reset.
            table.Place(2, true);
            Assert.Empty(table.Problems(scrolls));
            Assert.True(table.Changed(scrolls));
            table.Reset();
            Assert.False(table.Changed(scrolls));

            var view = new TournamentTable(TournamentDeckMode.View, 50, 10, Cards(1, 2, 3), Cards(4));
            Assert.False(view.CanMoveScrolls);
            // In View mode Place moves nothing, so the registered deck stays without problems.
            view.Place(1, true);
            Assert.Empty(view.Problems(view.Registered));
        }

        /// <summary>A single-elimination bracket as the server sends it: match ids in round order.</summary>
        private static TournamentMatch[] Bracket(int players)
        {
            var matches = new System.Collections.Generic.List<TournamentMatch>();
            int id = 1;
            // Halves the match count each round: 4 players give ids 1-2 in round 1 and id 3 in
            // round 2, and 8 players give 4 + 2 + 1 matches.
            for (int round = 1, count = players / 2; count >= 1; round++, count /= 2)
                for (int i = 0; i < count; i++)
                    matches.Add(new TournamentMatch { id = id++, round = round, bestOf = 3 });
            return matches.ToArray();
        }

        [Theory]
        [InlineData(4, "Semi-finals")]
        [InlineData(8, "Quarter-finals")]
        public void TheBracketFeedsEachPairOfMatchesIntoTheOneBetweenThemInTheNextRound(int players, string firstRound)
        {
            var matches = Bracket(players);
            // Next maps a match id to the id of the match its winner feeds.
            var next = BracketLayout.Next(matches);
            var area = new Rect(0f, 0f, 900f, 400f);
            // Boxes 60 high in a 900 by 400 area, keyed by match id.
            var boxes = BracketLayout.Place(matches, area, 60f);

            // Every match but the final feeds one; each match of a later round is fed by two.
            Assert.Equal(matches.Length - 1, next.Count);
            // Each later-round match appears as the target of exactly two feeders.
            Assert.All(matches.Where(m => m.round > 1), m => Assert.Equal(2, next.Count(n => n.Value == m.id)));
            foreach (var fed in next.GroupBy(n => n.Value))
            {
                var feeders = fed.Select(n => boxes[n.Key]).ToList();
                // A fed box is centred vertically halfway between its two feeders, within three
                // decimals, and stands to the right of them.
                Assert.Equal((feeders[0].center.y + feeders[1].center.y) / 2f, boxes[fed.Key].center.y, 3);
                Assert.True(boxes[fed.Key].x > feeders[0].xMax);
            }
            // Every box lies inside the given area.
            Assert.All(boxes.Values, b => Assert.True(area.Contains(b.min) && area.Contains(b.max)));
            // Too tall for its area, a column of boxes is given a scrolled height of its own.
            Assert.Equal(players / 2 * 60f / 0.9f, BracketLayout.NeededHeight(matches, 60f), 3);

            var model = new TournamentModel();
            // A running state built from the generated matches; the time is 0.
            model.Update(new TournamentState { state = TournamentModel.Running, matches = matches }, 0f);
            // Round 1 is named by the bracket's size (Semi-finals for 4 players, Quarter-finals
            // for 8), and the last round is always the Final.
            Assert.Equal(firstRound, model.RoundName(1));
            Assert.Equal("Final", model.RoundName(model.Rounds));
        }
    }
}
