/*
 * Turns game events into competitive-game measurements. OnEvent ignores anything that is not a
 * game event, or a game the classifier already rules out. It sends start, draw, mulligan, play and
 * sacrifice events to the shared recorder under the game's id, skipping tokens. On a game end, End
 * classifies the finished game and builds a record of post-game ratings, decks and resource
 * orders. The recorder then merges its card counts into that record, and only a record the
 * recorder returns is saved. Either way the game's tally leaves the recorder, through Forget or
 * Finish.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CallersBane.Gameplay;
using platform.model.entity;
using @event.consumer;
using @event.game;

namespace CallersBane.Server.Balance
{
    /// <summary>
    /// Counts a competitive game while it is played and stores the measurement
    /// when it ends. Registered as an event consumer.
    /// </summary>
    public sealed class CompetitiveGamesConsumer : EventConsumer
    {
        private readonly CompetitiveGameRecorder recorder;
        private readonly ICompetitiveGameStore store;
        /// <summary>
        /// Supplies the value stored as the record's end time.
        /// </summary>
        private readonly Func<long> clock;
        private readonly Func<string> buildId;

        public CompetitiveGamesConsumer(CompetitiveGameRecorder recorder, ICompetitiveGameStore store,
                                        Func<long> clock, Func<string> buildId)
        {
            this.recorder = recorder ?? throw new ArgumentNullException("recorder");
            this.store = store ?? throw new ArgumentNullException("store");
            this.clock = clock ?? throw new ArgumentNullException("clock");
            this.buildId = buildId ?? throw new ArgumentNullException("buildId");
        }

        public void OnEvent(global::@event.Event ev)
        {
            GameEvent game = ev as GameEvent;
            if (game == null) return;
            // This early test sees only game type and robot presence. Turn count and tournament
            // membership are judged at the end.
            if (!CompetitiveGameClassifier.MayBeCompetitive(game.game.type, RobotPlayed(game.game))) return;

            battle.Game g = game.game;
            long gameId = g.GameId();

            switch (ev)
            {
                case GameStartEvent start:
                    // Ratings read here become the ratings before the game; the same lookup in End
                    // gives the ratings after.
                    recorder.Begin(gameId, Rating(g.WhitePlayer()), Rating(g.BlackPlayer()));
                    break;
                case CardDrawnEvent drawn:
                    if (!drawn.card.IsToken())
                        recorder.Drawn(gameId, SeatOf(g, drawn.player), drawn.card.Type.Id);
                    break;
                case MulliganEvent mulligan:
                    // Only the mulliganing seat's drawn counts are reset.
                    recorder.Mulliganed(gameId, SeatOf(g, mulligan.player));
                    break;
                case CardPlayedEvent played:
                    if (!played.card.IsToken())
                        recorder.Played(gameId, SeatOf(g, played.player), played.card.Type.Id);
                    break;
                // Both kinds of sacrifice add to the same sacrificed count.
                case SacrificeForCardsEvent sacrificedForCards:
                    if (!sacrificedForCards.sacrificed.IsToken())
                        recorder.Sacrificed(gameId, SeatOf(g, sacrificedForCards.player),
                            sacrificedForCards.sacrificed.Type.Id);
                    break;
                case SacrificeForResourceEvent sacrificedForResource:
                    if (!sacrificedForResource.card.IsToken())
                        recorder.Sacrificed(gameId, SeatOf(g, sacrificedForResource.player),
                            sacrificedForResource.card.Type.Id);
                    break;
                case GameEndEvent _:
                    End(g);
                    break;
            }
        }

        private void End(battle.Game game)
        {
            long gameId = game.GameId();

            // A game without a winner has no measurement, and one read without
            // the store must not be taken for "not tournament".
            TournamentGameRef tournament = store.Available ? store.FindTournamentGame(gameId) : null;
            // Classify also gets the turn count and whether a tournament row was found; a null
            // kind means the game is not measured.
            CompetitiveGameKind? kind = CompetitiveGameClassifier.Classify(game.type,
                RobotPlayed(game), game.GetTurn(), tournament != null);
            battle.Player winner = game.Winner();
            if (kind == null || winner == null || !store.Available)
            {
                // Dropping the tally here keeps it from staying in the recorder until the stale
                // cutoff.
                recorder.Forget(gameId);
                return;
            }

            battle.Player white = game.WhitePlayer();
            battle.Player black = game.BlackPlayer();

            // Tournament is kept only for TOURNAMENT games, even when a row was found. Rounds uses
            // integer division, so turn 7 gives 3 rounds.
            CompetitiveGameRecord record = new CompetitiveGameRecord
            {
                GameId = gameId,
                Kind = kind.Value,
                Tournament = kind == CompetitiveGameKind.TOURNAMENT ? tournament : null,
                EndedAt = clock(),
                // A round is one turn for each seat.
                Rounds = game.GetTurn() / 2,
                WhiteProfileId = ProfileId(white),
                BlackProfileId = ProfileId(black),
                WhiteRatingAfter = Rating(white),
                BlackRatingAfter = Rating(black),
                Winner = winner == white ? Seat.White : Seat.Black,
                EndReason = game.Loser().GetSurrenderState().ToString(),
                WhiteResources = Resources(white),
                BlackResources = Resources(black),
                BuildId = buildId()
            };
            // Decks are filled before Finish because the recorder writes an in-deck row for every
            // card type listed here.
            AddDeck(record.WhiteDeck, white);
            AddDeck(record.BlackDeck, black);

            // Finish overwrites the start time, the ratings before the game and the card list. It
            // returns null when Begin never ran, and then nothing is saved.
            if (recorder.Finish(gameId, record) != null) store.Save(record);
        }

        private static bool RobotPlayed(battle.Game game)
        {
            // A robot in either seat counts.
            return game.WhitePlayer().IsRobot() || game.BlackPlayer().IsRobot();
        }

        private static Seat SeatOf(battle.Game game, battle.Player player)
        {
            // Any player that is not the white player is treated as black.
            return player == game.WhitePlayer() ? Seat.White : Seat.Black;
        }

        private static int ProfileId(battle.Player player)
        {
            // A profile with no id is recorded as 0.
            return player.profile.Id() ?? 0;
        }

        /// <summary>The profile's current rating, as stored.</summary>
        private static int Rating(battle.Player player)
        {
            return ProfileData.FindOrCreate(player.profile).rating;
        }

        /// <summary>Tokens are kept out of the deck.</summary>
        private static void AddDeck(IList<int> deck, battle.Player player)
        {
            // Each copy of a card type is added separately, so the recorder's in-deck count equals
            // the number of copies.
            foreach (Card card in player.deck.GetCards())
                if (!card.IsToken()) deck.Add(card.Type.Id);
        }

        private static string Resources(battle.Player player)
        {
            StringBuilder order = new StringBuilder();
            // Each resource's short name is appended in the order CardInfos gives. A deck yielding
            // no resources produces an empty string.
            foreach (ResourceType resource in new CardInfos(player.deck.GetCards()).GetOrder())
                order.Append(ResourceTypes.ShortName(resource));
            return order.ToString();
        }
    }
}
