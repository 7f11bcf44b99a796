/*
 * Records a finished game so it can be listed for replay, and looks those records up. The
 * constructor copies the players, game type, winner, hosting node and spectate permission from a
 * Game, and Save stores the record under the game's own id. The static lookups run the two named
 * queries that the static constructor registers, either by one player or across all games, with a
 * cap on the row count.
 */
using System.Collections.Generic;
using battle;
using java.util;
using javax.persistence;
using platform.service.spectate;

namespace platform.model.entity.replay
{
    /// <summary>
    /// The listing entry of a finished game whose log was written, keyed by the game id. The log
    /// itself stays with the game server named here; a replay is public when the game could be
    /// watched.
    /// </summary>
    [Entity]
    [Table("game_replays")]
    [NamedQuery("GameReplayEntity.findFor", "SELECT r FROM GameReplayEntity r WHERE (r.whiteProfileId=? OR r.blackProfileId=?) ORDER BY r.gameId DESC")]
    [NamedQuery("GameReplayEntity.findLatest", "SELECT r FROM GameReplayEntity r ORDER BY r.gameId DESC")]
    public class GameReplayEntity : BaseEntity<long?>
    {
        /// <summary>
        /// Caps the per-player listing: a player with more replays sees only the 100 with the
        /// highest game ids.
        /// </summary>
        private const int MaxForProfile = 100;

        private static Dao<GameReplayEntity, long?> dao = new Dao<GameReplayEntity, long?>();

        /// <summary>
        /// Not generated: the key is the game's own id, copied in the constructor.
        /// </summary>
        [Id]
        [Column("game_id")]
        private long? gameId;

        [Column("white_profile_id")]
        private int? whiteProfileId;

        [Column("black_profile_id")]
        private int? blackProfileId;

        [Column("white_name")]
        private string whiteName;

        [Column("black_name")]
        private string blackName;

        [Enumerated(EnumType.STRING)]
        [Column("game_type")]
        private Game.GameType? gameType;

        [Column("winner_profile_id")]
        private int? winnerProfileId;

        [Column("server_id")]
        private string serverId;

        [Column("is_public")]
        private bool isPublic;

        [Temporal(TemporalType.TIMESTAMP)]
        private Calendar ts;

        /// <summary>
        /// A game type of null in the second parameter matches every type; both queries list the
        /// newest game first.
        /// </summary>
        static GameReplayEntity()
        {
            // The profile id is bound once as parameter 1 and tested against both seats, so a game
            // is found whichever colour the player had.
            NamedQueries.Register("GameReplayEntity.findFor", (em, p) => em.Query<GameReplayEntity>()
                .Where(r => (Sql.Eq(r["whiteProfileId"], p[1]) || Sql.Eq(r["blackProfileId"], p[1])) && (p[2] == null || Sql.Eq(r["gameType"], p[2])))
                .OrderByDesc("gameId").GetResultList());
            NamedQueries.Register("GameReplayEntity.findLatest", (em, p) => em.Query<GameReplayEntity>()
                .Where(r => p[1] == null || Sql.Eq(r["gameType"], p[1]))
                .OrderByDesc("gameId").GetResultList());
        }

        public GameReplayEntity()
        {
        }

        public GameReplayEntity(Game game)
        {
            gameId = game.GameId();
            Profile white = game.WhitePlayer().profile;
            Profile black = game.BlackPlayer().profile;
            whiteProfileId = white.Id();
            blackProfileId = black.Id();
            whiteName = white.name;
            blackName = black.name;
            gameType = game.GetGameType();
            Player winner = game.Winner();
            // A game with no winner stores null here instead of reading a profile from a missing
            // player.
            winnerProfileId = winner == null ? null : winner.profile.Id();
            // The node that builds this entity is recorded as holding the log, so it has to be
            // built on the game server that played the game.
            serverId = Config.NodeId();
            // A copy taken at construction: a later change to the game's spectate permission does
            // not reach this row.
            isPublic = game.GetSpectatePermission().IsAllowed();
            ts = Calendar.GetInstance();
        }

        public override long? Id()
        {
            return gameId;
        }

        public GameReplayEntity Save()
        {
            return dao.Save(this);
        }

        public bool InGame(Profile profile)
        {
            // A null profile is in no game; the ids are compared by value, not by reference.
            return profile != null && (object.Equals(profile.Id(), whiteProfileId) || object.Equals(profile.Id(), blackProfileId));
        }

        public bool IsPublic()
        {
            return isPublic;
        }

        public static GameReplayEntity Find(long? gameId)
        {
            // A null id returns null without a lookup.
            return gameId == null ? null : dao.FindById(gameId);
        }

        public static List<GameReplayEntity> Find(Profile profile, Game.GameType? gameType)
        {
            // Only the profile id and the type are bound, and the rows are cut after ordering: a
            // player with 150 games gets the newest 100.
            return Dao.EntityManager().CreateNamedQuery<GameReplayEntity>("GameReplayEntity.findFor")
                .SetParameter(1, profile.Id())
                .SetParameter(2, gameType)
                .SetMaxResults(MaxForProfile)
                .GetResultList();
        }

        public static List<GameReplayEntity> FindLatest(int count, Game.GameType? gameType)
        {
            // count caps the rows after ordering: count 10 with a type returns the ten most recent
            // games of that type.
            return Dao.EntityManager().CreateNamedQuery<GameReplayEntity>("GameReplayEntity.findLatest")
                .SetParameter(1, gameType)
                .SetMaxResults(count)
                .GetResultList();
        }
    }
}
