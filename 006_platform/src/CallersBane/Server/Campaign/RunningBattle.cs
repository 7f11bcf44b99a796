/*
 * Names a battle in progress by road id and battle number; a road id of zero never matches.
 */
namespace CallersBane.Server.Campaign
{
    public sealed class RunningBattle
    {
        public RunningBattle(long roadId, int battle) => (RoadId, Battle) = (roadId, battle);

        public long RoadId { get; }

        public int Battle { get; }

        public bool IsRoadBattle(long roadId, int battle) => RoadId != 0 && RoadId == roadId && Battle == battle;
    }
}
