using System.Globalization;
using System.Text.RegularExpressions;

namespace CallersBane.Client.Expansion.Campaign {
    /// <summary>
    /// A choice offered at a campaign stop, as the server sends it, read field by field from JSON.
    /// </summary>
    public class CampaignChoice {
        public string id;
        public string label;
        public string text;
        /// <summary>The price, where the server sends it; where it sends none, a "(n gold)" in the label is the price.</summary>
        public int price;
        public bool enabled;
        public string reason;
        public int card;
        public int copies;
        public bool needsCard;
        public string relic;

        /// <summary>The price: the price field, or where it is not set, the number in the label's "(n gold)".</summary>
        public int Cost() {
            // A null label counts as having no bracket.
            System.Text.RegularExpressions.Match bracket = label == null ? System.Text.RegularExpressions.Match.Empty : Bracket.Match(label);
            // A price field that is zero or negative falls back to the bracket; int.Parse throws
            // if the digits run past the range of an int.
            if (price <= 0 && bracket.Success) {
                return int.Parse(bracket.Groups[1].Value, CultureInfo.InvariantCulture);
            }
            return price;
        }

        /// <summary>The label, with its "(n gold)" dropped only where it states the price; one quoting another number stays.</summary>
        public string Label() {
            System.Text.RegularExpressions.Match bracket = label == null ? System.Text.RegularExpressions.Match.Empty : Bracket.Match(label);
            // For example, "Buy (5 gold)" with no price gives "Buy"; with a price of 8 the label
            // stays as it is.
            if (!bracket.Success || int.Parse(bracket.Groups[1].Value, CultureInfo.InvariantCulture) != Cost()) {
                return label;
            }
            return label.Remove(bracket.Index, bracket.Length).Trim();
        }

        /// <summary>
        /// Also takes the whitespace before it, so dropping the bracket leaves no trailing space.
        /// </summary>
        private static readonly Regex Bracket = new Regex(@"\s*\((\d+) gold\)");
    }
}
