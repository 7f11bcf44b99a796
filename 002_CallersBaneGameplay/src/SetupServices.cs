/*
 * Defines plain value types passed through ISetupServices, and NoSetupServices, an implementation
 * for setups that need no platform data. DeckEntity, AvatarEntity and IdolSetupEntity take every
 * field in the constructor and keep it readonly. The lists they hold are the caller's own
 * instances, not copies. TowerLevel is a mutable set of public fields. NoSetupServices answers a
 * few calls with neutral values and throws a NotSupportedException from the rest, naming the
 * operation that was needed.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    // Small value shapes for the {@link ISetupServices} reads.

    /// <summary>A saved deck: its id, name and cards.</summary>
    public sealed class DeckEntity
    {
        public readonly long Id;
        public readonly string Name;
        public readonly List<Card> Cards;

        public DeckEntity(long id, string name, List<Card> cards)
        {
            this.Id = id;
            this.Name = name;
            this.Cards = cards;
        }

        /// <summary>
        /// Returns the same list the entity was built with, so changes made through it also show in
        /// Cards.
        /// </summary>
        public List<Card> GetCards() { return Cards; }
    }

    /// <summary>An adventure level, as needed by the 'tower' setup functions.</summary>
    public sealed class TowerLevel
    {
        public enum LevelType { TRIAL, TUTORIAL, DAILY }

        /// <summary>
        /// No constructor; callers set these fields after creating the object.
        /// </summary>
        public int Id;
        public int SetupPipeId;
        public string Name;
        public LevelType Type;
        public string LevelDifficulty;
    }

    /// <summary>A profile's avatar parts.</summary>
    public sealed class AvatarEntity
    {
        public readonly int ProfileId;
        public readonly int Head;
        public readonly int Body;
        public readonly int Leg;
        public readonly int ArmBack;
        public readonly int ArmFront;

        public AvatarEntity(int profileId, int head, int body, int leg, int armBack, int armFront)
        {
            this.ProfileId = profileId;
            this.Head = head;
            this.Body = body;
            this.Leg = leg;
            this.ArmBack = armBack;
            this.ArmFront = armFront;
        }
    }

    /// <summary>A profile's preferred idols for its single-player or multiplayer matches.</summary>
    public sealed class IdolSetupEntity
    {
        public enum IdolSetupType { DEFAULT, SP, MP }

        public readonly int ProfileId;
        public readonly IdolSetupType Type;
        /// <summary>
        /// The same list instance that was passed in, so later changes to it show here.
        /// </summary>
        public readonly List<short> IdolTypes;

        public IdolSetupEntity(int profileId, IdolSetupType type, List<short> idolTypes)
        {
            this.ProfileId = profileId;
            this.Type = type;
            this.IdolTypes = idolTypes;
        }
    }

    /// <summary>
    /// {@link ISetupServices} for setups that touch no platform records. Reads that would need the
    /// platform throw instead of quietly answering wrong.
    /// </summary>
    public sealed class NoSetupServices : ISetupServices
    {
        /// <summary>
        /// One shared instance is enough, because the class holds no state.
        /// </summary>
        public static readonly NoSetupServices Instance = new NoSetupServices();

        /// <summary>
        /// Builds the exception without throwing it; each member writes "throw Db(...)", so the
        /// throw and its stack trace start in that member. The label only names the operation in
        /// the message.
        /// </summary>
        private static NotSupportedException Db(string what)
        {
            return new NotSupportedException("This setup needs the platform database (" + what + "); pass an ISetupServices.");
        }

        public int? FindProfileIdByUuid(string uuid) { throw Db("Profile.findById"); }
        public int? FindProfileIdByName(string name) { throw Db("Profile.findByName"); }
        /// <summary>
        /// Answers that no profile is a robot instead of throwing, so code that only asks this can
        /// still run here.
        /// </summary>
        public bool IsRobot(int profileId) { return false; }

        public DeckEntity FindDeck(int ownerProfileId, string deckName) { throw Db("DeckEntity.findFor"); }
        /// <summary>
        /// Reports no problems for any deck.
        /// </summary>
        public List<string> ValidateDeck(DeckEntity deck) { return new List<string>(); }
        /// <summary>
        /// Writes throw like reads do, so a setup that tries to change platform records fails
        /// instead of silently doing nothing.
        /// </summary>
        public void SetDeckInvalid(DeckEntity deck) { throw Db("DeckEntity.save"); }
        public Deck GetLimitedDeck(int profileId, string deckName) { throw Db("LimitedService.getDeck"); }
        public Deck GetTournamentDeck(int profileId) { throw Db("TournamentService"); }
        public DeckEntity GetRandomLabDeck() { throw Db("LabService.getRandomEntry"); }

        public AvatarEntity FindOrCreateAvatar(int profileId) { throw Db("AvatarEntity.findOrCreate"); }
        public AvatarEntity FindOutfit(int profileId, string name) { throw Db("AvatarOutfitEntity.findByName"); }

        public IdolSetupEntity FindOrCreateIdolSetup(int profileId, IdolSetupEntity.IdolSetupType type) { throw Db("IdolSetupEntity.findOrCreate"); }

        public string SetupPipeCode(int setupPipeId) { throw Db("SetupPipeEntity.find"); }

        public string CustomGameName(int customGameId) { throw Db("CustomGameEntity.find"); }
        public string TowerLevelName(int towerLevelId) { throw Db("TowerLevelEntity.find"); }
        public int? FindCustomGame(int authorProfileId, string level) { throw Db("CustomGameEntity.find"); }
        public bool HasWonCustomGame(int customGameId, int profileId) { throw Db("CustomGamesWonEntity.hasWon"); }

        public Rewards GetGoldRewards(Game game) { throw Db("GoldRewardService.getRewards"); }
        public Rewards GetGoldRewards(Game game, Game.GameType rewardType) { throw Db("GoldRewardService.getRewards"); }
        public int GetGold(int profileId) { throw Db("ProfileData.getGold"); }
        public void AddGold(int profileId, int amount) { throw Db("TransactionService.addGold"); }
        public void SubGold(int profileId, int amount) { throw Db("TransactionService.subGold"); }

        /// <summary>
        /// There are no recipients here, so chat and pushed messages are dropped rather than
        /// raising an error.
        /// </summary>
        public void PostChat(string from, string text, params int[] profileIds) { /* nobody to tell */ }
        public List<Card> GiveCards(int count, int profileId, CardType type, bool tradable) { throw Db("CardCreationUtil.giveCardsAndSave"); }
        /// <summary>
        /// Always reports two joined players.
        /// </summary>
        public int JoinedCount(Game game) { return 2; }
        public int[] KillAdventureEncounter(int winnerProfileId) { throw Db("AdventureService.getAdventure"); }
        public object HandleLimitedGameEnd(Game game, Player player) { throw Db("LimitedService.handleGameEnd"); }
        public void RecordTournamentGame(Game game, long tournamentId, int matchNo, int gameNo) { throw Db("TournamentService"); }
        public void RecordCampaignBattle(long roadId, int battle, CampaignBattleResult result) { throw Db("CampaignService"); }
        public void PostMessage(object message, Player player) { /* nobody to push to */ }
        public void RecordLabResult(long labEntryId, bool winnerIsLabDeck) { throw Db("LabEntryEntity.find"); }
        public bool IsTowerLevelCompleted(int profileId, int levelId) { throw Db("TowerUnlockEntity.isCompleted"); }
        public TowerLevel FindTowerLevel(int levelId) { throw Db("TowerLevelEntity.find"); }
        public void UnlockTowerLevel(int profileId, TowerLevel level) { throw Db("TowerUnlockEntity.save"); }
    }
}
