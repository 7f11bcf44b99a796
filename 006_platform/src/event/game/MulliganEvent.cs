/*
 * Game event naming the player who took a mulligan; its stats data holds only that player's
 * profile id.
 */
#pragma warning disable
using com.google.gson;


namespace @event.game;

public class MulliganEvent : GameEvent
{
    public readonly battle.Player player;

    public MulliganEvent(battle.Game game, battle.Player player) : base(game) => this.player = player;

    protected override JsonObject GetStatsData()
    {
        var jsonObject = new JsonObject();
        jsonObject.AddProperty("profileId", player.profile.Id());
        return jsonObject;
    }
}
