/*
 * Holds a fixed amount whose only job is to pass it to the description builder before the base
 * rule adds its own description arguments.
 */
namespace CallersBane.Gameplay {
    // Rule that simply contains an amount.
    public class AmountDummy : Rule {
        private int amount;

        public AmountDummy(int amount) {
            this.amount = amount;
        }

        public override void SetDescArgs(DescBuilder descBuilder) {
            descBuilder.Amount(amount);
            base.SetDescArgs(descBuilder);
        }
    }
}
