using UnityEngine;

namespace CallersBane.Client.Expansion.Tournament
{
  /// <summary>
  /// The few places elsewhere in the client that behave differently for a tournament call in here.
  /// </summary>
  public static class TournamentHooks
  {
    /// <summary>The client's tournament hub, or null when there is none.</summary>
    public static TournamentHub Hub
    {
      get
      {
        var hub = App.Tournaments;
        // Unity's overloaded comparison makes a destroyed hub compare equal to null; this hands
        // back a real null in that case.
        return hub != null ? hub : null;
      }
    }

    /// <summary>Whether this game is one of the tournament's own.</summary>
    public static bool IsTournamentGame(long gameId)
    {
      var hub = Hub;
      return hub != null && hub.Model.IsTournamentGame(gameId);
    }

    /// <summary>What this game is called where it names itself to the player.</summary>
    public static string GameTypeName(GameType type, long gameId)
    {
      var hub = Hub;
      // Without a hub or a tournament label, the game type's own name is used.
      return (hub == null ? null : hub.Model.GameLabel(gameId)) ?? type.getString();
    }

    /// <summary>What the Tournament button does.</summary>
    public static void OpenPanel()
    {
      var hub = Hub;
      if (hub != null) hub.OpenPanel();
    }

    /// <summary>
    /// The tournament's deck builder for this run of the deck builder scene, or null when the
    /// run is not a tournament's.
    /// </summary>
    public static TournamentDeckBuilder TakeDeckBuilder()
    {
      var hub = Hub;
      return hub == null ? null : hub.TakeDeckBuilder();
    }

    /// <summary>
    /// Puts the necklace from the avatar info on the avatar; without info, the default one.
    /// </summary>
    public static void WearNecklace(Avatar avatar, AvatarInfoDeserializer info)
    {
      if (avatar == null) return;
      // A null necklace gives the default one.
      avatar.SetNecklace(info == null ? null : info.necklace);
    }
  }
}
