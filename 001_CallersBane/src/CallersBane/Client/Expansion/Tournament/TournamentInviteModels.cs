namespace CallersBane.Client.Expansion.Tournament
{
  /// <summary>One match on the bracket.</summary>
  public class TournamentMatch
  {
    public int id;
    public int round;
    public string[] players;
    /// <summary>Parallel to players.</summary>
    public int[] wins;
    public int bestOf;
    public int gameNo;
    public string state;
    public long gameId;
    public string winner;
    public long readyBy;
  }

  /// <summary>The player's own part in the tournament.</summary>
  public class TournamentMe
  {
    public bool signedUp;
    public bool checkedIn;
    public string requirement;
    public string deckName;
    public int match;
    public string opponent;
    /// <summary>When the player has to be ready by; 0 while there is nothing to do.</summary>
    public long readyBy;
    public bool ready;
    public bool opponentReady;
    public int gameNo;
    public int wins;
    public int losses;
    public bool startsFirst;
    public bool canSwap;
    public bool eliminated;
    public int place;
    public int prize;
    /// <summary>
    /// Null while no deck is checked in; Passed uses this to leave the locked view.
    /// </summary>
    public Card[] deck;
    public Card[] sideboard;
  }

}
