using System;
using java.lang;
using api;
using com.google.gson;
using CardType = platform.model.entity.card.CardType;

namespace api.handler {
class Card {
  internal Card() {
  }

  /// <summary>
  /// The card type of that id, as the card types message gives it.
  /// </summary>
  [Mount("card/{id}")]
  internal static String Info(Parameters p) {
    CardType cardType = CardType.Find(JavaNumbers.ParseShort(p.Get("id")));
    if (cardType == null) {
      JsonObject o = new JsonObject();
      o.AddProperty("error", "No card type with id " + p.Get("id"));
      return o.ToString();
    }
    return platform.message.JsonMessageEncoder.Gson().ToJson(cardType);
  }
}
}
