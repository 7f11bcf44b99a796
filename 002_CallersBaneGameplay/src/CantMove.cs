namespace CallersBane.Gameplay {

	// Unit with this rule can't move for any reason.
	public class CantMove : Rule {
	}
}
