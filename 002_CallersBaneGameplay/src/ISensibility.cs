/*
 * Declares a service interface and a family of setup interfaces. ISetupServices looks up profiles,
 * decks, avatars, idol setups, custom games and tower levels, adjusts gold, grants cards, and
 * records tournament, campaign, lab and adventure results. The setup interfaces extend Setup:
 * composite setups expose their parts, target setups say whether they apply to a Target, and
 * narrower variants supply a profile, deck, avatar, idol setup or player.
 */
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
    public interface ISetupServices
    {
        /// <summary>
        /// The nullable return type lets a lookup yield no profile id.
        /// </summary>
        int? FindProfileIdByUuid(string uuid);
        int? FindProfileIdByName(string name);
        bool IsRobot(int profileId);
        DeckEntity FindDeck(int ownerProfileId, string deckName);
        List<string> ValidateDeck(DeckEntity deck);
        void SetDeckInvalid(DeckEntity deck);
        Deck GetLimitedDeck(int profileId, string deckName);
        Deck GetTournamentDeck(int profileId);
        DeckEntity GetRandomLabDeck();
        AvatarEntity FindOrCreateAvatar(int profileId);
        AvatarEntity FindOutfit(int profileId, string name);
        IdolSetupEntity FindOrCreateIdolSetup(int profileId, IdolSetupEntity.IdolSetupType type);
        string SetupPipeCode(int setupPipeId);
        string CustomGameName(int customGameId);
        string TowerLevelName(int towerLevelId);
        int? FindCustomGame(int authorProfileId, string level);
        bool HasWonCustomGame(int customGameId, int profileId);
        Rewards GetGoldRewards(Game game);
        /// <summary>
        /// Overload that also takes a Game.GameType alongside the game.
        /// </summary>
        Rewards GetGoldRewards(Game game, Game.GameType rewardType);
        int GetGold(int profileId);
        void AddGold(int profileId, int amount);
        void SubGold(int profileId, int amount);
        /// <summary>
        /// The params array accepts any number of profile ids, including none.
        /// </summary>
        void PostChat(string from, string text, params int[] profileIds);
        List<Card> GiveCards(int count, int profileId, CardType type, bool tradable);
        int JoinedCount(Game game);
        int[] KillAdventureEncounter(int winnerProfileId);
        object HandleLimitedGameEnd(Game game, Player player);
        void RecordTournamentGame(Game game, long tournamentId, int matchNo, int gameNo);
        void RecordCampaignBattle(long roadId, int battle, CampaignBattleResult result);
        void PostMessage(object message, Player player);
        void RecordLabResult(long labEntryId, bool winnerIsLabDeck);
        bool IsTowerLevelCompleted(int profileId, int levelId);
        TowerLevel FindTowerLevel(int levelId);
        void UnlockTowerLevel(int profileId, TowerLevel level);
    }

    /// <summary>
    /// A Setup that also exposes a sequence of other Setup parts.
    /// </summary>
    public interface ICompositeSetup : Setup
    {
        IEnumerable<Setup> Parts();
    }

    /// <summary>
    /// IsFor reports whether this setup applies to a given Target, P1 or P2.
    /// </summary>
    public interface TargetSetup : Setup
    {
        bool IsFor(Target target);
    }

    public interface ProfileSetup : TargetSetup
    {
        int GetProfile(int profileId);
    }

    public interface DeckSetup : TargetSetup
    {
        Deck GetDeck(int profileId, string deckName);
    }

    public interface AvatarSetup : TargetSetup
    {
        AvatarEntity GetAvatar(int profileId);
    }

    public interface IdolTypeSetup : TargetSetup
    {
        IdolSetupEntity GetIdolSetup(int profileId);
    }

    /// <summary>
    /// Builds a Player from a profile id, a deck and a colour.
    /// </summary>
    public interface PlayerSetup : TargetSetup
    {
        Player GetPlayer(int profileId, Deck deck, PlayerColor color);
    }

    public interface NextGameSetup : Setup
    {
        int? CustomGameEntity();
        List<string> EvaluateErrors();
    }

    /// <summary>
    /// Unlike NextGameSetup, receives the custom game id and profile explicitly; the id may be
    /// null.
    /// </summary>
    public interface CustomGamePrecondition : Setup
    {
        List<string> EvaluateErrors(int? customGameId, int profileId);
    }
}
