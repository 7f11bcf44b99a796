using System;
using java.lang;
using api;

namespace api.handler {
class Card {
  internal Card() {
  }

  /// <summary>
  /// Returns null, so any call to this route ends in an exception.
  /// </summary>
  [Mount("card/{id}")]
  internal static String Info(Parameters p) {
    return null;
  }
}
}
