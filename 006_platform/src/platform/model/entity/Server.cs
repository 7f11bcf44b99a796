/*
 * Persistent records for the platform's server cluster: server nodes, games running on them, which
 * server and state each profile is online in, and weekly winners. Each entity keeps a static Dao,
 * and its static constructor registers lambda bodies under the names given in its NamedQuery
 * attributes; parameter indexes are 1-based and match SetParameter and ExecuteNamedQuery argument
 * order. Several lookups key on Config.NodeId(), so they act on the row for the node running this
 * code. WeeklyWinner keeps a static cache of the latest week's winners, versioned by the highest
 * stored id.
 */
using battle;
using java.lang;
using java.util;
using javax.persistence;
using CallersBane.Server.Store;
using System.Collections.Generic;
using System.Linq;
using System.Net;
namespace platform.model.entity {

[javax.persistence.Entity]
[javax.persistence.Table("servers")]
public class Server : BaseEntity<string>
{
	/// <summary>
	/// Shared by every Server instance; all static lookups and Save go through it.
	/// </summary>
	private static Dao<Server, string> dao = new Dao<Server, string>();

	[javax.persistence.Id]
	private string id;

	[platform.message.SkipInMessage]
	public string name;

	[platform.message.SkipInMessage]
	public string roles;

	[platform.message.SkipInMessage]
	public string cluster;

	private string ip;
	public int port;

	[platform.message.SkipInMessage]
	[javax.persistence.Column("connection_count")]
	public int connectionCount;

	[platform.message.SkipInMessage]
	[javax.persistence.Column("average_load")]
	public double averageLoad;

	[platform.message.SkipInMessage]
	[javax.persistence.Column("last_update")]
	[javax.persistence.Temporal(javax.persistence.TemporalType.TIMESTAMP)]
	public Calendar lastUpdate;

	[platform.message.SkipInMessage]
	public string version;

	public enum ServerRole {
		LOBBY, GAME, RESOURCE, LOOKUP, JOBS
	};

	public override string Id()
	{
		return id;
	}

	public string Name() {
		return name;
	}

	public static Server Find(string id)
	{
		return dao.FindById(id);
	}

	public static Server FindByConfigId()
	{
		// The configured node id doubles as this node's row id in the servers table.
		return dao.FindById(Config.NodeId());
	}

	public static List<Server> All()
	{
		return dao.FindAll();
	}

	public static bool IsProdTest() {
		Server server = FindByConfigId();
		return server.name.Equals("PROD TEST") || server.name.Equals("PROD TEST GAME");
	}


	public void Save()
	{
		// Stamps the row with database time rather than local time, so HasStopped compares two
		// values from the same clock.
		lastUpdate = new GregorianCalendar();
		lastUpdate.SetTimeInMillis(platform.util.Time.DatabaseNow());
		dao.Save(this);
	}

	public bool HasRole(ServerRole r) {
		return Roles().Contains(r);
	}

	/// <summary>
	/// Parses the comma-separated roles column on every call, upper-casing each name before mapping
	/// it to ServerRole; for example "lobby,game" yields {LOBBY, GAME}.
	/// </summary>
	public EnumSet<ServerRole> Roles()
	{
		string[] roleNames = JString.Split(this.roles, ",");
		EnumSet<ServerRole> roles = EnumSet<ServerRole>.NoneOf();
		foreach (string name in roleNames)
			roles.Add(JavaEnums.ValueOf<ServerRole>(name.ToUpperInvariant()));
		return roles;
	}

	public void SetIp(string ip) {
		this.ip = ip;
	}
	
	public string Ip() {
		if (Config.IsDevMode()) {
			if (ip.Equals("127.0.0.1") || JString.EqualsIgnoreCase(ip, "localhost")) {
				IPAddress address = platform.game.GameServer.BindAddress();
				if (!address.Equals(IPAddress.Any)) {
					return address.ToString();
				}
				try {
					foreach (IPAddress addr in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
					{
						if (addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) {
							// Use the first IPv4 address.
							return addr.ToString();
						}
					}
				} catch (System.Net.Sockets.SocketException) {
					// not internet connection
				}
			}
		}
		return ip;
	}

	/// <summary>
	/// True when the last Save is older than timeout milliseconds; for example, a lastUpdate 10,000
	/// ms before database now with timeout 5,000 gives true.
	/// </summary>
	public bool HasStopped(long timeout)
	{
		return (platform.util.Time.DatabaseNow() - lastUpdate.GetTimeInMillis()) > timeout;
	}

}

}
namespace platform.model.entity {

/**
 * Represents a multiplayer game on one of the servers.
 */
[javax.persistence.Entity]
[javax.persistence.Table("server_games")]
[javax.persistence.NamedQuery("ServerGame.findOnServer",
		"SELECT sg FROM ServerGame sg WHERE sg.serverId=?1 AND (profile1=?2 OR profile2=?2) ORDER BY id DESC")]
[javax.persistence.NamedQuery("ServerGame.findAllOnServer",
		"SELECT sg FROM ServerGame sg WHERE sg.serverId=?1")]
[javax.persistence.NamedQuery("ServerGame.deleteById",
		"DELETE FROM ServerGame WHERE id=?")]
[javax.persistence.NamedQuery("ServerGame.deleteByServerId",
		"DELETE FROM ServerGame WHERE serverId=?")]
public class ServerGame : BaseEntity<long?>
{
	/// <summary>
	/// Persists ServerGame rows; the id is generated by the store on save.
	/// </summary>
	private static Dao<ServerGame, long?> dao = new Dao<ServerGame, long?>();

	[javax.persistence.Id]
	[javax.persistence.GeneratedValue]
	internal long? id;

	[javax.persistence.Column("server_id")]
	public string serverId;

	[javax.persistence.Column("game_type")]
	[javax.persistence.Enumerated(javax.persistence.EnumType.STRING)]
	public Game.GameType? gameType;

	public int? profile1;

	public int? profile2;

	public string deck1;

	public string deck2;
	
	[javax.persistence.Temporal(javax.persistence.TemporalType.TIMESTAMP)]
	internal Calendar ts;

	[javax.persistence.Column("setup_pipe_id")]
	public int? setupPipeId;
	[javax.persistence.Column("additional_code")]
	public string additionalCode;

	/// <summary>
	/// Registers the query bodies used under the attribute names; p[1] and p[2] are the first and
	/// second bound parameters.
	/// </summary>
	static ServerGame() {
		// Matches the profile as either player and orders newest id first, so a caller limiting to
		// one result gets the latest game.
		NamedQueries.Register("ServerGame.findOnServer", (em, p) =>
			em.Query<ServerGame>()
				.Where(r => Sql.Eq(r["serverId"], p[1]) && (Sql.Eq(r["profile1"], p[2]) || Sql.Eq(r["profile2"], p[2])))
				.OrderByDesc("id")
				.GetResultList());
		NamedQueries.Register("ServerGame.findAllOnServer", (em, p) =>
			em.Query<ServerGame>()
				.Where(r => Sql.Eq(r["serverId"], p[1]))
				.GetResultList());
		NamedQueries.RegisterUpdate("ServerGame.deleteById", (em, p) =>
			em.Query<ServerGame>()
				.Where(r => Sql.Eq(r["id"], p[1]))
				.Delete());
		NamedQueries.RegisterUpdate("ServerGame.deleteByServerId", (em, p) =>
			em.Query<ServerGame>()
				.Where(r => Sql.Eq(r["serverId"], p[1]))
				.Delete());
	}

	public static List<ServerGame> FindAllOnServer(string serverId) {
		return dao.FindByNamedQuery("ServerGame.findAllOnServer", serverId);
	}

	// Returns null if not found.
	public static ServerGame FindOnServer(Profile p, string serverId) {
		List<ServerGame> games = Dao.EntityManager().CreateNamedQuery<ServerGame>("ServerGame.findOnServer")
			.SetParameter(1, serverId)
			.SetParameter(2, p.Id())
			.SetMaxResults(1)
			.GetResultList();
		if (games.Count == 0)
			return null;
		return games[0];
	}

	public static void DeleteById(long? id) {
		dao.ExecuteNamedQuery("ServerGame.deleteById", id);
	}

	public static void DeleteByServerId(string serverId) {
		dao.ExecuteNamedQuery("ServerGame.deleteByServerId", serverId);
	}

	/// <summary>
	/// Builds the record from profile ids and saves it immediately, so the returned object already
	/// went through the Dao.
	/// </summary>
	public static ServerGame Create(string serverId, Game.GameType? gt, Profile profile1, Profile profile2,
			string deck1, string deck2, int? setupPipeId, string additionalCode) {
		ServerGame serverGame = new ServerGame(serverId, gt, profile1, profile2, deck1, deck2, setupPipeId, additionalCode);
		serverGame.Save();
		return serverGame;
	}

	/// <summary>
	/// Parameterless constructor kept for the persistence layer.
	/// </summary>
	public ServerGame() {
	}

	private ServerGame(string serverId, Game.GameType? gt, Profile profile1, Profile profile2,
			string deck1, string deck2, int? setupPipeId, string additionalCode) {
		this.serverId = serverId;
		this.gameType = gt;
		// Only the profile ids are stored; both profiles must be non-null here.
		this.profile1 = profile1.Id();
		this.profile2 = profile2.Id();
		this.deck1 = deck1;
		this.deck2 = deck2;
		this.setupPipeId = setupPipeId;
		this.additionalCode = additionalCode;
	}

	public override long? Id() {
		return id;
	}

	public Calendar Ts() {
		return ts;
	}

	public ServerGame Save() {
		return dao.Save(this);
	}

}

}
namespace platform.model.entity {

/// <summary>
/// One row per profile, online state and server: the three Id fields form the composite key
/// described by ServerProfileId, so a profile can have a LOBBY and a GAME row at once.
/// </summary>
[javax.persistence.Entity]
[javax.persistence.Table("server_profiles")]
[javax.persistence.IdClass(typeof(ServerProfileId))]
[javax.persistence.NamedQuery("ServerProfile.findByState",
		"SELECT sp FROM ServerProfile sp WHERE LOWER(sp.profileName)=LOWER(?) AND onlineState=? ORDER BY id DESC")]
[javax.persistence.NamedQuery("ServerProfile.deleteForServer",
		"DELETE FROM ServerProfile sp WHERE sp.serverId=?")]
[javax.persistence.NamedQuery("ServerProfile.deleteByAdventure",
		"DELETE FROM ServerProfile sp WHERE profileName=? AND onlineState=? AND serverId=?")]
[javax.persistence.NamedQuery("ServerProfile.findModerators",
		"SELECT sp FROM ServerProfile sp, Profile p WHERE p.name=sp.profileName AND (p.adminRole='Moderator' OR p.adminRole='Admin') GROUP BY sp.profileName")]
public class ServerProfile : BaseEntity<string>
{
	private static Dao<ServerProfile, string> dao = new Dao<ServerProfile, string>();

	[javax.persistence.Id]
	[javax.persistence.Column("profile_name")]
	private string profileName;

	[javax.persistence.Id]
	[javax.persistence.Enumerated(javax.persistence.EnumType.STRING)]
	[javax.persistence.Column("online_state")]
	private OnlineState onlineState;

	[javax.persistence.Id]
	[javax.persistence.Column("server_id")]
	private string serverId;

	[javax.persistence.Column("game_id")]
	private long? gameId;

	public enum OnlineState {
		LOBBY, GAME, SPECTATE
	};

	static ServerProfile() {
		// The registered lookup compares names case-insensitively and sorts descending by the
		// three key fields.
		NamedQueries.Register("ServerProfile.findByState", (em, p) =>
			em.Query<ServerProfile>()
				.Where(r => Sql.Eq(Sql.Lower(r["profileName"]), Sql.Lower(p[1])) && Sql.Eq(r["onlineState"], p[2]))
				.OrderByDesc("profileName")
				.OrderByDesc("onlineState")
				.OrderByDesc("serverId")
				.GetResultList());
		NamedQueries.RegisterUpdate("ServerProfile.deleteForServer", (em, p) =>
			em.Query<ServerProfile>()
				.Where(r => Sql.Eq(r["serverId"], p[1]))
				.Delete());
		NamedQueries.RegisterUpdate("ServerProfile.deleteByAdventure", (em, p) =>
			em.Query<ServerProfile>()
				.Where(r => Sql.Eq(r["profileName"], p[1]) && Sql.Eq(r["onlineState"], p[2]) && Sql.Eq(r["serverId"], p[3]))
				.Delete());
		// Collects collation keys of names with a Moderator or Admin role, keeps server profiles
		// whose name key is in that set, and groups by key so each moderator appears once even
		// when online in several states or servers. Groups are sorted ordinally by key and the
		// first row of each is returned.
		NamedQueries.Register("ServerProfile.findModerators", (em, p) => {
			HashSet<string> mods = new HashSet<string>(
				em.Query<Profile>()
					.Where(r => Sql.Eq(r["adminRole"], "Moderator") || Sql.Eq(r["adminRole"], "Admin"))
					.Select(r => Collation.Key(r.Str("name"))));
			return em.Query<ServerProfile>()
				.Where(r => mods.Contains(Collation.Key(r.Str("profileName"))))
				.Rows()
				.GroupBy(r => Collation.Key(r.Str("profileName")))
				.OrderBy(g => g.Key, System.StringComparer.Ordinal)
				.Select(g => (object)g.First().Entity<ServerProfile>())
				.ToList();
		});
	}

	/// <summary>
	/// Returns one matching row or null; the name match ignores case.
	/// </summary>
	public static ServerProfile FindByState(string profileName, OnlineState state) {
		List<ServerProfile> profiles = Dao.EntityManager().CreateNamedQuery<ServerProfile>("ServerProfile.findByState")
			.SetParameter(1, profileName)
			.SetParameter(2, state)
			.SetMaxResults(1)
			.GetResultList();
		if (profiles.Count == 0)
			return null;
		return profiles[0];
	}

	/// <summary>
	/// Prefers a GAME row, then LOBBY, then SPECTATE; up to three queries run.
	/// </summary>
	public static ServerProfile FindForWhisper(string profileName) {
		return FindFirstInOrder(profileName, OnlineState.GAME, OnlineState.LOBBY, OnlineState.SPECTATE);
	}

	/// <summary>
	/// Same search as FindForWhisper but ranks SPECTATE above LOBBY.
	/// </summary>
	public static ServerProfile FindForFriendsList(string profileName) {
		return FindFirstInOrder(profileName, OnlineState.GAME, OnlineState.SPECTATE, OnlineState.LOBBY);
	}

	/// <summary>
	/// Removes every presence row belonging to this node.
	/// </summary>
	public static void DeleteForServer() {
		dao.ExecuteNamedQuery("ServerProfile.deleteForServer", Config.NodeId());
	}

	/// <summary>
	/// Removes a single state row for the profile on this node, leaving its other states intact.
	/// </summary>
	public static void Delete(Profile profile, OnlineState state) {
		dao.ExecuteNamedQuery("ServerProfile.deleteByAdventure", profile.name, state, Config.NodeId());
	}

	private static ServerProfile FindFirstInOrder(string profileName, params OnlineState[] states) {
		foreach (OnlineState state in states) {
			ServerProfile serverProfile = FindByState(profileName, state);
			if (serverProfile != null)
				return serverProfile;
		}
		return null;
	}
	
	/// <summary>
	/// Creates the row under this node's id and persists it through the private Save.
	/// </summary>
	public static ServerProfile SetState(string profileName, OnlineState state, long? gameId) {
		return new ServerProfile(profileName, state, Config.NodeId(), gameId).Save();
	}

	public static List<ServerProfile> FindModerators()
	{
		return dao.FindByNamedQuery("ServerProfile.findModerators");
	}

	/// <summary>
	/// Parameterless constructor for the persistence layer.
	/// </summary>
	public ServerProfile() {
	}

	/// <summary>
	/// State is nullable only so a missing value can be rejected here with ArgumentException.
	/// </summary>
	public ServerProfile(string profileName, OnlineState? state, string serverId, long? gameId) {
		if (state == null) {
			throw new System.ArgumentException("OnlineState can't be null.");
		}
		this.profileName = profileName;
		this.onlineState = state.Value;
		this.serverId = serverId;
		this.gameId = gameId;
	}

	/// <summary>
	/// Returns only the name part of the composite key.
	/// </summary>
	public override string Id()
	{
		return profileName;
	}

	public string ProfileName() {
		return profileName;
	}

	public string ServerId() {
		return serverId;
	}

	/// <summary>
	/// Precondition: gameId must be set; reading Value of a null gameId throws
	/// InvalidOperationException.
	/// </summary>
	public long GameId() {
		return gameId.Value;
	}
	
	public OnlineState GetOnlineState() {
		return onlineState;
	}

	private ServerProfile Save() {
		return dao.Save(this);
	}
}

}
namespace platform.model.entity {

public static class OnlineStateExtensions
{
	public static bool
	OnGameServer(this ServerProfile.OnlineState self)
	{
		// GAME and SPECTATE both count as being on a game server.
		return self != ServerProfile.OnlineState.LOBBY;
	}

	public static bool
	IsLobby(this ServerProfile.OnlineState self)
	{
		return self == ServerProfile.OnlineState.LOBBY;
	}
}

}
namespace platform.model.entity {

/// <summary>
/// Key class for ServerProfile's three Id fields; equality and hash must cover the same fields.
/// </summary>
[javax.persistence.Embeddable]
public class ServerProfileId : java.util.IJavaHashCode {
	internal string profileName;
	internal ServerProfile.OnlineState onlineState;
	internal string serverId;

	public override bool Equals(object obj)
	{
		if (!(obj is ServerProfileId))
			return false;
		ServerProfileId abp = (ServerProfileId)obj;
		// All three parts must match; comparing to a non-ServerProfileId returns false.
		return (profileName.Equals(abp.profileName) && onlineState.Equals(abp.onlineState) && serverId.Equals(abp.serverId));
	}

	/// <summary>
	/// Delegates to the Java-style hash so .NET hashing and JavaHashCode agree.
	/// </summary>
	public override int GetHashCode()
	{
		return JavaHashCode();
	}

	public int JavaHashCode()
	{
		// Computes ((7*83 + h(profileName))*83 + h(onlineState))*83 + h(serverId); the int
		// arithmetic wraps on overflow in the default unchecked context.
		int hash = 7;
		hash = 83 * hash + JavaHash.HashCode(profileName);
		hash = 83 * hash + JavaHash.HashCode(onlineState);
		hash = 83 * hash + JavaHash.HashCode(serverId);
		return hash;
	}
}

}
namespace platform.model.entity {

[javax.persistence.Entity]
[javax.persistence.Table("weekly_winners")]
[javax.persistence.NamedQuery("WeeklyWinner.activeWinners",
		"SELECT ww FROM WeeklyWinner ww WHERE ww.winType=? AND ww.yearAndWeek=(SELECT max(w2.yearAndWeek) FROM WeeklyWinner w2) ORDER BY ww.longId DESC")]
[javax.persistence.NamedQuery("WeeklyWinner.lastId",
		"SELECT ww.id FROM WeeklyWinner ww ORDER BY id DESC")]
public class WeeklyWinner
{
	/// <summary>
	/// These statics form a process-wide cache: the list is reused while the highest stored id
	/// equals cacheVersion.
	/// </summary>
	private static Dao<WeeklyWinner, long?> dao = new Dao<WeeklyWinner, long?>();
	private static List<WeeklyWinner> cachedWeeklyWinners = null;
	private static long cacheVersion = 0;

	[javax.persistence.Id]
	[com.google.gson.annotations.Expose(serialize=false)]
	[javax.persistence.GeneratedValue]
	[javax.persistence.Column("id")]
	public long longId;

	[javax.persistence.Column("profile_id")]
	public int? profileId;

	[com.google.gson.annotations.Expose(serialize=false)]
	[javax.persistence.Column("week")]
	public int yearAndWeek;

	[javax.persistence.Enumerated(javax.persistence.EnumType.STRING)]
	[javax.persistence.Column("win_type")]
	public WinType winType;

	/// <summary>
	/// Transient fields are filled at runtime and never written to the table.
	/// </summary>
	[javax.persistence.Transient]
	public string userName;
	[javax.persistence.Transient]
	internal long? gameId;

	static WeeklyWinner() {
		// On an empty table returns an empty list; otherwise takes the highest week across all
		// types, then returns rows of the requested type in that week, newest id first. A type
		// with no row in that week yields nothing even if it won earlier.
		NamedQueries.Register("WeeklyWinner.activeWinners", (em, p) => {
			List<Row> rows = em.Query<WeeklyWinner>().Rows();
			if (rows.Count == 0)
				return new List<WeeklyWinner>();
			long maxWeek = rows.Max(r => r.Long("yearAndWeek"));
			return em.Query<WeeklyWinner>()
				.Where(r => Sql.Eq(r["winType"], p[1]) && Sql.Eq(r["yearAndWeek"], maxWeek))
				.OrderByDesc("longId")
				.GetResultList();
		});
		// Yields every id in descending order; GetLastId limits it to the first.
		NamedQueries.Register("WeeklyWinner.lastId", (em, p) =>
			em.Query<WeeklyWinner>()
				.OrderByDesc("longId")
				.Select(r => (object)r.Long("longId")));
	}

	public WeeklyWinner() {
	}

	public WeeklyWinner(Profile profile, int yearAndWeek, WinType winType) {
		this.profileId = profile.Id();
		this.yearAndWeek = yearAndWeek;
		this.winType = winType;
	}

	// Important: Please don't change the decimal order of WinType.
	public enum WinType { GOLD, SILVER, BRONZE, MOST_WINS }

	public void Save() {
		dao.Save(this);
	}

	// Returns null if player is not a weekly winner.
	public static WinType? GetWinType(Profile p) {
		foreach (WeeklyWinner ww in GetActiveWinners()) {
			// Scans at most one cached winner per WinType and returns the first whose profile id
			// matches.
			if (ww.profileId.Equals(p.Id())) {
				return ww.winType;
			}
		}
		return null;
	}

	// Returns the weekly winners for the most recent week.
	public static List<WeeklyWinner> GetActiveWinners() {
		// Any newly saved winner raises the last id and so invalidates the cache;
		// ClearActiveWinners forces a rebuild even when the id is unchanged.
		long lastId = GetLastId();
		if (lastId == cacheVersion && cachedWeeklyWinners != null)
			return cachedWeeklyWinners;
		List<WeeklyWinner> weeklyWinners = new List<WeeklyWinner>();
		// Walks the types in declaration order and keeps the newest winner of each, so the list
		// has at most four entries in GOLD, SILVER, BRONZE, MOST_WINS order.
		foreach (WinType winType in (WinType[])System.Enum.GetValues(typeof(WinType))) {
			WeeklyWinner w = dao.FindFirstByNamedQuery("WeeklyWinner.activeWinners", winType);
			if (w != null) {
				Profile p = Profile.FindById(w.profileId);
				// Falls back to a fixed placeholder name when the profile row is missing.
				w.userName = p != null ? p.name : "Jane Doe";
				weeklyWinners.Add(w);
			}
		}
		cachedWeeklyWinners = weeklyWinners;
		cacheVersion = lastId;
		return weeklyWinners;
	}
	
	// Called on day change to prepare for new winners.
	public static void ClearActiveWinners() {
		cachedWeeklyWinners = null;
	}

	public static void UpdateCachedWinnersSpectatableGames() {
		// Writes game ids onto the cached objects themselves, so the values persist until the
		// cache is rebuilt.
		foreach (WeeklyWinner weeklyWinner in GetActiveWinners()) {
			weeklyWinner.gameId = platform.service.spectate.SpectatableGameRegistry.GetGameIdForPlayerName(weeklyWinner.userName);
		}
	}

	// E.g. YYYYWW where Y is the year and W is the week of the year.
	public static int GetYearAndWeek(Calendar calendar) {
		// Packs the date as year * 100 + week, so week 7 becomes the last two digits "07" after
		// the year. The two-digit week keeps values ordered by year, then week, which is what the
		// max(week) lookup for active winners relies on. Late December days in week 1 count to the
		// next year.
		int week = calendar.Get(Calendar.WEEK_OF_YEAR);
		int year = calendar.Get(Calendar.YEAR) + (week == 1 && calendar.Get(Calendar.MONTH) == Calendar.DECEMBER ? 1 : 0);
		return (year * 100) + week;
	}

	// The last value auto-incremented.
	public static long GetLastId() {
		// Returns the highest stored id, or 0 when there are no winners; used as the cache
		// version.
		List<long> lastIdList = Dao.EntityManager()
				.CreateNamedQuery<long>("WeeklyWinner.lastId")
				.SetMaxResults(1)
				.GetResultList();
		if (lastIdList.Count == 0)
			return 0;
		return lastIdList[0];
	}

	public static int CountWinTimes(Profile p) {
		// Counts only GOLD rows across all weeks for this profile.
		long winCount = dao.Query()
				.Where(r => Sql.Eq(r["profileId"], p.Id()) && Sql.Eq(r["winType"], "GOLD"))
				.Count();
		// The count is a long; values above int.MaxValue throw ArgumentException instead of being
		// truncated.
		if (winCount > int.MaxValue)
			throw new System.ArgumentException("Out of range: " + winCount);
		return (int)winCount;
	}

	// returns the users ordered by wins
	public static List<RankedWinner> GetRankedWinsList(int maxCount, Calendar since) {
		// Two-step aggregation: first collects ids of MP_RANKED games with timestamps at or after
		// since, then counts winning player rows in those games.
		EntityManager em = Dao.EntityManager();
		long sinceMillis = since.GetTimeInMillis();
		// Get the game ids of all of the eligible games.

		HashSet<long> rankedGames = new HashSet<long>(
					em.Query<GameStat>()
					.Where(r => Sql.Eq(r["gameType"], "MP_RANKED") && Sql.Ge(r["ts"], sinceMillis))
					.Select(r => r.Long("id"))
		);
		// aggregate the number of wins for each player
		return em.Query<GamePlayerStat>()
			.Where(r => Sql.Eq(r["win"], 1L) && rankedGames.Contains(r.Long("gameId")))
			.Rows()
			.GroupBy(r => r.Long("profileId"))
			.OrderBy(g => g.Key)
			.Select((g, i) => new { profileId = g.Key, wins = g.Count(), i = i })
			.OrderByDescending(x => x.wins)
			.ThenBy(x => x.i)
			.Take(maxCount)
			.Select(x => new RankedWinner((int)x.profileId, x.wins))
			.ToList();
	}

	/// <summary>
	/// Result row of GetRankedWinsList: a profile id and its win count.
	/// </summary>
	public class RankedWinner {
		public int? profileId;
		public int wins;

		public RankedWinner(int? profileId, int wins) {
			this.profileId = profileId;
			this.wins = wins;
		}
	}
}

}
namespace platform.model.entity {

using platform.model.entity;
public static class WinTypeExtensions {
	public static string
	GoldRewardDatabaseName(this WeeklyWinner.WinType self) {
		// Maps each placement to its reward key; MOST_WINS and any other value fall to the
		// default.
		switch (self) {
		case WeeklyWinner.WinType.GOLD:
			return "weekly_first_reward";
		case WeeklyWinner.WinType.SILVER:
			return "weekly_second_reward";
		case WeeklyWinner.WinType.BRONZE:
			return "weekly_third_reward";
		default:
			return "weekly_most_wins_reward";
		}
	}
	public static string
	AnnouncementName(this WeeklyWinner.WinType self) {
		// Display text for announcements; MOST_WINS and any other value fall to the default.
		switch (self) {
		case WeeklyWinner.WinType.GOLD:
			return "First place";
		case WeeklyWinner.WinType.SILVER:
			return "Second place";
		case WeeklyWinner.WinType.BRONZE:
			return "Third place";
		default:
			return "Most wins";
		}
	}
}

}
