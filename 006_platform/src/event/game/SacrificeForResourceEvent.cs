/*
 * Records a sacrifice for a resource: the active player, the card, the chosen resource type and a
 * resource snapshot. The public snapshot is read by AchievementConsumer, and the stats data adds
 * the resource type's name to the profile and card ids.
 */
#pragma warning disable
using com.google.gson;
using CallersBane.Gameplay;


namespace @event.game;

public class SacrificeForResourceEvent : GameEvent
{
    public readonly battle.Player   player;
    public readonly Card            card;
    public readonly ResourceType    resourceType;
    public readonly StatsResources  resources;

    public SacrificeForResourceEvent(battle.Game game, Card card, ResourceType resourceType) : base(game)
    {
        // Like the cards variant, the player is whoever is active when the event is built.
        player        = game.ActivePlayer();
        this.card     = card;
        this.resourceType = resourceType;
        // AchievementConsumer reads the max part of this snapshot when it handles this event.
        resources     = new StatsResources(player.resourcesAvailable, player.resourcesOutput);
    }

    protected override JsonObject GetStatsData()
    {
        var jsonObject = new JsonObject();
        jsonObject.AddProperty("profileId", player.profile.Id());
        jsonObject.AddProperty("cardId", CardId(card));
        jsonObject.AddProperty("resourceType", resourceType.ToString());
        jsonObject.Add("resources", resources.GetStatsData());
        return jsonObject;
    }
}
