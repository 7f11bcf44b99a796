/*
 * Lists subtypes in themed lines; declaration order fixes each member's integer value, so
 * inserting mid-list shifts every later one.
 */
namespace CallersBane.Gameplay
{
	public enum SubType
	{
		Abjuration, Conjuration, Destruction, Displacement, Evocation, Exhilaration, Vitalisation,
		Artillery, Forge, Memorial, Totem, Wall,
		Arcane, Automaton, Elder, Beast, Mystic, Gravelock, Human, Kinfolk, Knight, Masked, Mercenary,
		Rebel, Reaver, Soldier, Tribesman, Undead, Warden, Warrior,
		Anima, Bear, Bunny, Moose, Rat, Wolf, Vaettr,
		Removal, Lingering, Cat, Incursion, Underfoot
	}
}
