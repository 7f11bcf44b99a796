/*
 * Projects a Game into nested dictionaries and lists of strings, longs, booleans and nulls, a
 * shape Json.Write here can serialize. Of builds the root from turn, phase, colors and sift rules,
 * and calls PlayerState once per color. PlayerState walks every board position for units, then the
 * player's zones, resources and rules. The version only adds keys, so a lower version yields a
 * subset of a higher one's keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay;

/// Neutral state projection for end state asserts, collected through public API only.
///
/// v2 (level bump 1 -> 2):
///  - Unit gains baseAc, buffs [{rule, type, card, kind}].
///  - root gains sift [{player, rule, cards[catalog id]}].

/// v3 (level bump 2 -> 3):
///  - Unit gains boss.
///  - Player gains maxIdols[], timeouts, surrender.
public static class GameSnapshot
{
    public static Dictionary<string, object> Of(Game g, int version = 2)
    {
        // Integers are cast to long throughout, which matches the type Json.Parse gives integer
        // numbers, so parsed and live snapshots hold the same value types. Winner is null until
        // someone has won.
        var root = new Dictionary<string, object>
        {
            ["turn"] = (long)g.Turn,
            ["phase"] = g.PhaseType.ToString(),
            ["active"] = g.ActivePlayer.Color.ToString().ToUpperInvariant(),
            ["winner"] = g.Winner?.Color.ToString().ToUpperInvariant(),
        };
        // Whether sacrificed is present depends on the phase, not on the version.
        if (g.PhaseType == GamePhaseType.Main)
        {
            root["sacrificed"] = g.HasSacrificedThisTurn;
        }
        root["WHITE"] = PlayerState(g.White, version);
        root["BLACK"] = PlayerState(g.Black, version);
        // Each sift entry names the owning color, the rule's Java name and its cards by catalog
        // id.
        if (version >= 2)
        {
            root["sift"] = g.SiftRules.Select(sr => (object)new Dictionary<string, object>
            {
                ["player"] = sr.Player().Color.ToString().ToUpperInvariant(),
                ["rule"] = RuleFactory.JavaName(sr.GetType()),
                ["cards"] = sr.GetCards().Select(c => (object)c.Id).ToList(),
            }).ToList();
        }
        return root;
    }

    private static Dictionary<string, object> PlayerState(Player p, int version)
    {
        var units = new List<object>();
        // Units are listed in Position.All order, which gives a stable ordering between snapshots;
        // empty tiles are skipped.
        foreach (var pos in Position.All)
        {
            var unit = p.Board.TileFor(pos).Unit;
            if (unit != null)
            {
                // A unit with no move ability reports 0 moves rather than null.
                var move = unit.MoveAbility();
                var u = new Dictionary<string, object>
                {
                    ["pos"] = pos.ToString(),
                    ["card"] = unit.Card.WireId,
                    ["type"] = (long)unit.Card.Type.Id,
                    ["ap"] = (long)unit.Ap(),
                    ["ac"] = (long)unit.Ac(),
                    ["hp"] = (long)unit.Hp(),
                    ["moves"] = (long)(move?.GetUsagesLeft() ?? 0),
                };
                if (version >= 2)
                {
                    u["baseAc"] = (long)unit.BaseAc();
                    u["buffs"] = unit.EnchantmentRules().Select(er =>
                    {
                        // A buff whose rule has no card writes null for both type and card.
                        var c = er.Card();
                        return (object)new Dictionary<string, object>
                        {
                            ["rule"] = er.Id(),
                            ["type"] = c == null ? null : (long?)c.Type.Id,
                            ["card"] = c == null ? null : c.WireId,
                            ["kind"] = er.GetEnchantmentType().ToString(),
                        };
                    }).ToList();
                }
                if (version >= 3)
                {
                    u["boss"] = unit.IsBoss();
                }
                units.Add(u);
            }
        }
        // Zones record Card.Id, while unit and rule entries record Card.WireId.
        var state = new Dictionary<string, object>
        {
            ["hand"] = p.Hand.Cards.Select(c => (object)c.Id).ToList(),
            ["library"] = p.Library.Cards.Select(c => (object)c.Id).ToList(),
            ["graveyard"] = p.Graveyard.Cards.Select(c => (object)c.Id).ToList(),
            ["avail"] = p.Available.ToArray().Select(x => (object)(long)x).ToList(),
            ["output"] = p.Output.ToArray().Select(x => (object)(long)x).ToList(),
            ["mulligan"] = p.IsMulliganAllowed,
            ["idols"] = p.Board.Idols.Select(i => (object)(long)i.Hp).ToList(),
            ["units"] = units,
        };
        if (version >= 2)
        {
            state["rules"] = p.Rules().Select(r => (object)new Dictionary<string, object>
            {
                ["card"] = r.Card().WireId,
                ["type"] = (long)r.Card().Type.Id,
                ["rule"] = r.Id(),
                ["rounds"] = (long)r.GetRoundsLeft(),
            }).ToList();
            // Only non-zero offsets appear, as [typeId, diff] pairs sorted by type id; an offset
            // of -1 then +1 vanishes.
            state["costs"] = p.Costs().NonZero().Select(kv =>
                (object)new List<object> { (long)kv.Key, (long)kv.Value }).ToList();
        }
        if (version >= 3)
        {
            // maxIdols and idols both enumerate Board.Idols, so the same index describes the same
            // idol.
            state["maxIdols"] = p.Board.Idols.Select(i => (object)(long)i.MaxHp).ToList();
            state["timeouts"] = (long)p.TimeoutCounter;
            state["surrender"] = p.GetSurrenderState().ToString();
        }
        return state;
    }
}
