using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Client.Expansion.Tournament
{
  /// <summary>
  /// One caption-and-value pair for the screen's facts list, plus whether the value is a prize
  /// amount and whether it has gone urgent.
  /// </summary>
  public sealed class TournamentFact
  {
    public TournamentFact(string caption, string value, bool gold = false, bool urgent = false)
    {
      Caption = caption;
      Value = value;
      Gold = gold;
      Urgent = urgent;
    }

    public string Caption { get; }
    public string Value { get; }
    /// <summary>Drawn in the prize accent.</summary>
    public bool Gold { get; }
    /// <summary>Drawn in the warning accent: the moment of decision is near.</summary>
    public bool Urgent { get; }
  }

  /// <summary>
  /// The facts shown for the tournament in each of its phases.
  /// </summary>
  public static class TournamentFacts
  {
    /// <summary>Under five minutes the value reads in the warning accent.</summary>
    public const long UrgentSeconds = 300;

    public static List<TournamentFact> For(TournamentModel model, float now)
    {
      if (model == null) throw new ArgumentNullException("model");
      var s = model.State;
      var facts = new List<TournamentFact>();
      // Before any state has arrived, the list is empty.
      if (s == null) return facts;
      switch (s.state)
      {
        case "SIGNUP":
          facts.Add(Countdown("Check-in opens in", model.SecondsUntil(s.checkinAt, now), false));
          facts.Add(new TournamentFact("Signed up", s.entrants.ToString()));
          facts.Add(Entry(s));
          AddPool(facts, s);
          facts.Add(new TournamentFact("Starts", LocalStart(s)));
          break;
        case "CHECKIN":
          // Only the check-in countdown can turn urgent.
          facts.Add(Countdown("Starts in", model.SecondsUntil(s.startsAt, now), true));
          facts.Add(new TournamentFact("Checked in", s.checkedIn + " of " + s.entrants));
          facts.Add(Entry(s));
          AddPool(facts, s);
          break;
        case "RUNNING":
          facts.Add(new TournamentFact("Now playing", CurrentRound(model)));
          facts.Add(new TournamentFact("Players", s.checkedIn.ToString()));
          AddPool(facts, s);
          break;
        default:
          // A start time of 0 or less means no tournament has been scheduled.
          if (s.startsAt <= 0)
          {
            facts.Add(new TournamentFact("Next tournament", "not scheduled"));
            break;
          }
          facts.Add(Countdown("Next one in", model.SecondsUntil(s.startsAt, now), false));
          facts.Add(Countdown("Sign-up opens in", model.SecondsUntil(s.signupAt, now), false));
          facts.Add(new TournamentFact("Starts", LocalStart(s)));
          facts.Add(Entry(s));
          break;
      }
      return facts;
    }

    /// <summary>The start of the upcoming one, in local time.</summary>
    public static string LocalStart(TournamentState s)
    {
      if (s == null || s.startsAt <= 0) return "-";
      // startsAt is in Unix milliseconds and is shown as weekday and time, for example "Friday
      // 19:00".
      return DateTimeOffset.FromUnixTimeMilliseconds(s.startsAt).ToLocalTime().DateTime.ToString("dddd HH:mm");
    }

    /// <summary>The earliest round that still has a game in it, named as the bracket names it.</summary>
    public static string CurrentRound(TournamentModel model)
    {
      var matches = model.State?.matches;
      if (matches == null || matches.Length == 0) return "-";
      // The lowest round with a match not yet DONE. When every match is done, it falls back to the
      // last round.
      var waiting = matches
        .Where(m => m.state != "DONE").OrderBy(m => m.round).FirstOrDefault();
      return model.RoundName(waiting == null ? model.Rounds : waiting.round);
    }

    private static TournamentFact Countdown(string caption, long seconds, bool canBeUrgent) =>
      new TournamentFact(caption, TournamentModel.Clock(seconds), false, canBeUrgent && seconds < UrgentSeconds);

    private static TournamentFact Entry(TournamentState s)
    {
      // A fee of zero or less reads as "free".
      return s.entryFee <= 0 ? new TournamentFact("Entry", "free") :
        new TournamentFact("Entry", s.entryFee.ToString(), true);
    }

    private static void AddPool(List<TournamentFact> facts, TournamentState s)
    {
      if (s.pool > 0) facts.Add(new TournamentFact("Prize pool", s.pool.ToString(), true));
    }
  }
}
