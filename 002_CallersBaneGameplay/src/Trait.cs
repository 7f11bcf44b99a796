namespace CallersBane.Gameplay {
    // A unit trait.  Shows up in .unitTraits list in unit description.
    public class Trait : Rule {
        // The trait name shown in the list.
        private readonly string displayName;

        // The description shown in the otehr list.
        private readonly string description;

        // More properly "name" and "nameDescr", but those will be interpreted
        // as keys for .carddescriptions resource file lookup rather than
        // actual text.
        public Trait(string displayName, string description) {
            // Both strings are literal text, not resource keys.
            this.displayName = displayName;
            this.description = description;
        }

        /// <summary>
        /// DISPLAY fills the trait list name and DESC fills its description.
        /// </summary>
        public override void SetDescArgs(DescBuilder descBuilder) {
            descBuilder.Set("DISPLAY", displayName);
            descBuilder.Set("DESC", description);
            base.SetDescArgs(descBuilder);
        }
    }
}
