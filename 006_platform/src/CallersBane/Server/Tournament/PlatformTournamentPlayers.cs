/*
 * Adapts the platform's profiles, registries, gold transactions, decks and cards to the tournament
 * code, keyed by profile id. Lookups give null or 0 when nothing matches. After either gold
 * method, an online player is sent fresh profile data.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using battle;
using platform.model.entity;
using platform.model.entity.card;
using platform.model.entity.deck;
using platform.model.entity.vars;
using platform.service;
using platform.service.relay;

namespace CallersBane.Server.Tournament
{
    public sealed class PlatformTournamentPlayers : ITournamentPlayers
    {
        public string Name(int profileId)
        {
            // Null when no profile has this id; Tell relies on that to skip unknown players.
            return Profile.FindById(profileId)?.name;
        }

        public int IdOf(string name)
        {
            // Matches the name without regard to case and gives 0 when no profile has it.
            return Profile.FindByNameIgnoreCase(name)?.Id() ?? 0;
        }

        public bool IsOnline(int profileId)
        {
            return UserRegistry.ProfileFor(profileId) != null;
        }

        public bool IsInGame(int profileId)
        {
            var game = GameRegistry.GameFor(profileId);
            return game != null && !game.IsGameOver();
        }

        public int RankedWins(int profileId)
        {
            return GamePlayerStat.GamesWon(Profile.FindById(profileId), Game.GameType.MP_RANKED);
        }

        public int Gold(int profileId)
        {
            return ProfileData.FindOrCreate(Profile.FindById(profileId)).gold;
        }

        public void TakeGold(int profileId, int amount)
        {
            var owner = Profile.FindById(profileId);
            TransactionService.SubGold(owner, amount);
            // After the change, an online player is sent the new profile data so the shown gold
            // matches.
            ShowGold(owner);
        }

        public void GiveGold(int profileId, int amount)
        {
            var owner = Profile.FindById(profileId);
            TransactionService.AddGold(owner, amount);
            ShowGold(owner);
        }

        public List<CardSnapshot> DeckCards(int profileId, string deckName)
        {
            var deck = DeckEntity.FindFor(Profile.FindById(profileId), deckName);
            // Null when the profile has no deck of that name, unlike an empty list for a deck
            // without cards.
            return deck == null ? null : deck.GetCards().Select(Snapshot).ToList();
        }

        public List<CardSnapshot> OwnedCards(int profileId, System.Collections.Generic.IEnumerable<long> cardIds)
        {
            var ids = cardIds.ToList();
            // An empty id list returns an empty list at once without asking the card store.
            if (ids.Count == 0) return new List<CardSnapshot>();
            // Only cards of this owner among the given ids are returned, and cards whose type is
            // not available are dropped.
            return Card.FindCardsByOwner(ids, Profile.FindById(profileId))
                .Where(c => c.type.available)
                .Select(Snapshot).ToList();
        }

        public string TypeName(int typeId)
        {
            // An unknown type falls back to its number written with invariant digits, e.g. 42
            // becomes "42".
            return CardType.Find((short)typeId)?.name ?? typeId.ToString(CultureInfo.InvariantCulture);
        }

        public void Tell(int profileId, string text)
        {
            var name = Name(profileId);
            if (name != null) platform.message.chat.Whisper.SystemWhisper(name, text);
        }

        public void Announce(string text)
        {
            RelayService.PostToGameAndLobbies(new platform.message.server.AnnounceMessage(text));
        }

        private static CardSnapshot Snapshot(Card c)
        {
            return new CardSnapshot(c.Id().Value, c.type.Id().Value, c.level);
        }

        /// <summary>Sends the player's profile data again when the player is online</summary>
        private static void ShowGold(Profile p)
        {
            var online = UserRegistry.ProfileFor(p.Id());
            if (online != null) MessageCenter.Post(new platform.message.profile.ProfileDataInfo(online), online);
        }
    }
}
