/*
 * Holds available and max resources for stats logging and writes them as JSON with one numeric
 * property per resource type.
 */
#pragma warning disable
using com.google.gson;
using CallersBane.Gameplay;


namespace @event.game;

public class StatsResources
{
    public readonly Resources available;
    public readonly Resources max;

    public StatsResources(Resources available, Resources max)
    {
        // Builds new Resources objects from the arguments instead of keeping the caller's
        // references.
        this.available = new Resources(available);
        this.max       = new Resources(max);
    }

    public JsonObject GetStatsData()
    {
        var jsonObject = new JsonObject();
        jsonObject.Add("available", ToJson(available));
        jsonObject.Add("max", ToJson(max));
        return jsonObject;
    }

    /// <summary>
    /// Writes every type in ResourceTypes.All, including zeros, named by each type's ToString.
    /// </summary>
    public static JsonObject ToJson(Resources r)
    {
        var jsonObject = new JsonObject();
        foreach (var type in ResourceTypes.All)
            jsonObject.AddProperty(type.ToString(), r.Get(type));
        return jsonObject;
    }
}
