/*
 * Persists player-made custom games in the custom_game table and serves lookups, per-profile
 * listings, and public recent or popular listings. Each JPQL named query declared on the class is
 * paired, in the static constructor, with a registered delegate of the same name. The static
 * finders run those names through the shared dao or the entity manager, binding positional
 * parameters 1 and 2 and the named search parameter. A game's rating is kept as a running sum and
 * vote count, seeded at 3 over 1, so every average starts at 3.0. UpdateFields copies derived
 * setup data from a compiled game into columns but leaves saving to the caller.
 */
using System;
using System.Collections.Generic;
using CallersBane.Gameplay;
using org.hibernate.annotations;

using javax.persistence;
using Row = javax.persistence.Row;

namespace platform.model.entity.customgame
{
	[global::javax.persistence.Table("custom_game")]
	[global::javax.persistence.Entity]
	[global::org.hibernate.annotations.Cache(CacheConcurrencyStrategy.NONSTRICT_READ_WRITE, region="Lobby")]
	[global::javax.persistence.NamedQuery("CustomGameEntity.findByName", "SELECT s FROM CustomGameEntity s WHERE name=?")]
	[global::javax.persistence.NamedQuery("CustomGameEntity.findByProfileAndName", "SELECT s FROM CustomGameEntity s WHERE profileId=? AND name=?")]
	[global::javax.persistence.NamedQuery("CustomGameEntity.countForProfile", "SELECT COUNT(s) as cnt FROM CustomGameEntity s WHERE profileId=? and isSinglePlayer=?")]
	
	[global::javax.persistence.NamedQuery("CustomGameEntity.mine", "SELECT s FROM CustomGameEntity s WHERE profileId=? AND isSinglePlayer=? ORDER BY id DESC")]
	[global::javax.persistence.NamedQuery("CustomGameEntity.mineSearch", "SELECT s FROM CustomGameEntity s WHERE profileId=? AND isSinglePlayer=? AND name LIKE :search ORDER BY id DESC")]
	
	[global::javax.persistence.NamedQuery("CustomGameEntity.recent", "SELECT s FROM CustomGameEntity s WHERE isSinglePlayer=? AND compileSuccess=1 AND isPublic=1 ORDER BY id DESC")]
	[global::javax.persistence.NamedQuery("CustomGameEntity.recentSearch", "SELECT s FROM CustomGameEntity s WHERE isSinglePlayer=? AND compileSuccess=1 AND isPublic=1 AND (name LIKE :search OR profileName LIKE :search) ORDER BY id DESC")]
	
	[global::javax.persistence.NamedQuery("CustomGameEntity.popular", "SELECT s FROM CustomGameEntity s WHERE isSinglePlayer=? AND isPublic=1 ORDER BY totalRating / totalRates DESC")]
	[global::javax.persistence.NamedQuery("CustomGameEntity.popularSearch", "SELECT s FROM CustomGameEntity s WHERE isSinglePlayer=? AND isPublic=1 AND (name LIKE :search OR profileName LIKE :search) ORDER BY totalRating / totalRates DESC")]

	public class CustomGameEntity : BaseEntity<int?>
	{
		// Shared describers, one per side, used only by UpdateFields; the bet and timer text are
		// taken from the P1 describer alone.
		private static readonly GameSetupPipeDescriber descP1 = new GameSetupPipeDescriber(Target.P1);
		private static readonly GameSetupPipeDescriber descP2 = new GameSetupPipeDescriber(Target.P2);

		// Sort key for the popular listings: the average rating rounded to four places, away from
		// zero, so 10 over 3 rates gives 3.3333. A row with no rates yields null instead of
		// dividing by zero.
		private static object AverageRating(Row r)
		{
			var totalRates = r.Long("totalRates");
			if (totalRates == 0)
			{
				return null;
			}
			return (double)Math.Round(r.Long("totalRating") / (decimal)totalRates, 4, MidpointRounding.AwayFromZero);
		}

		private static Dao<CustomGameEntity, int?> dao;

		// Runs before any static member is used, so every query name the finders ask for is
		// registered first. In these delegates, p[1] and p[2] match the ? placeholders of the
		// declared JPQL in order, and p["search"] matches the :search parameter.
		static CustomGameEntity()
		{
			dao = new Dao<CustomGameEntity, int?>();
			NamedQueries.Register("CustomGameEntity.findByName", delegate (EntityManager em, QueryParams p)
			{
				return em.Query<CustomGameEntity>()
					.Where(r => Sql.Eq(r["name"], p[1]))
					.GetResultList();
			});
			NamedQueries.Register("CustomGameEntity.findByProfileAndName", delegate (EntityManager em, QueryParams p)
			{
				return em.Query<CustomGameEntity>()
					.Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["name"], p[2]))
					.GetResultList();
			});
			// Wraps the count in a one-element array so that GetSingleResult in Count can read it
			// as the single result.
			NamedQueries.Register("CustomGameEntity.countForProfile", delegate (EntityManager em, QueryParams p)
			{
				return new long[] {
					em.Query<CustomGameEntity>()
					.Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["isSinglePlayer"], p[2]))
					.Count()
				};
			});
			NamedQueries.Register("CustomGameEntity.mine", delegate (EntityManager em, QueryParams p)
			{
				return em.Query<CustomGameEntity>().Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["isSinglePlayer"], p[2])).OrderByDesc("id").GetResultList();
			});
			NamedQueries.Register("CustomGameEntity.mineSearch", delegate (EntityManager em, QueryParams p)
			{
				return em.Query<CustomGameEntity>().Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["isSinglePlayer"], p[2]) && Sql.Like(r["name"], (string)p["search"])).OrderByDesc("id").GetResultList();
			});
			NamedQueries.Register("CustomGameEntity.recent", delegate (EntityManager em, QueryParams p)
			{
				return em.Query<CustomGameEntity>().Where(r => Sql.Eq(r["isSinglePlayer"], p[1]) && Sql.Eq(r["compileSuccess"], 1L) && Sql.Eq(r["isPublic"], 1L)).OrderByDesc("id").GetResultList();
			});
			NamedQueries.Register("CustomGameEntity.recentSearch", delegate (EntityManager em, QueryParams p)
			{
				return em.Query<CustomGameEntity>().Where(r => Sql.Eq(r["isSinglePlayer"], p[1]) && Sql.Eq(r["compileSuccess"], 1L) && Sql.Eq(r["isPublic"], 1L) && (Sql.Like(r["name"], (string)p["search"]) || Sql.Like(r["profileName"], (string)p["search"]))).OrderByDesc("id").GetResultList();
			});
			// Popular listings sort by AverageRating, descending. Unlike the recent listings, they
			// do not filter on compileSuccess.
			NamedQueries.Register("CustomGameEntity.popular", delegate (EntityManager em, QueryParams p)
			{
				return em.Query<CustomGameEntity>().Where(r => Sql.Eq(r["isSinglePlayer"], p[1]) && Sql.Eq(r["isPublic"], 1L)).OrderBy(AverageRating, true).GetResultList();
			});
			NamedQueries.Register("CustomGameEntity.popularSearch", delegate (EntityManager em, QueryParams p)
			{
				return em.Query<CustomGameEntity>().Where(r => Sql.Eq(r["isSinglePlayer"], p[1]) && Sql.Eq(r["isPublic"], 1L) && (Sql.Like(r["name"], (string)p["search"]) || Sql.Like(r["profileName"], (string)p["search"]))).OrderBy(AverageRating, true).GetResultList();
			});
		}
		
		public static List<CustomGameEntity> FindAll()
		{
			return dao.FindAll();
		}
		
		public static CustomGameEntity Find(int id)
		{
			return dao.FindById(id);
		}

		public static CustomGameEntity Find(string name)
		{
			return dao.FindOneByNamedQuery("CustomGameEntity.findByName", new object[] {name});
		}

		public static CustomGameEntity Find(Profile profile, string name)
		{
			return dao.FindOneByNamedQuery("CustomGameEntity.findByProfileAndName", new object[] {profile.Id(), name});
		}

		// Counts this profile's games of one mode through countForProfile, with the profile id as
		// parameter 1 and the mode flag as parameter 2.
		public static long? Count(Profile profile, bool isSinglePlayer)
		{
			return Dao.EntityManager().CreateNamedQuery<long>("CustomGameEntity.countForProfile")
				.SetParameter(1, profile.Id())
				.SetParameter(2, isSinglePlayer)
				.GetSingleResult();
		}

		public void Delete()
		{
			dao.Delete(this);
		}

		// A null search lists every game of the profile and mode, newest id first, with no row
		// cap. Otherwise the text is wrapped as %search% for a substring LIKE on the name, so an
		// empty string matches every game as well.
		public static List<CustomGameEntity> Mine(Profile profile, bool isSinglePlayer, string search)
		{
			if (search == null)
			{
				return Dao.EntityManager().CreateNamedQuery<CustomGameEntity>("CustomGameEntity.mine")
						.SetParameter(1, profile.Id())
						.SetParameter(2, isSinglePlayer)
						.GetResultList();
			}
			return Dao.EntityManager().CreateNamedQuery<CustomGameEntity>("CustomGameEntity.mineSearch")
						.SetParameter(1, profile.Id())
						.SetParameter(2, isSinglePlayer)
						.SetParameter("search", "%" + search + "%")
						.GetResultList();
		}

		// Returns public games of the mode, highest average first, capped at 100 rows. A non-null
		// search matches as a substring against either the game name or the stored creator name.
		public static List<CustomGameEntity> Popular(bool isSinglePlayer, string search)
		{
			if (search == null)
			{
				return Dao.EntityManager().CreateNamedQuery<CustomGameEntity>("CustomGameEntity.popular")
						.SetParameter(1, isSinglePlayer)
						.SetMaxResults(100)
						.GetResultList();
			}
			return Dao.EntityManager().CreateNamedQuery<CustomGameEntity>("CustomGameEntity.popularSearch")
						.SetParameter(1, isSinglePlayer)
						.SetParameter("search", "%" + search + "%")
						.SetMaxResults(100)
						.GetResultList();
		}

		// Returns public games that compiled, newest id first, capped at 100 rows. Search works as
		// it does in Popular.
		public static List<CustomGameEntity> Recent(bool isSinglePlayer, string search)
		{
			if (search == null)
			{
				return Dao.EntityManager().CreateNamedQuery<CustomGameEntity>("CustomGameEntity.recent")
						.SetParameter(1, isSinglePlayer)
						.SetMaxResults(100)
						.GetResultList();
			}
			return Dao.EntityManager().CreateNamedQuery<CustomGameEntity>("CustomGameEntity.recentSearch")
						.SetParameter(1, isSinglePlayer)
						.SetParameter("search", "%" + search + "%")
						.SetMaxResults(100)
						.GetResultList();
		}

		// Adds one vote by loading the game, incrementing the count, adding to the sum and saving.
		// From the seeded 3 over 1, a rating of 5 gives 8 over 2, an average of 4.0. customGameId
		// must hold a value, because .Value is read directly.
		public static void AddRating(int? customGameId, int rating)
		{
			CustomGameEntity customGame = Find(customGameId.Value);

			customGame.totalRates++;
			customGame.totalRating += rating;
			customGame.Save();
		}

		public CustomGameEntity()
		{
		}

		// New games start as compiled, with one seeded vote of 3. The creator's current name is
		// copied into profileName so the search queries can match on it.
		public CustomGameEntity(string name, Profile profile, string code, bool isSinglePlayer, string flavor)
		{
			this.name = name;
			profileId = profile.Id();
			this.code = code;
			totalRates = 1;
			totalRating = 3;
			this.isSinglePlayer = isSinglePlayer;
			profileName = profile.name;
			this.flavor = flavor;
			this.compileSuccess = true;
		}

		[global::javax.persistence.Id, global::javax.persistence.GeneratedValue]
		public int? id;
		public string name;
		
		[Column("profile_id")]
		public int? profileId;
		
		public string code;
		
		[Column("description_p1")]
		string descriptionP1;
		
		[Column("description_p2")]
		string descriptionP2;
		
		[Column("total_rates")]
		public int totalRates;
		
		[Column("total_rating")]
		public int totalRating;
		
		[Column("single_player")]
		public bool isSinglePlayer;
		
		public string flavor;
		
		[Column("profile_name")]
		string profileName;
		
		// The deck the player uses
		[Column("deck_p1")]
		string deckP1;
		
		[Column("deck_p2")]
		string deckP2;
		
		string bet;
		
		string timer;

		[Column("compile_success")]
		public bool compileSuccess;

		[Column("choose_deck_p1")]
		public bool chooseDeckP1;

		[Column("choose_deck_p2")]
		public bool chooseDeckP2;

		[Column("choose_difficulty")]
		public bool chooseDifficulty;

		[Column("is_public")]
		public bool isPublic;

		[Column("is_puzzle")]
		public bool isPuzzle;

		[Column("is_campaign")]
		bool isCampaign;

		public override int? Id()
		{
			return id;
		}

		// Returns the average as a float, so 8 over 2 gives 4.0. A non-zero totalRates comes from
		// the seeding in the constructor and in ResetRating.
		public float Rating()
		{
			return ((float)totalRating) / totalRates;
		}

		// Restores the same seeded state a new game has, one vote of 3; the caller must still
		// Save.
		public void ResetRating()
		{
			totalRating = 3;
			totalRates = 1;
		}

		public CustomGameEntity Save()
		{
			return dao.Save(this);
		}

		// Derives the display and filter columns from the setup pipe of a compiled Game and does
		// not save. profileName is re-read from the profile and falls back to <Unknown> when no
		// profile is found.
		public void UpdateFields(Game game)
		{
			descriptionP1 = descP1.Describe(game);
			descriptionP2 = descP2.Describe(game);
			
			GameSetupPipe pipe = game.SetupPipe();

			deckP1 = descP1.DescribeDeck(pipe, Target.P1);
			deckP2 = descP2.DescribeDeck(pipe, Target.P2);

			bet = descP1.DescribeBetBriefly(pipe);

			timer = descP1.DescribeTime(pipe);
			
			Profile profile = Profile.FindById(profileId);
			profileName = profile != null ? profile.name : "<Unknown>";
			
			chooseDeckP1 = pipe.GetSetupMap().ShouldChooseDeck(Target.P1);
			chooseDeckP2 = pipe.GetSetupMap().ShouldChooseDeck(Target.P2);

			chooseDifficulty = pipe.GetSetupMap().ChooseDifficulty();

			flavor = pipe.GetSetupMap().GetFlavor();

			// A game is public unless its setup carries the isHidden custom setting.
			isPublic = !pipe.HasCustomSetting("isHidden");

			isPuzzle = pipe.IsPuzzle();

			// Marks the game as a campaign when its setup chains to a next game, or when playing
			// it first requires a completed game.
			bool usesNextGameSetup = !(pipe.GetSetupMap().GetNextGameSetup() is NoNextGameSetup);
			isCampaign = usesNextGameSetup || pipe.GetSetupMap().GetCustomGamePrecondition() is MustCompleteGamePrecondition;
		}
	}
}
