/*
 * Implements the gameplay library's ISetupServices on top of platform entities and services:
 * profiles, decks, avatars, idols, custom games, tower levels, gold, chat, tournaments, campaign,
 * lab and adventures. Before SetGame is called, robot status comes from the setup code passed to
 * the constructor; afterwards it comes from the seated player's profile. SeatProfile prefers the
 * profile objects of seated players over a fresh lookup. Decks returned by FindDeck are remembered
 * so that ValidateDeck and SetDeckInvalid can reach the platform deck, which means those two only
 * accept decks this instance produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Gameplay;
using platform.bootstrapper;
using platform.message;
using platform.message.chat;
using platform.model.entity;
using platform.model.entity.card;
using platform.model.entity.challanges;
using platform.model.entity.customgame;
using platform.model.entity.deck;
using platform.model.entity.lab;
using platform.model.entity.vars;
using platform.service;
using platform.service.achievement;
using platform.service.gold;
using platform.service.lab;
using platform.service.limited;
using platform.util;
using CardType = platform.model.entity.card.CardType;
using PlatformCard = platform.model.entity.card.Card;
using PlatformDeckEntity = platform.model.entity.deck.DeckEntity;
using TowerLevelEntity = platform.model.entity.challanges.TowerLevelEntity;

namespace battle.setup {
    public class PlatformSetupServices : ISetupServices {

        /// <summary>
        /// Set only by the constructor. It is either profile2 or null.
        /// </summary>
        private readonly int? aiProfileId;

        private Game game;
        /// <summary>
        /// Maps each gameplay wrapper handed out by Wrap back to its platform deck. Looking up a
        /// deck that was not registered throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<CallersBane.Gameplay.DeckEntity, PlatformDeckEntity> decks
                = new Dictionary<CallersBane.Gameplay.DeckEntity, PlatformDeckEntity>();

        /// <summary>
        /// Example: setup code with a function named "ai" and profile2 = 7 gives aiProfileId 7.
        /// Null code, or code without "ai" or "difficulty", gives null.
        /// </summary>
        public PlatformSetupServices(string code, int? profile2) {
            bool marksRobot = false;
            if (code != null) {
                foreach (CallersBane.Gameplay.Function f in FunctionParserUtil.Parse(code)) {
                    if (f.Name == "ai" || f.Name == "difficulty") marksRobot = true;
                }
            }
            aiProfileId = marksRobot ? profile2 : null;
        }

        public void SetGame(Game game) {
            this.game = game;
        }

        private static platform.model.entity.Profile ProfileFor(int profileId) {
            return platform.model.entity.Profile.FindById(profileId);
        }

        private platform.model.entity.Profile SeatProfile(int profileId) {
            // Linear scan of the seated players. When no game is set or no seat matches, it falls
            // back to a database lookup by id.
            if (game != null) foreach (battle.Player p in game.Players()) {
                if (p.Core.ProfileId == profileId) return p.profile;
            }
            return ProfileFor(profileId);
        }

        // setup

        public int? FindProfileIdByUuid(string uuid) {
            platform.model.entity.Profile p = platform.model.entity.Profile.FindById(uuid);
            return p == null ? (int?) null : p.Id();
        }

        public int? FindProfileIdByName(string name) {
            platform.model.entity.Profile p = platform.model.entity.Profile.FindByName(name);
            return p == null ? (int?) null : p.Id();
        }

        public bool IsRobot(int profileId) {
            // Once a game is set, only the seat profile's runtime type decides, and aiProfileId is
            // ignored. Without a game, a profile is a robot only if it equals aiProfileId.
            return game != null
                    ? SeatProfile(profileId) is battle.ai.profile.Robot
                    : (aiProfileId != null && aiProfileId.Value == profileId);
        }

        public CallersBane.Gameplay.DeckEntity FindDeck(int ownerProfileId, string deckName) {
            // The owner is resolved by database lookup, not by seat, since this can run before a
            // game exists.
            PlatformDeckEntity deck = PlatformDeckEntity.FindFor(ProfileFor(ownerProfileId), deckName);
            return deck == null ? null : Wrap(deck, deck.GetCards());
        }

        private CallersBane.Gameplay.DeckEntity Wrap(PlatformDeckEntity d,
                System.Collections.Generic.ICollection<PlatformCard> cards) {
            CallersBane.Gameplay.DeckEntity wrapper = new CallersBane.Gameplay.DeckEntity(
                    d.Id().Value, d.Name(), GameplayCards.ToGameplay(cards));
            // Each FindDeck call creates and registers a fresh wrapper, even for the same deck
            // name.
            decks[wrapper] = d;
            return wrapper;
        }

        public List<string> ValidateDeck(CallersBane.Gameplay.DeckEntity deck) {
            // Validates the platform deck's current cards and returns only the message texts.
            return platform.util.DeckUtil.Validate(decks[deck].GetCards()).Select(e => e.msg).ToList();
        }

        public void SetDeckInvalid(CallersBane.Gameplay.DeckEntity deck) {
            PlatformDeckEntity pd = decks[deck];
            pd.valid = false;
            // Marks the deck invalid and persists the change.
            pd.Save();
        }

        public Deck GetLimitedDeck(int profileId, string deckName) {
            return LimitedService.GetDeck(platform.model.entity.Profile.FindById(profileId), deckName);
        }

        public Deck GetTournamentDeck(int profileId) {
            CallersBane.Server.Tournament.ITournamentGameHooks hooks =
                    Tournaments().Games;
            // tournamentId stays 0 when no hooks are registered, but in that case arrangement is
            // null and the method throws below.
            long tournamentId = 0L;
            CallersBane.Server.Tournament.DeckArrangement arrangement =
                    hooks == null ? null
                            : hooks.CurrentDeck(profileId, out tournamentId);
            if (arrangement == null)
                throw new CallersBane.Gameplay.InvalidDeckException("You have no tournament game to play.");
            List<PlatformCard> cards = new List<PlatformCard>();
            foreach (CallersBane.Server.Tournament.CardSnapshot cs in arrangement.Deck) {
                CardType ct = CardType.Find((short) cs.TypeId);
                // Snapshot entries whose card type no longer exists are skipped, so the deck can
                // be smaller than the arrangement.
                if (ct == null) continue;
                platform.model.entity.card.BorrowedCard bc =
                        new platform.model.entity.card.BorrowedCard(ct, profileId);
                // Borrowed cards are owned by the player and keep the snapshot's card id and
                // level.
                bc.id = cs.CardId;
                bc.level = (sbyte) cs.Level;
                cards.Add(bc);
            }
            return new Deck(GameplayCards.ToGameplay(cards), tournamentId);
        }

        public void RecordTournamentGame(CallersBane.Gameplay.Game game, long tournamentId,
                int matchNo, int gameNo) {
            // 0 stands for no winner. The last argument passed on tells whether any turn was
            // played.
            int winner = game.Winner == null ? 0 : game.Winner.ProfileId;
            CallersBane.Server.Tournament.ITournamentGameHooks hooks = Tournaments().Games;
            if (hooks != null)
                hooks.GameEnded(tournamentId, matchNo, gameNo, game.GameId, winner, game.Turn > 0);
        }

        private static CallersBane.Server.Tournament.TournamentRegistry Tournaments() {
            return ServerContainer.GetContainer()
                    .GetComponent<CallersBane.Server.Tournament.TournamentRegistry>();
        }

        public void RecordCampaignBattle(long roadId, int battle, CampaignBattleResult result) {
            CallersBane.Server.Campaign.CampaignRegistry reg =
                    ServerContainer.GetContainer()
                            .GetComponent<CallersBane.Server.Campaign.CampaignRegistry>();
            CallersBane.Server.Campaign.ICampaignBattleHooks hooks = reg.Battles;
            // Nothing is recorded when no campaign battle hooks are registered.
            if (hooks != null) hooks.BattleEnded(roadId, battle, result);
        }

        public CallersBane.Gameplay.DeckEntity GetRandomLabDeck() {
            LabEntryEntity entry = LabService.GetRandomEntry();
            if (entry == null) return null;
            CustomDeckEntity d = CustomDeckEntity.FindById(entry.customDeckId);
            List<PlatformCard> cards = CustomDeckCardEntity.FindCards(d.Id());
            // The wrapper carries the lab entry's id and a null name, and it is not registered in
            // decks, so ValidateDeck and SetDeckInvalid cannot be used with it.
            CallersBane.Gameplay.DeckEntity deck = new CallersBane.Gameplay.DeckEntity(
                    entry.Id().Value, null, GameplayCards.ToGameplay(cards));
            return deck;
        }

        public AvatarEntity FindOrCreateAvatar(int profileId) {
            platform.model.entity.avatar.AvatarEntity a =
                    platform.model.entity.avatar.AvatarEntity.FindOrCreate(SeatProfile(profileId));
            // Unset avatar parts become 0.
            return new AvatarEntity(profileId, a.head.GetValueOrDefault(),
                    a.body.GetValueOrDefault(), a.leg.GetValueOrDefault(),
                    a.armBack.GetValueOrDefault(), a.armFront.GetValueOrDefault());
        }

        public AvatarEntity FindOutfit(int profileId, string name) {
            platform.model.entity.avatar.AvatarOutfitEntity o =
                    platform.model.entity.avatar.AvatarOutfitEntity.FindByName(name);
            // Returns null when no outfit has that name; the outfit is looked up by name only, not
            // per profile.
            return o == null ? null : new AvatarEntity(profileId, o.head.GetValueOrDefault(),
                    o.body.GetValueOrDefault(), o.leg.GetValueOrDefault(),
                    o.armBack.GetValueOrDefault(), o.armFront.GetValueOrDefault());
        }

        public IdolSetupEntity FindOrCreateIdolSetup(int profileId, IdolSetupEntity.IdolSetupType type) {
            platform.model.entity.idol.IdolSetupEntity s =
                    platform.model.entity.idol.IdolSetupEntity.FindOrCreate(SeatProfile(profileId),
                            (platform.model.entity.idol.IdolSetupEntity.IdolSetupType)
                                    Enum.Parse(typeof(platform.model.entity.idol.IdolSetupEntity.IdolSetupType),
                                            type.ToString()));
            // Null idol type entries become 0.
            return new IdolSetupEntity(profileId, type,
                    s.GetIdolTypes().Select(t => t.GetValueOrDefault()).ToList());
        }

        public string SetupPipeCode(int setupPipeId) {
            return platform.model.entity.setup.SetupPipeEntity.Find(setupPipeId).Code();
        }

        public string CustomGameName(int customGameId) {
            CustomGameEntity cg = CustomGameEntity.Find(customGameId);
            return cg == null ? null : cg.name;
        }

        public string TowerLevelName(int towerLevelId) {
            TowerLevelEntity t = TowerLevelEntity.Find(towerLevelId);
            return t == null ? null : t.Name();
        }

        public int? FindCustomGame(int authorProfileId, string level) {
            CustomGameEntity l = CustomGameEntity.Find(ProfileFor(authorProfileId), level);
            return l == null ? (int?) null : l.Id();
        }

        public bool HasWonCustomGame(int customGameId, int profileId) {
            return CustomGamesWonEntity.HasWon(customGameId, SeatProfile(profileId));
        }

        // gameplay

        public CallersBane.Gameplay.Rewards GetGoldRewards(CallersBane.Gameplay.Game game) {
            return GoldRewardService.GetRewards(game);
        }

        public CallersBane.Gameplay.Rewards GetGoldRewards(CallersBane.Gameplay.Game game, CallersBane.Gameplay.Game.GameType rewardType) {
            return GoldRewardService.GetRewards(game, rewardType);
        }

        public int GetGold(int profileId) {
            // FindOrCreate means that reading gold can create a ProfileData record for a profile
            // that has none.
            return ProfileData.FindOrCreate(SeatProfile(profileId)).GetGold();
        }

        public void AddGold(int profileId, int amount) {
            TransactionService.AddGold(SeatProfile(profileId), amount);
        }

        public void SubGold(int profileId, int amount) {
            TransactionService.SubGold(SeatProfile(profileId), amount);
        }

        public void PostChat(string from, string text, params int[] profileIds) {
            // Each recipient id is resolved through SeatProfile before posting.
            platform.model.entity.Profile[] profiles = profileIds.Select(id => SeatProfile(id)).ToArray();
            MessageCenter.Post(new GameChatMessage(from, text), profiles);
        }

        public List<CallersBane.Gameplay.Card> GiveCards(int count, int profileId,
                CallersBane.Gameplay.CardType type, bool tradable) {
            CardType ct = CardType.Find((short) type.Id);
            // Cards are created and saved first, then converted back, so the returned gameplay
            // cards carry the new ids.
            return GameplayCards.ToGameplay(CardCreationUtil.GiveCardsAndSave(count, SeatProfile(profileId), ct, tradable));
        }

        public int JoinedCount(CallersBane.Gameplay.Game game) {
            return Game.Of(game).Joined().Count;
        }

        public int[] KillAdventureEncounter(int winnerProfileId) {
            adventure.Adventure adventure = AdventureService.GetAdventure(SeatProfile(winnerProfileId));
            // An adventure game without an adventure, or without an encounter, is treated as a
            // system error.
            if (adventure == null) throw new platform.util.SystemException("An adventure match ended but couldn't find the adventure.");
            platform.model.entity.adventure.AdventureMobEntity encounter = adventure.FindEncounter();
            if (encounter == null) throw new platform.util.SystemException("An adventure match ended but couldn't find the encounter.");
            // The encounter is marked killed on the adventure's current turn and saved. The result
            // is the mob type's minimum and maximum gold reward, in that order.
            encounter.SetKilled(adventure.Turn());
            encounter.Save();
            platform.model.entity.adventure.AdventureMobTypeEntity type
                    = AdventureMobTypeService.Get(encounter.MobTypeId());
            return new int[] { type.minGoldReward, type.maxGoldReward };
        }

        public object HandleLimitedGameEnd(CallersBane.Gameplay.Game game,
                CallersBane.Gameplay.Player player) {
            return LimitedService.HandleGameEnd(game, player);
        }

        public void PostMessage(object message, CallersBane.Gameplay.Player player) {
            // The message must be a platform Message; any other object fails the cast with
            // InvalidCastException.
            MessageCenter.Post((platform.message.Message) message, Game.Of(player.Game).PlayerFor(player));
        }

        public void RecordLabResult(long labEntryId, bool winnerIsLabDeck) {
            LabEntryEntity entry = LabEntryEntity.Find(labEntryId);
            // A win only bumps the counter and returns, so retirement is never checked on a win.
            if (winnerIsLabDeck) {
                entry.wins = entry.wins + 1;
                return;
            }
            entry.losses = entry.losses + 1;
            int? losses = entry.losses;
            // Example: with lab_remove_after_num_losses at 3, the loss that takes losses from 2 to
            // 3 retires the entry.
            if (losses >= VarEntity.Get("lab_remove_after_num_losses").AsInt()) {
                LabService.RetireEntry(platform.model.entity.Profile.FindById(entry.profileId), entry);
            }
        }

        public bool IsTowerLevelCompleted(int profileId, int levelId) {
            return TowerUnlockEntity.IsCompleted(SeatProfile(profileId), levelId);
        }

        public CallersBane.Gameplay.TowerLevel FindTowerLevel(int levelId) {
            TowerLevelEntity l = TowerLevelEntity.Find(levelId);
            // Unknown ids give null. A missing setup pipe id becomes 0, and the level type is
            // mapped across enums by name.
            return l == null ? null : new CallersBane.Gameplay.TowerLevel {
                Id = l.Id().Value,
                SetupPipeId = l.SetupPipeId().GetValueOrDefault(),
                Name = l.Name(),
                Type = (CallersBane.Gameplay.TowerLevel.LevelType) Enum.Parse(typeof(
                        CallersBane.Gameplay.TowerLevel.LevelType), l.GetType_().ToString()),
                LevelDifficulty = l.LevelDifficulty().ToString()
            };
        }

        public void UnlockTowerLevel(int profileId, CallersBane.Gameplay.TowerLevel level) {
            platform.model.entity.Profile profile = SeatProfile(profileId);
            // The unlock is saved before the completed trials are counted, so the count is taken
            // after this level is recorded.
            new TowerUnlockEntity(profile, level.Id).Save();
            TowerLevelEntity l = TowerLevelEntity.Find(level.Id);
            // Trials report the count of completed trials and dailies report the level difficulty;
            // other level types award nothing here.
            if (l.GetType_() == TowerLevelEntity.Type.TRIAL) {
                Achievements.TrailComplete(profile, TowerUnlockEntity.CountCompletedTrials(profile));
            } else if (l.GetType_() == TowerLevelEntity.Type.DAILY) {
                Achievements.DailyComplete(profile, l.LevelDifficulty());
            }
        }
    }

}
