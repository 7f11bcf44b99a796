using java.lang;
using api;
using com.google.gson;

namespace api.handler {
class Player {
  internal Player() {
  }

  /// <summary>
  /// Echoes the name captured from the path back as a JSON string.
  /// </summary>
  [Mount("player/{name}/info")]
  internal static JsonElement Info(Parameters p) {
    return new JsonPrimitive(p.Get("name"));
  }

  [Mount("player/{name}/decks")]
  internal static JsonElement Decks(Parameters p) {
    return null;
  }
}
}
