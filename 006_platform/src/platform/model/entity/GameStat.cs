/*
 * Stores one row per game with both profiles, game type, server, an optional custom-game id and a
 * timestamp, under a generated id that GamePlayerStat.GamesWon matches against its gameId. The
 * static queries count a profile's games from either side, find the latest game by highest id, and
 * decide whether the daily unranked multiplayer reward is still open.
 */
using System;
using battle;
using CallersBane.Server.Tournament;
using javax.persistence;
using platform.util;
using java.util;

namespace platform.model.entity {
  [Entity]
  [Table("game_stats")]
  public class GameStat : BaseEntity<long?> {
    [Id] [GeneratedValue]
    internal long? id;

    [Column("white_profile_id")]
    public int? whiteProfileId;

    [Column("black_profile_id")]
    public int? blackProfileId;

    [Enumerated(EnumType.STRING)]
    [Column("game_type")]
    Game.GameType? gameType;

    [Temporal(TemporalType.TIMESTAMP)]
    Calendar ts;

    [Column("server_id")]
    public String serverId;

    [Column("custom_game_id")]
    public int? customGameId;

    static Dao<GameStat, long?> dao = new Dao<GameStat, long?>();

    public static GameStat Find( long gameId ) {
      return dao.FindById(gameId);
    }

    /// <summary>
    /// Counts games where the profile played either white or black.
    /// </summary>
    public static int GamesPlayed(Profile p) {
      return CheckedCast(dao.Query()
        .Where(r => Sql.Eq(r["whiteProfileId"], p.Id()) || Sql.Eq(r["blackProfileId"], p.Id()))
        .Count());
    }

    /// <summary>
    /// The highest id is taken as the most recent game; returns null when the profile has none.
    /// </summary>
    public static GameStat LastGamePlayed(Profile p) {
      var lastGame = dao.Query()
        .Where(r => Sql.Eq(r["whiteProfileId"], p.Id()) || Sql.Eq(r["blackProfileId"], p.Id()))
        .OrderByDesc("id")
        .SetMaxResults(1)
        .GetResultList();
      if (lastGame.Count == 0)
        return null;
      return lastGame[0];
    }

    /// <summary>
    /// The filter runs per row in the Where lambda. It counts the profile's MP_UNRANKED games whose
    /// ts has the current year and day-of-year, skipping rows without ts and tournament games. Five
    /// such games today gives true, and a sixth gives false.
    /// </summary>
    public static bool MayReceiveMultiplayerChallengeReward( Profile profile ) {
      var now = new GregorianCalendar();
      var year = now.Get( CalendarFields.YEAR );
      var dayOfYear = now.Get( CalendarFields.DAY_OF_YEAR );
      var tournament = new TournamentStore();
      var mpGamesTodayByUser = dao.Query()
        .Where( r => {
          if ( !(Sql.Eq( r["whiteProfileId"], profile.Id() ) || Sql.Eq( r["blackProfileId"], profile.Id() ))
            || !Sql.Eq( r["gameType"], "MP_UNRANKED" )
            || r["ts"] == null )
            return false;
          var gameTime = GregorianCalendar.OfMillis( r.Long( "ts" ) );
          return (gameTime.Get( CalendarFields.YEAR ) == year
            && gameTime.Get( CalendarFields.DAY_OF_YEAR ) == dayOfYear
            && !tournament.IsTournamentGame(r.Long("id")) );
        } )
        .Count();
      return mpGamesTodayByUser < 6;
    }

    /// <summary>
    /// Constructor for the persistence layer.
    /// </summary>
    internal GameStat() { }

    /// <summary>
    /// id is left unset here; it is generated when the row is saved.
    /// </summary>
    public GameStat(Profile white, Profile black, Game.GameType? gameType, String serverId, int? customGameId) {
      this.whiteProfileId = white.Id();
      this.blackProfileId = black.Id();
      this.gameType = gameType;
      this.serverId = serverId;
      this.customGameId = customGameId;
    }

    public override long? Id() {
      return id;
    }

    /// <summary>
    /// Returns the instance that the dao hands back from saving.
    /// </summary>
    public GameStat Save() {
      return dao.Save(this);
    }

    public Game.GameType? GetGameType() {
      return gameType;
    }

    public Calendar Timestamp() {
      return ts;
    }

    static int CheckedCast(long value) {
      if (value < int.MinValue || value > int.MaxValue)
        throw new ArgumentException("Out of range: "+value);
      return (int)value;
    }
  }
}
