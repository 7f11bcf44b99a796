/*
 * Lays out a tournament bracket as one column per round and one box per match, and works out which
 * later match each match leads to. Matches are grouped by their round number and ordered by id
 * inside a round. Place and Next share that ordering, so box i of a round lines up with the match
 * Next sends it to. NeededHeight uses the same 0.9 row fill as Place, so an area of that height
 * gives every box its full height.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CallersBane.Client.Expansion.Tournament
{
    public static class BracketLayout
    {
        public static float NeededHeight(IList<TournamentMatch> matches, float boxHeight)
        {
            if (matches == null || matches.Count == 0) return 0f;
            // The busiest round sets the height. For example, 8 first-round matches with boxHeight
            // 30 give 240, and 240 / 0.9 is about 266.7. Place then gets rows of 33.3, and 90% of
            // that is exactly 30.
            float widest = matches.GroupBy(m => m.round).Max(g => g.Count()) * boxHeight;
            return widest / 0.9f;
        }

        public static Dictionary<int, int> Next(IList<TournamentMatch> matches)
        {
            var result = new Dictionary<int, int>();
            if (matches == null) return result;
            // Rounds are keyed by number, and each round's list is sorted by id so that list
            // position decides pairing.
            var byRound = matches.GroupBy(m => m.round)
                .ToDictionary(g => g.Key, g => g.OrderBy(m => m.id).ToList());
            foreach (var pair in byRound)
            {
                List<TournamentMatch> nextRound;
                // The last round, or a round whose successor has no matches, maps nothing.
                if (!byRound.TryGetValue(pair.Key + 1, out nextRound)) continue;
                var list = pair.Value;
                for (int i = 0; i < list.Count; i++)
                {
                    // Matches 0 and 1 feed next-round match 0, and matches 2 and 3 feed match 1. A
                    // match whose pair index is past the end of the next round is left out of the
                    // result.
                    if (i / 2 < nextRound.Count) result[list[i].id] = nextRound[i / 2].id;
                }
            }
            return result;
        }

        public static Dictionary<int, Rect> Place(IList<TournamentMatch> matches, Rect area, float boxHeight)
        {
            var boxes = new Dictionary<int, Rect>();
            if (matches == null || matches.Count == 0) return boxes;
            // The highest round number sets the column count, and rounds are placed from 1 upward.
            // A round number with no matches leaves its column empty.
            int rounds = matches.Max(m => m.round);
            float column = area.width / rounds;
            // The box takes 86% of its column and is centred by the x offset below, leaving 7% on
            // each side.
            float boxWidth = column * 0.86f;
            for (int round = 1; round <= rounds; round++)
            {
                var inRound = matches.Where(m => m.round == round).OrderBy(m => m.id).ToList();
                float rowHeight = area.height / inRound.Count;
                // The box height is capped both by boxHeight and by 90% of the round's row. The y
                // offset centres the box in that row.
                float height = Mathf.Min(boxHeight, rowHeight * 0.9f);
                for (int i = 0; i < inRound.Count; i++)
                {
                    float x = area.x + column * (round - 1) + (column - boxWidth) / 2f;
                    float y = area.y + rowHeight * i + (rowHeight - height) / 2f;
                    boxes[inRound[i].id] = new Rect(x, y, boxWidth, height);
                }
            }
            return boxes;
        }
    }
}
