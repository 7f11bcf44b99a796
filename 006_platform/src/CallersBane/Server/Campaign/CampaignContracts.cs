/*
 * Declares the contracts the campaign code relies on. These cover a hook for ended battles,
 * starting, rejoining, querying and conceding battles, player gold and contract rewards, and
 * storage of roads and campaign records. It also declares enums for beat triggers, place kinds,
 * road effects, road statuses and stop kinds. Every enum member has an explicit number, so stored
 * values keep their meaning if members are reordered.
 */
using CallersBane.Gameplay;

namespace CallersBane.Server.Campaign
{
    public enum BeatTrigger
    {
        Start = 0,
        Arrive = 1,
        Win = 2,
        Clock = 3
    }

    public interface ICampaignBattleHooks
    {
        /// <summary>
        /// The battle is identified by the road id together with an int.
        /// </summary>
        void BattleEnded(long roadId, int battle, CampaignBattleResult result);
    }

    public interface ICampaignGames
    {
        BattleTicket Start(int profileId, string code);
        BattleTicket Rejoin(int profileId);
        RunningBattle Running(int profileId);
        bool Concede(int profileId);
    }

    public interface ICampaignPlayers
    {
        void GiveGold(int profileId, int amount);
        void ContractFulfilled(int profileId, int fulfilled);
        bool IsInTournamentMatch(int profileId);
    }

    public interface ICampaignStore
    {
        bool Available { get; }
        Road FindOpen(int profileId);
        Road Find(long roadId);
        Road LastClosed(int profileId);
        void Insert(Road road);
        void Update(Road road);
        /// <summary>
        /// Close takes the road id and the current time.
        /// </summary>
        void Close(long roadId, long now);
        CampaignRecord Record(int profileId);
        void Commit();
    }

    public enum PlaceKind
    {
        Home = 0,
        City = 1,
        Town = 2,
        Stronghold = 3,
        Site = 4,
        Secret = 5
    }

    public enum RoadEffectKind
    {
        Gold = 0,
        Mend = 1,
        Damage = 2,
        DamageIdol = 3,
        Scroll = 4,
        RandomScroll = 5,
        Relic = 6,
        Chance = 7,
        Flag = 8,
        Unflag = 9,
        Ally = 10,
        Enemy = 11,
        Owner = 12,
        Reveal = 13,
        Goal = 14,
        Note = 15,
        Fight = 16,
        Battle = 17,
        Ending = 18,
        Transform = 19,
        GiveRelic = 20
    }

    public enum RoadStatus
    {
        MAP = 0,
        STOP = 1,
        FIGHT = 2,
        PICK = 3,
        STORY = 4,
        GIFT = 5,
        TITHE = 6,
        WON = 7,
        LOST = 8,
        ABANDONED = 9
    }

    public enum StopKind
    {
        Battle = 0,
        Elite = 1,
        Camp = 2,
        Merchant = 3,
        Tavern = 4,
        Event = 5,
        Town = 6,
        Legend = 7,
        Final = 8,
        Roamer = 9,
        Story = 10
    }
}
