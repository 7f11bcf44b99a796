/*
 * Runs the bookkeeping for a finished battle. It saves a replay when at least one turn was played
 * and logging applies, records a custom-game win for a human winner, updates ratings and raises
 * the game-end event. Only when sendEffects is true does it build an EndGame effect from both
 * players' stats and the rewards, post it to the players and to spectators, and send the rating
 * update to the game's profiles. The rating update is computed before that branch, so ratings
 * change even when no effects are sent.
 */
using CallersBane.Gameplay;
using battle.effect;
using battle.update;
using @event;
using platform.message;
using platform.message.battle;
using platform.model.entity;
using platform.model.entity.customgame;
using platform.model.entity.replay;
using platform.service;
using platform.service.spectate;
using platform.util;

namespace battle.phase {
    public static class EndGamePhase {

        public static void OnBegin(Game game, Rewards rewards, bool sendEffects) {
            // A game that ended before its first turn produces no replay, whatever the logging
            // check would say.
            if (game.GetTurn() > 0 && battle.util.GameLog.ShouldLog(game)) new GameReplayEntity(game).Save();
            // Custom-game wins are recorded only for a human winner; a robot winner leaves
            // CustomGamesWonEntity untouched.
            if (game.SetupPipe().GetCustomGameId() != null && !game.Winner().IsRobot()) {
                CustomGamesWonEntity.Update(game.SetupPipe().GetCustomGameId().Value, game.Winner().profile);
            }
            RatingUpdate ratingUpdate = RatingService.UpdateRatings(game);
            EventProducer.GameEnd(game, rewards.WhiteReward, rewards.BlackReward);
            if (sendEffects) {
                PlayerStats whiteStats = PlayerStatsRegistry.Get(game.Core, game.Core.White);
                PlayerStats blackStats = PlayerStatsRegistry.Get(game.Core, game.Core.Black);
                // cg stays null for games that are not custom games, and EndGame receives that
                // null.
                CustomGameEntity cg = game.SetupPipe().GetCustomGameId() == null ? null
                        : CustomGameEntity.Find(game.SetupPipe().GetCustomGameId().Value);
                int? nextCustomGame = game.SetupPipe().GetSetupMap().GetNextGameSetup().CustomGameEntity();
                CustomGameEntity ncg = nextCustomGame == null ? null : CustomGameEntity.Find(nextCustomGame.Value);
                // When the loser is human and a next custom game was found, the current custom
                // game cg is passed in its place. A robot loser keeps the looked-up next game, and
                // a missing next game stays null.
                if (!game.Loser().IsRobot() && ncg != null) ncg = cg;
                EndGame endGame = new EndGame(game, rewards.WhiteReward, rewards.BlackReward,
                        whiteStats, blackStats, rewards.ChallengeInfo, rewards.CardRewards,
                        rewards.LoserCardRewards, cg, ncg);
                EffectsPoster.Post(game, endGame);
                // Spectators get the same EndGame instance, wrapped in a one-element effect list.
                SpectateService.Post(game, new System.Collections.Generic.List<CallersBane.Gameplay.Effect> { endGame });
                MessageCenter.Post(ratingUpdate, game.Profiles());
            }
        }
    }
}
