namespace CallersBane.Server.Campaign;

public static partial class CampaignContentValidator
{
    private sealed partial class Checker
    {
        /// <summary>world.json: the scrolls each place holds, each road's tiles, and where roads meet.</summary>
        public void World()
        {
            var world = content.World;
            if (world == null) return;
            foreach (var place in world.Places)
                foreach (var name in place.Scrolls) Card("world.json " + place.Id, name);
            foreach (var road in world.Roads) Road(world, road);
            Meetings(world);
        }
    }
}
