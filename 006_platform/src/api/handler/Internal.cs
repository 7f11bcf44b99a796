using System;
using api;
using java.lang;
using java.util;
using platform.model.entity;
namespace api.handler {
class Internal {
  internal Internal() {
  }

  /// <summary>
  /// Returns null, so any call to this route ends in an exception.
  /// </summary>
  [Mount("internal/{profile1}/{profile2}")]
  internal static String StartGame(Parameters p) {
    return null;
  }
}
}
