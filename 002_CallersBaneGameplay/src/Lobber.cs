namespace CallersBane.Gameplay {
    // Rule for lobber cards; simply contains the damage amount.
    public class Lobber : AmountDummy {
        /// <summary>
        /// This copy matches base.amount, which is private in AmountDummy.
        /// </summary>
        private readonly int amount;

        public Lobber(int amount) : base(amount) {
            this.amount = amount;
        }

        public override void SetDescArgs(DescBuilder descBuilder) {
            base.SetDescArgs(descBuilder);
            // Pluralizes the word after the amount: "s" for more than 1, an empty string for 1 or
            // less.
            descBuilder.Set("PLURAL_S", amount > 1 ? "s" : "");
        }
    }
}
