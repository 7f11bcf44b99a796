/*
 * Stores one row per player per finished game, holding the result, damage and play counts, think
 * time, deck and resource mix, keyed on game and profile together. Create builds a row from a live
 * game and that player's PlayerStats, taking the player, win flag, surrender state and deck
 * resource order from the game; Save writes it through the shared dao. The static reads go back
 * over these rows: by game through the named query that the static constructor registers, and by
 * profile for win counts and average think time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Gameplay;
using static CallersBane.Gameplay.Surrender;
using javax.persistence;
using platform.message;
using platform.util;

namespace platform.model.entity {
  [Entity]
  [IdClass(typeof(GamePlayerStatId))]
  [Table("game_player_stats")]
  [NamedQuery("GamePlayerStat.findForGame", "SELECT gps FROM GamePlayerStat gps WHERE gameId=?")]
  public class GamePlayerStat : BaseEntity<GamePlayerStatId> {
    /// <summary>
    /// Shared by every static query and by Save.
    /// </summary>
    static Dao<GamePlayerStat, GamePlayerStatId> dao = new Dao<GamePlayerStat, GamePlayerStatId>();

    /// <summary>
    /// gameId and profileId together form the composite key that GamePlayerStatId mirrors; gameId
    /// is left out of messages.
    /// </summary>
    [Id]
    [Column("game_id")]
    [SkipInMessage]
    internal long? gameId;

    [Id]
    [Column("profile_id")]
    public int? profileId;

    public bool win;

    [Column("surrender_state")]
    [Enumerated(EnumType.STRING)]
    public SurrenderState? surrenderState;

    [Column("dealt_idol_damage")]
    public short dealtIdolDamage;

    [Column("dealt_unit_damage")]
    public short dealtUnitDamage;

    [Column("units_played")]
    public short unitsPlayed;

    [Column("spells_played")]
    public short spellsPlayed;

    [Column("enchantments_played")]
    public short enchantmentsPlayed;

    [Column("scrolls_drawn")]
    public short scrollsDrawn;

    [Column("time_ms")]
    public int timeMs;
    
    [Column("most_damage_unit")]
    public short mostDamageUnit;

    [Column("most_damage_unit_id")]
    public long? mostDamageCardId;

    [Column("resource_types")]
    public String resourceTypes;

    [Column("deck_id")]
    public long? deckId;

    /// <summary>
    /// Registers the query body under the same name as the NamedQuery attribute so that
    /// FindForGame's lookup by name resolves; p[1] is the first positional parameter, the game id.
    /// </summary>
    static GamePlayerStat() {
      NamedQueries.Register( "GamePlayerStat.findForGame", (em, p) => em
        .Query<GamePlayerStat>()
        .Where(r => Sql.Eq(r["gameId"], p[1]))
        .GetResultList() );
    }

    /// <summary>
    /// Takes the profile's nLastGames newest rows by descending game id and averages timeMs, or
    /// returns 0 when there are none. Example: 1000, 1500 and 2001 give 4501 / 3 = 1500.3333,
    /// rounded to four decimals and then truncated toward zero to 1500.
    /// </summary>
    public static long AvgThinkTime( Profile p, int nLastGames ) {
      var avg = dao.Query()
        .Where(r => Sql.Eq(r["profileId"], p.Id()))
        .OrderByDesc( "gameId" )
        .SetMaxResults( nLastGames )
        .Select( r => r.Long( "timeMs" ) );

      if ( avg.Count == 0 )
        return 0;
      return (long) decimal.Truncate ( Math.Round( (decimal)avg.Sum() / avg.Count, 4, MidpointRounding.AwayFromZero) );
    }

    /// <summary>
    /// Counts wins, stored as 1, across every game type; CheckedCast throws ArgumentException if
    /// the long count does not fit an int.
    /// </summary>
    public static int GamesWon(Profile p) {
      return CheckedCast(dao.Query()
        .Where(r => Sql.Eq(r["win"], 1L) && Sql.Eq(r["profileId"], p.Id()))
        .Count());
    }

    /// <summary>
    /// First loads the ids of all GameStat rows of this type into a set, then keeps only the wins
    /// whose gameId is in that set, so a win counts only if its game_stats row has the matching
    /// type.
    /// </summary>
    public static int GamesWon(Profile p, global::battle.Game.GameType gameType) {
      var em = Dao.EntityManager();
      var gamesOfType = new HashSet<long>(em.Query<GameStat>()
        .Where(r => Sql.Eq(r["gameType"], gameType))
        .Select(r => r.Long("id")));

      return CheckedCast(dao.Query()
        .Where(r => Sql.Eq(r["win"], 1L) && Sql.Eq(r["profileId"], p.Id()) && gamesOfType.Contains(r.Long("gameId")))
        .Count());
    }

    public static List<GamePlayerStat> FindForGame( long gameId ) {
      return dao.FindByNamedQuery("GamePlayerStat.findForGame", gameId);
    }

    /// <summary>
    /// The player is looked up by stats.ProfileId, and win is true only when the game's Winner()
    /// equals that player; the resource order comes from CardInfos built over the deck's cards.
    /// </summary>
    public static GamePlayerStat Create( global::battle.Game game, PlayerStats stats ) {
      var player = global::battle.GameUtil.PlayerFor(game, stats.ProfileId);
      var cardInfos = new CardInfos(player.deck.GetCards() );
      return new GamePlayerStat( game.GameId(), player.profile, (game.Winner() == player), player.GetSurrenderState(), stats,
        cardInfos.GetOrder(), player.deck.Id() );
    }

    /// <summary>
    /// Parameterless constructor for the persistence layer.
    /// </summary>
    public GamePlayerStat() { }

    GamePlayerStat(long? gameId, Profile profile, bool win, SurrenderState? surrenderState, PlayerStats playerStats,
      List<ResourceType> resourceList, long deckId) {
      this.gameId = gameId;
      this.profileId = profile.Id();
      this.win = win;
      this.surrenderState = surrenderState;
      dealtIdolDamage = playerStats.IdolDamage;
      dealtUnitDamage = playerStats.UnitDamage;
      unitsPlayed = playerStats.UnitsPlayed;
      spellsPlayed = playerStats.SpellsPlayed;
      enchantmentsPlayed = playerStats.EnchantmentsPlayed;
      scrollsDrawn = playerStats.ScrollsDrawn;
      // TotalMs is narrowed to int to fit the time_ms column.
      timeMs = (int) playerStats.TotalMs;
      mostDamageUnit = playerStats.MostDamageUnit;
      mostDamageCardId = playerStats.MostDamageUnitId;
      // Short names are joined in list order with no separator; an empty list leaves an empty
      // string.
      resourceTypes ="";
      foreach ( var resource in resourceList )
        resourceTypes += ResourceTypes.ShortName(resource);
      this.deckId = deckId;
    }

    /// <summary>
    /// Builds a new key object from the two key fields on each call.
    /// </summary>
    public override GamePlayerStatId Id() {
      return new GamePlayerStatId(gameId, profileId);
    }

    public void Save() {
      dao.Save(this);
    }

    /// <summary>
    /// Narrows a long count to int, throwing ArgumentException outside the int range, e.g.
    /// 3000000000 throws.
    /// </summary>
    static int CheckedCast(long value) {
      if (value < int.MinValue || value > int.MaxValue)
        throw new ArgumentException("Out of range: "+value);
      return (int)value;
    }

  }
}
