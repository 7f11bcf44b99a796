using System;
using api;
using java.lang;
using java.util;
using platform.model.entity;
using com.google.gson;
using platform.model.entity.deck;
using platform.service;
namespace api.handler {
class Internal {
  internal Internal() {
  }

  /// <summary>
  /// Starts a game between the two signed-in profiles, each with its newest deck, as a challenge
  /// of profile1 accepted by profile2; answers the game started or why not.
  /// </summary>
  [Mount("internal/{profile1}/{profile2}")]
  internal static String StartGame(Parameters p) {
    Profile profile1 = UserRegistry.ProfileByName(p.Get("profile1")), profile2 = UserRegistry.ProfileByName(p.Get("profile2"));
    JsonObject o = new JsonObject();
    if (profile1 == null || profile2 == null || profile1.Equals(profile2)) {
      o.AddProperty("error", "Two different signed-in profiles are needed");
      return o.ToString();
    }
    try {
      String deck1 = DeckEntity.FindDeckInfoFor(profile1)[0].name, deck2 = DeckEntity.FindDeckInfoFor(profile2)[0].name;
      ChallengeService.CreateChallenge(profile1, profile2, deck1, null, null);
      String error = ChallengeService.AcceptChallenge(profile1, profile2, deck2);
      if (error.Length == 0) {
        o.AddProperty("started", profile1.name + " vs " + profile2.name);
      } else {
        o.AddProperty("error", error);
      }
    } catch (platform.util.IllegalActionException e) {
      o.AddProperty("error", e.Message);
    }
    return o.ToString();
  }
}
}
