namespace CallersBane.Gameplay
{
    /// <summary>
    /// How detailed an untyped deck description must be.
    /// </summary>
    public interface UntypedDeckDescription
    {
        /// <param name="fromYourPerspective">Is the deck the user's, or does it belong to the adversary?</param>
        /// <returns>An AI-readable description of a deck peculiarity.</returns>
        string UntypedDescription(bool fromYourPerspective);
    }
}
