/*
 * Pays out a finished tower level: gold, cards and the level unlock go to the winner only the
 * first time the human player completes it. A robot winner gets the usual gold rewards alone. A
 * daily level unlocks only when its stored setup has the same daily seed as the game.
 */
using System;
using System.Collections.Generic;


namespace CallersBane.Gameplay
{
    public class TowerEndSetup : EndSetup
    {
        private readonly ISetupServices services;

        public TowerEndSetup(ISetupServices services = null)
        {
            this.services = services ?? NoSetupServices.Instance;
        }

        public override Rewards Handle(Game game, bool sendEffects)
        {
            if (game.Type == Game.GameType.OTHER)
            {
                return Rewards.NoReward;
            }

            int towerLevelId = game.SetupPipe().GetTowerId();
            // The check is made for the human side, so a level completed before gives nothing,
            // even after a new win.
            if (services.IsTowerLevelCompleted(GetHumanProfile(game), towerLevelId))
            {
                return Rewards.NoReward; // practised this level before
            }

            int winner = game.Winner.ProfileId;
            if (services.IsRobot(winner))
            {
                return services.GetGoldRewards(game);
            }

            int goldReward = game.SetupPipe().GetGoldReward();

            if (goldReward > 0)
            {
                services.AddGold(winner, goldReward);
            }

            // cards reward
            List<Card> givenCards = new List<Card>();
            // One card is given per listed type, so a type listed twice gives two cards.
            foreach (CardType c in game.SetupPipe().GetCardReward())
            {
                givenCards.AddRange(services.GiveCards(1, winner, c, true));
            }

            TowerLevel towerLevel = services.FindTowerLevel(towerLevelId);

            bool canUnlock = true;

            if (game.SetupPipe().IsDaily())
            {
                SetupMap s = new SetupMap(services.SetupPipeCode(towerLevel.SetupPipeId), game.Cards, services);
                int seed = game.SetupPipe().GetDailySeed();
                // The setup is rebuilt from the level's stored code so that its current seed can
                // be compared with the seed the game was played with.
                canUnlock = s.GetDailySeed() == seed;
            }

            if (canUnlock)
            {
                services.UnlockTowerLevel(winner, towerLevel);
            }

            return services.GetGoldRewards(game)
                .Set(new ChallengeInfo(towerLevel, true, goldReward > 0 ? (int?)goldReward : null, game.SetupPipe().IsBorrowingDeck(Target.P1), givenCards.Count))
                .Set(givenCards);
        }

        private int GetHumanProfile(Game game)
        {
            // If White is a robot the human is Black, otherwise White. A game with two humans
            // returns White.
            int profile1 = game.White.ProfileId;
            if (services.IsRobot(profile1))
            {
                return game.Black.ProfileId;
            }
            else
            {
                return game.White.ProfileId;
            }
        }
    }
}
