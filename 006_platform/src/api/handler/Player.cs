/*
 * Player endpoints. The info endpoint echoes the name from the path. The decks endpoint looks the
 * player up and returns an error object if no one has that name. Route.Invoke turns either
 * JsonElement into its JSON text.
 */
using java.lang;
using api;
using com.google.gson;
using platform.model.entity.deck;

namespace api.handler {
class Player {
  internal Player() {
  }

  [Mount("player/{name}/info")]
  internal static JsonElement Info(Parameters p) {
    // The name is not checked against any profile.
    return new JsonPrimitive(p.Get("name"));
  }

  /// <summary>
  /// The named player's decks, as the deck list message gives them.
  /// </summary>
  [Mount("player/{name}/decks")]
  internal static JsonElement Decks(Parameters p) {
    platform.model.entity.Profile profile = platform.model.entity.Profile.FindByName(p.Get("name"));
    if (profile == null) {
      JsonObject o = new JsonObject();
      o.AddProperty("error", "No player named " + p.Get("name"));
      return o;
    }
    return platform.message.JsonMessageEncoder.Gson().ToJsonTree(DeckEntity.FindDeckInfoFor(profile));
  }
}
}
