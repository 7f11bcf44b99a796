/*
 * Holds one deck card as an unchanging triple of card id, type id and level, and turns lists of
 * them into compact text and back. Format writes invariant-culture numbers, so Parse reads the
 * same text whatever the server's locale. Equality weighs all three values, while the hash uses
 * the card id alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CallersBane.Server.Tournament
{
    /// <summary>
    /// One card of a deck as the tournament keeps it: the specific card, the scroll type it is of,
    /// and its level.
    /// </summary>
    public sealed class CardSnapshot : IEquatable<CardSnapshot>
    {
        public CardSnapshot(long cardId, int typeId, int level)
        {
            CardId = cardId;
            TypeId = typeId;
            Level = level;
        }

        public long CardId { get; }

        public int TypeId { get; }

        public int Level { get; }

        /// <summary>
        /// Cards in storage order, each as <c>&lt;id&gt;:&lt;typeId&gt;:&lt;level&gt;</c>, comma-separated:
        /// unambiguous, with no card name in it to escape.
        /// </summary>
        public static string Format(IEnumerable<CardSnapshot> cards)
        {
            StringBuilder storage = new StringBuilder();

            foreach (CardSnapshot card in cards)
            {
                // The comma goes only between entries, so two cards give "12:40:1,13:40:0" and no
                // cards give an empty string.
                if (storage.Length > 0)
                {
                    storage.Append(',');
                }

                storage.Append(card.CardId.ToString(CultureInfo.InvariantCulture))
                    .Append(':').Append(card.TypeId.ToString(CultureInfo.InvariantCulture))
                    .Append(':').Append(card.Level.ToString(CultureInfo.InvariantCulture));
            }

            return storage.ToString();
        }

        public static List<CardSnapshot> Parse(string text)
        {
            List<CardSnapshot> cards = new List<CardSnapshot>();

            // Null and empty text both give an empty list, so the empty string that Format makes
            // of no cards comes back as no cards.
            if (string.IsNullOrEmpty(text))
            {
                return cards;
            }

            foreach (string part in text.Split(','))
            {
                string[] fields = part.Split(':');

                // A trailing comma, as in "12:40:1,", leaves an empty last part with one field and
                // fails here; bad numbers fail in the parse calls below.
                if (fields.Length != 3)
                {
                    throw new FormatException("Not a card snapshot: " + part);
                }

                cards.Add(new CardSnapshot(
                    long.Parse(fields[0], CultureInfo.InvariantCulture),
                    int.Parse(fields[1], CultureInfo.InvariantCulture),
                    int.Parse(fields[2], CultureInfo.InvariantCulture)));
            }

            return cards;
        }

        public bool Equals(CardSnapshot other)
        {
            return other != null && CardId == other.CardId && TypeId == other.TypeId && Level == other.Level;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CardSnapshot);
        }

        public override int GetHashCode()
        {
            // Equal snapshots share a card id, so the hash agrees with Equals; one card at two
            // levels gets the same hash but compares unequal.
            return CardId.GetHashCode();
        }

        public override string ToString()
        {
            return Format(new [] { this });
        }
    }
}
