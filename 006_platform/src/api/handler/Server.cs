/*
 * Server status endpoints. Stats and uptime report the milliseconds since
 * platform.Server.startTime, and stats also gives user and game counts. The database endpoint
 * always answers with a fixed error. The scroll-stats endpoints count card types for each resource
 * and rarity, grouped by kind; only public cards count unless "all" is asked for. ScrollStatsQuery
 * fetches the kinds sorted and counts them in runs, and GetScrollStats nests those counts into
 * JSON.
 */
using System;
using System.Collections.Generic;
using java.lang;
using java.util;
using platform.service;
using platform.model.entity;
using api;
using com.google.gson;
using javax.persistence;
using System.Linq;
using platform.model.entity.card;

namespace api.handler {
  class Server {
    internal Server() {
    }

    [Mount("server/stats")]
    internal static JsonElement Stats(Parameters p) {
      JsonObject o = new JsonObject();
      o.AddProperty("uptime", JavaSystem.CurrentTimeMillis() - platform.Server.startTime);
      o.AddProperty("activeUsers", UserRegistry.Size());
      o.AddProperty("activeGames", GameRegistry.NumberOfGames());
      return o;
    }

    [Mount("server/uptime")]
    internal static JsonElement Uptime(Parameters p) {
      JsonObject o = new JsonObject();
      o.AddProperty("uptime", JavaSystem.CurrentTimeMillis() - platform.Server.startTime);
      return o;
    }

    [Mount("server/database")]
    internal static JsonElement Database(Parameters p) {
      JsonObject o = new JsonObject();
      o.AddProperty("error", "Hibernate statistics are not available on the embedded store");
      return o;
    }

    [Mount("server/scrollstats")]
    internal static JsonElement Scrollstats(Parameters p) {
      return GetScrollStats(false);
    }

    [Mount("server/scrollstatsall")]
    internal static JsonElement Scrollstatsall(Parameters p) {
      return GetScrollStats(true);
    }

    /// <summary>
    /// Output shape: {"growth": {"Rarity 0": {"&lt;kind&gt;": n, ..., "total": sum}, ...}, "order":
    /// ...}.
    /// </summary>
    internal static JsonElement GetScrollStats(bool includeNonpublic) {
      JsonObject response = new JsonObject();
      string[] resourceTypes = { "growth", "order", "energy", "decay" };
      foreach (String resourceType in resourceTypes) {
        try {
          JsonObject resourceInfo = new JsonObject();
          // Rarities 0 to 2 are fixed here.
          for (int rarity = 0; rarity < 3; rarity++) {
            JsonObject rarityInfo = new JsonObject();
            int total = 0;
            foreach (ScrollStatsRow r in
                ScrollStatsQuery(resourceType, rarity, includeNonpublic)) {
              rarityInfo.AddProperty(r.kind, r.count);
              total += r.count;
            }
            rarityInfo.AddProperty("total", total);
            resourceInfo.Add("Rarity " + rarity, rarityInfo);
          }
          response.Add(resourceType, resourceInfo);
        } catch (System.Exception e) {
          System.Console.Error.WriteLine(e);
        }
      }
      return response;
    }

    // Equivalent of:
    //   SELECT kind, COUNT(kind)
    //     FROM platform.model.entity.card.CardType c
    //    WHERE (cost_<resource> > 0) AND (rarity = <rarity>) [AND (c.public = true)]
    private static List<ScrollStatsRow> ScrollStatsQuery(string resourceType, int rarity, bool includeNonpublic) {
      // The column is built from the resource name, for example "cost_growth".
      string costColumn = "cost_" + resourceType;
      List<object> kinds = Dao.EntityManager()
          .Query<CardType>()
          .Where(r => Sql.Gt(r.Col(costColumn), 0)
              && Sql.Eq(r["rarity"], rarity)
              && (includeNonpublic || Sql.Eq(r.Col("public"), 1)))
          .OrderBy("kind")
          .Select(r => r["kind"]);

      // Emulate GROUP BY kind + COUNT(kind) over the ordered projection.
      List<ScrollStatsRow> rows = new List<ScrollStatsRow>();
      // The inner loop moves i forward past each run of equal kinds. The sort by kind is what
      // keeps equal kinds next to each other. Example: [A, A, B] gives (A,2), (B,1).
      for (int i = 0; i < kinds.Count; ) {
        object kind = kinds[i];
        long count = 0;
        while (i < kinds.Count && Sql.Eq(kinds[i], kind)) {
          count++;
          i++;
        }
        // The text is parsed to the Kind enum and then turned back into a string by
        // ScrollStatsRow.
        rows.Add(new ScrollStatsRow(JavaEnums.ValueOf<CardType.Kind>(Convert.ToString(kind)), count));
      }
      return rows;
    }
  }

  public class ScrollStatsRow {
    public string kind;
    public int count;
    public ScrollStatsRow(object kind, object count) {
      this.kind = JString.ValueOf(kind);
      // The long count passes through its string form to become an int.
      this.count = JavaNumbers.ParseInt(JString.ValueOf(count));
    }
  }
}
