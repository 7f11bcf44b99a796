/*
 * Holds the tournament configuration with its defaults and builds it from a key lookup, where each
 * key is Prefix followed by the setting's name. From starts from the defaults and overrides each
 * value whose property is not blank. It then rejects combinations that cannot work: check-in
 * longer than sign-up, even series lengths, a turn under one second, or fewer than two players.
 * Malformed values surface as a FormatException that names the property.
 */
using System;
using System.Globalization;

namespace CallersBane.Server.Tournament;

/// <summary>
/// The tournament's settings, read from properties named with the "tournament." prefix.
/// </summary>
public sealed class TournamentSettings
{
    public const string Prefix = "tournament.";

    public DayOfWeek Day { get; set; } = DayOfWeek.Sunday;
    public TimeSpan Time { get; set; } = TimeSpan.Zero;
    /// <summary>
    /// The default is a fixed UTC+10:00 offset with no daylight saving.
    /// </summary>
    public TimeZoneInfo Zone { get; set; } = ParseZone("+10:00");
    public int SignupMinutes { get; set; } = 60;
    public int CheckinMinutes { get; set; } = 10;
    public int MinPlayers { get; set; } = 4;
    public int ReadySeconds { get; set; } = 300;
    public int JoinSeconds { get; set; } = 120;
    /// <summary>
    /// Must be odd, as must FinalBestOf; From enforces this.
    /// </summary>
    public int BestOf { get; set; } = 3;
    public int FinalBestOf { get; set; } = 5;
    public int MinDeck { get; set; } = 50;
    public int MaxSideboard { get; set; } = 10;
    public int CopyLimit { get; set; } = 3;
    public int EntryFee { get; set; } = 500;
    /// <summary>Ranked wins needed before a player may enter. Zero for everyone.</summary>
    public int MinRankedWins { get; set; } = 1;
    public int TurnSeconds { get; set; } = 45;
    public int BankSeconds { get; set; } = 120;

    public static TournamentSettings From(Func<string, string> get)
    {
        if (get == null)
            throw new ArgumentNullException(nameof(get));
        var settings = new TournamentSettings();
        string v;
        // Day, time and zone are replaced only when given; each integer falls back to its current
        // value through Int.
        if ((v = Value(get, "day")) != null) settings.Day = ParseDay(v);
        if ((v = Value(get, "time")) != null) settings.Time = ParseTime(v);
        if ((v = Value(get, "zone")) != null) settings.Zone = ParseZone(v);
        settings.SignupMinutes = Int(get, "signupMinutes", settings.SignupMinutes);
        settings.CheckinMinutes = Int(get, "checkinMinutes", settings.CheckinMinutes);
        settings.MinPlayers = Int(get, "minPlayers", settings.MinPlayers);
        settings.ReadySeconds = Int(get, "readySeconds", settings.ReadySeconds);
        settings.JoinSeconds = Int(get, "joinSeconds", settings.JoinSeconds);
        settings.BestOf = Int(get, "bestOf", settings.BestOf);
        settings.FinalBestOf = Int(get, "finalBestOf", settings.FinalBestOf);
        settings.MinDeck = Int(get, "minDeck", settings.MinDeck);
        settings.MaxSideboard = Int(get, "maxSideboard", settings.MaxSideboard);
        settings.CopyLimit = Int(get, "copyLimit", settings.CopyLimit);
        settings.EntryFee = Int(get, "entryFee", settings.EntryFee);
        settings.MinRankedWins = Int(get, "minRankedWins", settings.MinRankedWins);
        settings.TurnSeconds = Int(get, "turnSeconds", settings.TurnSeconds);
        settings.BankSeconds = Int(get, "bankSeconds", settings.BankSeconds);
        // A zero check-in passes, as does one equal to sign-up.
        if (settings.CheckinMinutes > settings.SignupMinutes)
            throw new FormatException("tournament.checkinMinutes is longer than tournament.signupMinutes");
        if (settings.BestOf % 2 == 0 || settings.FinalBestOf % 2 == 0)
            throw new FormatException("tournament.bestOf and tournament.finalBestOf must be odd");
        if (settings.TurnSeconds < 1)
            throw new FormatException("tournament.turnSeconds must be at least 1");
        if (settings.MinPlayers < 2)
            throw new FormatException("tournament.minPlayers must be at least 2");
        return settings;
    }

    /// <summary>A zone written as an offset, hh:mm with an optional sign, or as UTC, or as a zone this machine knows.</summary>
    public static TimeZoneInfo ParseZone(string text)
    {
        // Null becomes empty; UTC and Z match in any case.
        string v = (text ?? "").Trim();
        if (v.Equals("UTC", StringComparison.OrdinalIgnoreCase) || v.Equals("Z", StringComparison.OrdinalIgnoreCase))
            return TimeZoneInfo.Utc;
        // "+10:00" gives 10 hours named "UTC+10:00". "-03:30" parses as 03:30 and is negated to
        // −3:30, and Duration makes the value positive again for the name "UTC-03:30".
        if (v.Length > 1 && (v[0] == '+' || v[0] == '-'))
        {
            var offset = ParseTime(v.Substring(1));
            if (v[0] == '-')
                offset = offset.Negate();
            string name = "UTC" + v[0] + offset.Duration().ToString("hh\\:mm", CultureInfo.InvariantCulture);
            // A custom zone with no adjustment rules keeps its offset all year.
            return TimeZoneInfo.CreateCustomTimeZone(name, offset, name, name);
        }
        try
        {
            // Any other text is looked up as a zone id on this machine, and zone ids differ
            // between operating systems.
            return TimeZoneInfo.FindSystemTimeZoneById(v);
        }
        catch (TimeZoneNotFoundException e)
        {
            throw new FormatException($"tournament.zone: unknown time zone '{text}' (use an offset such as +10:00)", e);
        }
        catch (InvalidTimeZoneException e)
        {
            throw new FormatException($"tournament.zone: invalid time zone '{text}'", e);
        }
    }

    // ------------------------------------------------------------ property parsing

    private static string Value(Func<string, string> get, string name)
    {
        // Missing or blank values count as absent; others are trimmed.
        string v = get(Prefix + name);
        return string.IsNullOrWhiteSpace(v) ? null : v.Trim();
    }

    private static int Int(Func<string, string> get, string name, int fallback)
    {
        string v = Value(get, name);
        if (v == null)
            return fallback;
        // Negative numbers are refused, so every integer setting is at least 0.
        if (!int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) || n < 0)
            throw new FormatException($"{Prefix}{name}: not a whole number of at least 0: '{v}'");
        return n;
    }

    private static DayOfWeek ParseDay(string v)
    {
        // Full English day names or their first three letters match in any case, as in "Sun" or
        // "sunday".
        foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            if (day.ToString().Equals(v, StringComparison.OrdinalIgnoreCase)
                || day.ToString().Substring(0, 3).Equals(v, StringComparison.OrdinalIgnoreCase))
                return day;
        throw new FormatException($"tournament.day: not a day of the week: '{v}'");
    }

    private static TimeSpan ParseTime(string v)
    {
        var parts = v.Split(':');
        // NumberStyles.None rejects signs and spaces. Hours run from 0 to 23 and minutes from 0 to
        // 59, so "24:00" and "9:5:0" fail while "9:5" gives 09:05.
        if (parts.Length == 2
            && int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out int h)
            && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int m)
            && h < 24 && m < 60)
            return new TimeSpan(h, m, 0);
        throw new FormatException($"tournament.time: not a time of day (hh:mm): '{v}'");
    }
}
