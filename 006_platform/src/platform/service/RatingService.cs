/*
 * Keeps player ratings with an Elo-style formula. For a finished game, a ranked match moves the
 * ranked rating by the full Elo change and the quick rating by half, adds rank confidence for the
 * winner and returns a RatingUpdate. A quick match replaces only the quick ratings, and a
 * single-player quick match moves only the robot's quick rating. A background job decays ratings,
 * and Main prints a self-check of the formula.
 */
using System;
using CallersBane.Gameplay;
using battle;
using java.lang;
using platform.message.battle;
using platform.model.entity;
using platform.service.achievement;
using platform.service.server;
using Game = battle.Game;

namespace platform.service
{
	public class RatingService
	{
		/// <summary>
		/// Below this ranked alpha a player has no rank and GetRankFor returns -1.
		/// </summary>
		private const float RANK_ALPHA_THRESHOLD = 0.9f;
		
		/// <summary>
		/// Alpha added per ranked win; from 0, ten wins are needed, since 9 × 0.099 = 0.891 is
		/// still below 0.9.
		/// </summary>
		private const float INC_WIN_ALPHA = 0.099f;
	
		public static void  InitRatingDecay()
		{
			new RatingDecayThread().Start();
		}

		private class RatingDecayThread : JobThread
		{
			public RatingDecayThread() : base("rating_decay")
			{
			}

			public override int Execute(int currentState)
			{
				ProfileData.DecayRatings(0.05f);
				return 0;
			}
		}
		
		public static int GetRankFor(ProfileData p)
		{
			return GetRankFor(p.rating, p.GetAlphaRatingRanked());
		}
		
		private static int GetRankFor(int rating, float alpha)
		{
			if (alpha < RANK_ALPHA_THRESHOLD)
				return - 1;
			// The rating is clamped into [RankFloor, RankCeiling], and the rank is the number of
			// whole steps above the floor.
			return (Math.Min(Math.Max(rating, Scoring.RankFloor), Scoring.RankCeiling) - Scoring.RankFloor) / Scoring.RankStep;
		}
		
		public static int GetWinsNeededForRank(ProfileData p)
		{
			// Example: alpha 0.5 gives 0.4 / 0.099 ≈ 4.04, rounded up to 5; an alpha at or above
			// 0.9 gives 0.
			float wins = ((float)(RANK_ALPHA_THRESHOLD - p.GetAlphaRatingRanked())/INC_WIN_ALPHA);
			return JavaMath.D2I(Math.Max(0, Math.Ceiling(wins)));
		}
		
		public static RatingUpdate UpdateRatings(Game g)
		{
			// A game that ended on turn 0 changes no rating.
			if (g.GetTurn() == 0)
			{
				return null;
			}
			if (!g.IsGameOver())
			{
				throw new java.lang.AssertionError("Game not ended!?");
			}
			battle.Player white = g.WhitePlayer();
			battle.Player black = g.BlackPlayer();
			ProfileData pWhite = ProfileData.FindOrCreate(white.profile);
			ProfileData pBlack = ProfileData.FindOrCreate(black.profile);
			bool isRankedGame = g.type == Game.GameType.MP_RANKED;
			double ratingWhite = isRankedGame ? pWhite.realRatingRanked : pWhite.realRatingQuick;
			double ratingBlack = isRankedGame ? pBlack.realRatingRanked : pBlack.realRatingQuick;
			
			// Against a robot only the robot's quick rating moves and the human's is untouched;
			// the type check below then returns null.
			if (g.type == Game.GameType.SP_QUICKMATCH)
			{
				if (white.IsRobot())
				{
					pWhite.realRatingQuick = Rating(ratingWhite, ratingBlack, Score(white, g));
					pWhite.Save();
				}
				else if (black.IsRobot())
				{
					pBlack.realRatingQuick = Rating(ratingBlack, ratingWhite, Score(black, g));
					pBlack.Save();
				}
			}
			if (g.type != Game.GameType.MP_RANKED && g.type != Game.GameType.MP_QUICKMATCH)
				return null;
			RatingUpdate ret = null;
			if (isRankedGame)
			{
				int oldWhiteR = pWhite.rating;
				int oldBlackR = pBlack.rating;
				// The change is the Elo result minus the truncated old rating; e.g. two players at
				// 1000 with white winning give 1016 − 1000 = +16.
				int whiteChangeR = Rating(ratingWhite, ratingBlack, Score(white, g)) - JavaMath.D2I(ratingWhite);
				int blackChangeR = Rating(ratingBlack, ratingWhite, Score(black, g)) - JavaMath.D2I(ratingBlack);
				pWhite.realRatingRanked += whiteChangeR;
				pBlack.realRatingRanked += blackChangeR;
				// The quick rating gets half the ranked change, and integer division truncates
				// toward zero: +15 gives +7, −15 gives −7.
				pWhite.realRatingQuick += whiteChangeR/2;
				pBlack.realRatingQuick += blackChangeR/2;
				if (g.Winner() == white)
					pWhite.IncAlphaRatingRanked(INC_WIN_ALPHA);
				else if (g.Winner() == black)
					pBlack.IncAlphaRatingRanked(INC_WIN_ALPHA);
				pWhite.UpdateRating();
				pBlack.UpdateRating();
				int whiteRanking = ProfileData.GetRanking(white.profile);
				int blackRanking = ProfileData.GetRanking(black.profile);
				// Old and new ranks are both computed with the post-game alpha, so they differ
				// only through the rating move.
				ret = new RatingUpdate(pWhite.rating, pWhite.rating - oldWhiteR, pBlack.rating, pBlack.rating - oldBlackR, GetRankFor(pWhite.rating, pWhite.GetAlphaRatingRanked()), GetRankFor(oldWhiteR, pWhite.GetAlphaRatingRanked()), GetRankFor(pBlack.rating, pBlack.GetAlphaRatingRanked()), GetRankFor(oldBlackR, pBlack.GetAlphaRatingRanked()), GetWinsNeededForRank(pWhite), GetWinsNeededForRank(pBlack));
				Achievements.UpdateRating(white.profile, pWhite.rating);
				Achievements.UpdateRanking(white.profile, whiteRanking);
				Achievements.UpdateRating(black.profile, pBlack.rating);
				Achievements.UpdateRanking(black.profile, blackRanking);
			}
			else
			{
				pWhite.realRatingQuick = Rating(ratingWhite, ratingBlack, Score(white, g));
				pBlack.realRatingQuick = Rating(ratingBlack, ratingWhite, Score(black, g));
			}
			pWhite.Save();
			pBlack.Save();
			return ret;
		}
		
		internal static int Rating(double r, double ro, double s)
		{
			// Expected score e is 0.5 for equal ratings; for 1000 against 874, 10^(−0.315) ≈
			// 0.484, so e ≈ 0.674 and a win adds 32 × 0.326 ≈ 10, giving 1010.
			double e = 1.0 / (1.0 + Math.Pow(10, (ro - r)/400));
			double rr = K(r, ro)*(s - e);
			// Every result moves at least one point: 1000 losing to 2000 has e ≈ 0.003 and rr ≈
			// −0.1, which is forced to −1, giving 999.
			if (System.Math.Abs(rr) < 1)
				rr = s >= 0.5 ? 1.0 : - 1.0;
			return (int) JavaMath.Round(r + rr);
		}
		
		internal static double Score(battle.Player p, Game g)
		{
			if (p != g.Winner())
				return 0;
			return 1;
		}
		
		internal static double K(double ra, double rb)
		{
			double ravg = (ra + rb) / 2;
			// K depends on the average of both ratings, so both players of one game use the same
			// K.
			if (ravg < 2100)
				return 32;
			if (ravg < 2400)
				return 24;
			return 16;
		}
		
		public static void  Main(System.String[] args)
		{
			double[][] pairs = new double[][]{new double[]{1000, 874}, new double[]{990, 900}, new double[]{500, 500}, new double[]{1000, 1000}, new double[]{1000, 1200}, new double[]{1200, 1000}, new double[]{1000, 1400}, new double[]{1000, 2000}, new double[]{2000, 1000}};
			foreach (double[] pair in pairs)
			{
				double rw = pair[0];
				double rb = pair[1];
				System.Console.Out.WriteLine(JString.ValueOf(rw) + "," + JString.ValueOf(rb) + " --> " + Rating(rw, rb, 1) + "," + Rating(rb, rw, 0));
			}
			
			JavaRandom r = JavaRandoms.NewRandom();
			for (int i = 0; i < 1000; i++)
			{
				double rw = 1000 + r.NextInt(1000);
				double rb = 1000 + r.NextInt(1000);
				double sw = r.NextInt(2);
				double raw = Rating(rw, rb, sw);
				double rab = Rating(rb, rw, 1 - sw);
				double dw = raw - rw;
				double db = rab - rb;
				// Flags any change under one point and any pair whose two changes fail to cancel
				// to within one point.
				if (System.Math.Abs(dw) < 1 || System.Math.Abs(db) < 1)
				{
					System.Console.Out.WriteLine("Lower than min: " + JString.ValueOf(dw) + ", " + JString.ValueOf(db));
				}
				if (System.Math.Abs(dw + db) > 1)
				{
					System.Console.Out.WriteLine(JString.ValueOf(dw) + ", " + JString.ValueOf(db));
				}
			}
		}
	}
}
