/*
 * Pairs a rule identifier with the description line that players see for that rule.
 */
namespace CallersBane.Gameplay {
	public class CustomSetting: Setup {

		public readonly string Rule;
		public readonly string Desc;

		public CustomSetting(string rule, string desc) {
			this.Rule = rule;
			this.Desc = desc;
		}
	}
}
