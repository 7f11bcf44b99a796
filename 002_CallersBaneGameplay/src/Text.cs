namespace CallersBane.Gameplay {
    // Generic text rule, will be in .all card description lists.
    public class Text : Rule {
        private readonly string description;

        public Text(string description) {
            this.description = description;
        }

        /// <summary>
        /// The text is passed through as DESC exactly as given.
        /// </summary>
        public override void SetDescArgs(DescBuilder descBuilder) {
            descBuilder.Set("DESC", description);
            base.SetDescArgs(descBuilder);
        }
    }
}
