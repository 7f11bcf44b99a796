/*
 * Records a sacrifice for cards, along with the sacrificing player and a resource snapshot. Its
 * stats data holds the profile id, card id, and available and max resources.
 */
#pragma warning disable
using com.google.gson;
using CallersBane.Gameplay;


namespace @event.game;

public class SacrificeForCardsEvent : GameEvent
{
    public readonly battle.Player player;
    public readonly Card sacrificed;
    readonly StatsResources resources;

    public SacrificeForCardsEvent(battle.Game game, Card sacrificed) : base(game)
    {
        // The player is taken to be whoever is active when the event is created, so the event must
        // be built during that player's turn.
        player        = game.ActivePlayer();
        this.sacrificed = sacrificed;
        // The snapshot is built when the event is created, so it reflects resources at that
        // moment.
        resources     = new StatsResources(player.resourcesAvailable, player.resourcesOutput);
    }

    protected override JsonObject GetStatsData()
    {
        var jsonObject = new JsonObject();
        jsonObject.AddProperty("profileId", player.profile.Id());
        jsonObject.AddProperty("cardId", CardId(sacrificed));
        jsonObject.Add("resources", resources.GetStatsData());
        return jsonObject;
    }
}
